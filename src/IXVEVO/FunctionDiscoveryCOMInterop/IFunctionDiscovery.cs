/*
 * Declares the Function Discovery entry interface to COM, so the program can list the function
 * instances of a category, fetch one instance by its identity, or build a query that it narrows
 * before running it. Each method returns the native HRESULT unchanged and hands back its result as
 * a runtime-wrapped IUnknown, which the caller casts to the interface it needs.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://learn.microsoft.com/windows/win32/api/functiondiscoveryapi/nn-functiondiscoveryapi-ifunctiondiscovery
    //Methods are declared in vtable order up to the last one the program calls.
    [ComImport, Guid("4df99b70-e148-4432-b004-4c9eeb535a5e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFunctionDiscovery
    {
        /// <summary>
        /// PreserveSig keeps the HRESULT as the return value, so a failure shows as a negative int
        /// rather than an exception.
        /// </summary>
        [PreserveSig]
        int GetInstanceCollection([MarshalAs(UnmanagedType.LPWStr)] string category, [MarshalAs(UnmanagedType.LPWStr)] string subCategory,
            [MarshalAs(UnmanagedType.Bool)] bool includeAllSubCategories, [MarshalAs(UnmanagedType.IUnknown)] out object collection);

        [PreserveSig]
        int GetInstance([MarshalAs(UnmanagedType.LPWStr)] string instanceIdentity, [MarshalAs(UnmanagedType.IUnknown)] out object instance);

        /// <summary>
        /// Casting the returned query to IFunctionInstanceCollectionQuery makes the runtime ask the
        /// object for that interface.
        /// </summary>
        [PreserveSig]
        int CreateInstanceCollectionQuery([MarshalAs(UnmanagedType.LPWStr)] string category, [MarshalAs(UnmanagedType.LPWStr)] string subCategory,
            [MarshalAs(UnmanagedType.Bool)] bool includeAllSubCategories, IntPtr notification, out IntPtr queryContext,
            [MarshalAs(UnmanagedType.IUnknown)] out object query);
    } // interface IFunctionDiscovery
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
