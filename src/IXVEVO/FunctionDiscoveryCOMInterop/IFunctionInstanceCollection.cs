using System.Runtime.InteropServices;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://learn.microsoft.com/windows/win32/api/functiondiscoveryapi/nn-functiondiscoveryapi-ifunctioninstancecollection
    //Methods are declared in vtable order up to the last one the program calls.
    [ComImport, Guid("f0a3d895-855c-42a2-948d-2f97d450ecb1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFunctionInstanceCollection
    {
        [PreserveSig]
        int GetCount(out int count);

        [PreserveSig]
        int Get([MarshalAs(UnmanagedType.LPWStr)] string instanceIdentity, out int index, [MarshalAs(UnmanagedType.IUnknown)] out object instance);

        [PreserveSig]
        int Item(int index, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
    } // interface IFunctionInstanceCollection
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
