using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Where the host support assistant is and which version it is. The program is installed in a folder
    /// inside the host's folder; no host there counts as version 0.
    /// </summary>
    public static class DORDALIOCommon
    {
        /// <summary>
        /// The folder above the program's folder: the host's folder.
        /// </summary>
        public static string ParentPath { get; } = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

        private static readonly int hostMajorVersion = ReadHostMajorVersion();

        public static bool IsDORDALIO9OrHigher => hostMajorVersion >= 9;

        public static bool IsDORDALIO8 => hostMajorVersion == 8;

        /// <summary>
        /// The host's viewer program, which shows the program's FAQ pages.
        /// </summary>
        public static string HPSFViewerPath => Path.Combine(ParentPath, "HPSFViewer.exe");

        /// <summary>
        /// Registry path part that reaches the host's keys, which live in the 32-bit view: "WOW6432Node\" in
        /// a 64-bit process, else empty.
        /// </summary>
        public static string Set64BitPath()
        {
            return Environment.Is64BitProcess ? "WOW6432Node\\" : string.Empty;
        }

        private static int ReadHostMajorVersion()
        {
            try
            {
                string hostProgram = Path.Combine(ParentPath, "HPSF.exe");
                return File.Exists(hostProgram) ? FileVersionInfo.GetVersionInfo(hostProgram).FileMajorPart : 0;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in ReadHostMajorVersion(): " + ex.Message);
                return 0;
            }
        }
    }
}
