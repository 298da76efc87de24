/*
 * Declares to COM the first three methods of the Windows property store: count the properties,
 * read each key by index, and fetch a key's value.
 */
using System.Runtime.InteropServices;
using IXVEVO.FunctionDiscoveryCOMInterop.PropVariant;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://learn.microsoft.com/windows/win32/api/propsys/nn-propsys-ipropertystore
    [ComImport, Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyStore
    {
        [PreserveSig]
        int GetCount(ref uint count);

        /// <summary>
        /// Valid indexes run from 0 to the count minus 1.
        /// </summary>
        [PreserveSig]
        int GetAt(uint index, ref PropertyKey key);

        [PreserveSig]
        int GetValue(ref PropertyKey key, ref PROPVARIANT value);
    } // interface IPropertyStore
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
