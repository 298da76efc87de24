/*
 * Declares to COM one discovered function instance, from which the program can read its identity
 * strings or open its property store.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://learn.microsoft.com/windows/win32/api/functiondiscoveryapi/nn-functiondiscoveryapi-ifunctioninstance
    //IFunctionInstance derives from IServiceProvider, whose QueryService takes the first slot.
    [ComImport, Guid("33591c10-0bed-4f02-b0ab-1530d5533ee9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFunctionInstance
    {
        [PreserveSig]
        int QueryService(ref Guid service, ref Guid interfaceId, out IntPtr instance);

        /// <summary>
        /// The identity arrives as a raw pointer to a native wide string, so the caller reads it
        /// with Marshal.PtrToStringUni and frees it with CoTaskMemFree.
        /// </summary>
        [PreserveSig]
        int GetID(out IntPtr identity);

        [PreserveSig]
        int GetProviderInstanceID(out IntPtr providerInstanceIdentity);

        [PreserveSig]
        int OpenPropertyStore(int stgAccess, [MarshalAs(UnmanagedType.IUnknown)] out object store);
    } // interface IFunctionInstance
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
