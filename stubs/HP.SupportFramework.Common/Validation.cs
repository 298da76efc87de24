// Stand-in for the support assistant's common assembly (HP.SupportFramework.Common): checks that a program
// carries a valid Authenticode signature (Windows' WinVerifyTrust) made by HP.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace HP.SupportFramework.Common.Security
{
    public static class Validation
    {
        private static readonly Guid VerifyAction = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2

        public static bool VerifyHPSignature(string path)
        {
            try
            {
                if (!IsSignatureValid(path))
                {
                    return false;
                }
                string signer = X509Certificate.CreateFromSignedFile(path).Subject;
                return signer.Contains("O=HP Inc.") || signer.Contains("O=Hewlett-Packard");
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsSignatureValid(string path)
        {
            var file = new WinTrustFileInfo { StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), FilePath = path };
            IntPtr filePointer = Marshal.AllocHGlobal(Marshal.SizeOf(file));
            try
            {
                Marshal.StructureToPtr(file, filePointer, false);
                var data = new WinTrustData
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    UIChoice = 2,    // WTD_UI_NONE
                    UnionChoice = 1, // WTD_CHOICE_FILE
                    File = filePointer
                };
                return WinVerifyTrust(IntPtr.Zero, VerifyAction, ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(filePointer);
            }
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr window, [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref WinTrustData data);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            [MarshalAs(UnmanagedType.LPWStr)] public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public uint UIChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr File;
            public uint StateAction;
            public IntPtr StateData;
            public IntPtr URLReference;
            public uint ProviderFlags;
            public uint UIContext;
            public IntPtr SignatureSettings;
        }
    }
}
