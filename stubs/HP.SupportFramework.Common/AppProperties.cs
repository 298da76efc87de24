// Stand-in for the support assistant's common assembly (HP.SupportFramework.Common): the application
// properties, read from the operating system and the program's folder. Host settings are values under
// HKLM\SOFTWARE\MellaDor\HPActiveSupport, 32-bit view.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace HP.SupportFramework.Common.AppProperties
{
    public static class SupportAssistantCommon
    {
        /// <summary>Two-letter code of the UI language, e.g. "en".</summary>
        public static string UILanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>Two-letter code of the user's region, e.g. "US".</summary>
        public static string HPSFCountry => RegionInfo.CurrentRegion.TwoLetterISORegionName;

        public static bool IsBidirectionalLanguage => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;

        /// <summary>The folder of the program, which this assembly sits beside.</summary>
        public static string MainAppPath => Path.GetDirectoryName(typeof(SupportAssistantCommon).Assembly.Location);

        /// <summary>True when the host setting TestMode is 1.</summary>
        public static bool IsTestMode => HostSetting("TestMode") == "1";

        internal static string HostSetting(string name)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey settings = baseKey.OpenSubKey(@"SOFTWARE\MellaDor\HPActiveSupport"))
                {
                    return settings?.GetValue(name)?.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
