/*
 * Declares to COM the query object that IFunctionDiscovery.CreateInstanceCollectionQuery makes.
 * The caller adds constraints first, and Execute then returns the matching instances as an
 * IUnknown to cast to IFunctionInstanceCollection.
 */
using System.Runtime.InteropServices;
using IXVEVO.FunctionDiscoveryCOMInterop.PropVariant;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://learn.microsoft.com/windows/win32/api/functiondiscoveryapi/nn-functiondiscoveryapi-ifunctioninstancecollectionquery
    [ComImport, Guid("57cc6fd2-c09a-4289-bb72-25f04142058e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFunctionInstanceCollectionQuery
    {
        [PreserveSig]
        int AddQueryConstraint([MarshalAs(UnmanagedType.LPWStr)] string constraintName, [MarshalAs(UnmanagedType.LPWStr)] string constraintValue);

        /// <summary>
        /// The key and the value go by reference as native structs; PropertyConstraint declares
        /// only QC_EXISTS (7).
        /// </summary>
        [PreserveSig]
        int AddPropertyConstraint(ref PropertyKey key, ref PROPVARIANT value, PropertyConstraint propertyConstraint);

        [PreserveSig]
        int Execute([MarshalAs(UnmanagedType.IUnknown)] out object collection);
    } // interface IFunctionInstanceCollectionQuery
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
