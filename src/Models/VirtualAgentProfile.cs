/*
 * Decides whether the virtual agent can be shown for a given UI language and launches it with a
 * printer-offline context. Support comes from HKLM registry flags plus a language check. On
 * DORDALIO 9 or higher that check uses a fixed language list; otherwise it uses a localization XML
 * file found through the install path in the registry. The launch reads
 * CommandLineParser.LaunchPoint and a serial number from CommonUtils.CurrentPrinterDevice or
 * CommandLineParser. It then calls CommonUtils.LoadWebPages on DORDALIO 8 or starts a VirtualAgent
 * URI through the shell otherwise. Checks are redone on every access; only the registry paths are
 * cached.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace ObvoFen.Models
{
    internal class VirtualAgentProfile
    {
        /// <summary>
        /// Both paths are built once at type load from DORDALIOCommon and CommonUtils, so registry
        /// layout changes need a restart to take effect.
        /// </summary>
        private static readonly string _ShowCountryVAPath = $@"SOFTWARE\{DORDALIOCommon.Set64BitPath()}{CommonUtils.GetHPPath()}\HPActiveSupport\HPSF\Targeting";
        private static readonly string _VAEnabledPath = $@"SOFTWARE\{DORDALIOCommon.Set64BitPath()}{CommonUtils.GetHPPath()}\HPActiveSupport\Devices";
        /// <summary>
        /// Stored as given; a null or blank value makes the language check return false.
        /// </summary>
        private string _uiLanguage;
        private static readonly string[] _dordalio9SupportedLanguages = { "en", "es", "fr", "de", "zh", "ja", "nl", "pt" };           // DORDALIO Version 9 supports these languages.

        public VirtualAgentProfile(string UILanguage)
        {
            _uiLanguage = UILanguage;
        }

        /// <summary>
        /// Evaluated on every read; when VAEnabled is true, the country flag and the language are
        /// not checked.
        /// </summary>
        public bool IsVirtualAgentSupported
        {
            get
            {
                return CheckVAEnabled() || (CheckShowCountryVA() && IsLanguageSupported());
            }
        }

        private bool CheckVAEnabled()
        {
            bool VAEnabled = false;

            try
            {
                // A missing key gives null here and leaves the result false.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(_VAEnabledPath))
                {
                    if (registryKey != null)
                    {
                        // The value is read as text and parsed ignoring case, so "True" or "false"
                        // work and a missing value defaults to "false". A value that is not a
                        // boolean word, such as a DWORD 1 read as "1", fails to parse and gives
                        // false.
                        bool.TryParse(registryKey.GetValue("VAEnabled", "false").ToString(), out bool bVAEnabled);
                        VAEnabled = bVAEnabled;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in CheckVAEnabled(); => {ex.Message}");
                }
            }

            return VAEnabled;
        }

        private bool CheckShowCountryVA()
        {
            bool ShowCountryVA = false;

            try
            {
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(_ShowCountryVAPath))
                {
                    if (registryKey != null)
                    {
                        // Parsed the same way as VAEnabled: only a "true" text value, in any case,
                        // gives true.
                        bool.TryParse(registryKey.GetValue("ShowCountryVA", "false").ToString(), out bool bShowCountryVA);
                        ShowCountryVA = bShowCountryVA;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in CheckShowCountryVA(); => {ex.Message}");
                }
            }
            
            return ShowCountryVA;
        }

        private bool IsLanguageSupported()
        {
            bool isSupported = false;
            try
            {
                if (!string.IsNullOrEmpty(_uiLanguage?.Trim()))
                {
                    if (DORDALIOCommon.IsDORDALIO9OrHigher)
                    {
                        // Matches by substring of the lowercased language, e.g. "fr-FR" and
                        // "pt-BR" are supported and "it-IT" is not. Any code containing one of the
                        // listed two-letter strings also matches.
                        isSupported = Array.FindAll(_dordalio9SupportedLanguages, language => { return (_uiLanguage.ToLower().Contains(language) == true); }).Length > 0;
                    }
                    else
                    {
                        string localizationFile = GetLocalizationFile(_uiLanguage);
                        XElement vaTroubleShoot = null;
                        if (!string.IsNullOrEmpty(localizationFile))
                        {
                            // Requires a VA_Troubleshoot_title element with non-blank text under
                            // the LOCALIZATION root. A missing file, root or element ends as
                            // false, either through the null check or through the catch.
                            vaTroubleShoot = XDocument.Load(localizationFile).Element("LOCALIZATION").Element("VA_Troubleshoot_title");
                        }
                        isSupported = (vaTroubleShoot != null && !string.IsNullOrEmpty(vaTroubleShoot.Value.Trim()));
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in IsLanguageSupported(). Language => {_uiLanguage} : {ex.Message}");
                }
            }

            return isSupported;
        }

        /// <summary>
        /// Throws when unsupported or when the launch fails; the callback runs right after the launch
        /// call with null sender and args, not after the agent has actually loaded.
        /// </summary>
        public void LaunchVirtualAgent(EventHandler onAfterVirtualAgentLoadedCallback)
        {
            if (IsVirtualAgentSupported)
            {
                LaunchVirtualAgent();
                if (onAfterVirtualAgentLoadedCallback != null)
                {
                    onAfterVirtualAgentLoadedCallback(null, null);
                }
            }
            else
            {
                throw new Exception("Virtual Agent not supported on this system or current language.");
            }
        }

        private void LaunchVirtualAgent()
        {
            try
            {
                // LaunchPoint "55" selects the second context name; every other value, including
                // null, selects the first.
                string context = CommandLineParser.LaunchPoint == "55" ? "PrinterOfflineCheckToVA2" : "PrinterOfflineCheckToVA";
                // The current device's serial number wins; the parsed command-line serial is the
                // fallback, then an empty string.
                string serialNumber = !string.IsNullOrEmpty(CommonUtils.CurrentPrinterDevice?.SerialNumber) ? CommonUtils.CurrentPrinterDevice?.SerialNumber : !string.IsNullOrEmpty(CommandLineParser.PrinterSerialNumber) ? CommandLineParser.PrinterSerialNumber : "";

                if (DORDALIOCommon.IsDORDALIO8)
                {
                    // On DORDALIO 8 the context and serial go as one space-separated string with
                    // /StateData, e.g. "PrinterOfflineCheckToVA XYZ /StateData", even when the
                    // serial is empty.
                    context += $@" {serialNumber} /StateData";                    
                    CommonUtils.LoadWebPages(context);
                }
                else 
                {
                    if (!string.IsNullOrEmpty(serialNumber))
                    {
                        // The serial is URL-escaped, e.g. "AB 12" becomes "AB%2012"; with no
                        // serial, neither Device nor StateData is added.
                        context += $@"&Device={Uri.EscapeDataString(serialNumber)}&StateData=true";
                    }

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = $@"HPSupportAssistant://VirtualAgent?Context={context}";
                    // Shell execution lets the operating system hand the URI scheme to its
                    // registered handler.
                    startInfo.UseShellExecute = true;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage($@"Launch Virtual Agent => {startInfo.FileName}");
                    }
                    Process.Start(startInfo);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($@"Exception in LaunchVirtualAgent(); => {ex.Message}");
                }
                // Rethrows after logging so that the caller of the public overload sees the
                // failure.
                throw;
            }
        }

        private string GetLocalizationFile(string UILanguage)
        {
            string localizationFile = null;
            try
            {
                // Reads the install path. The default "" comes back when the value is absent and
                // null when the key itself is absent, and the caller treats both as unsupported.
                localizationFile = (string)Registry.GetValue($@"HKEY_LOCAL_MACHINE\SOFTWARE\{DORDALIOCommon.Set64BitPath()}{CommonUtils.GetHPPath()}\HPActiveSupport", "Path", "");
                if (!string.IsNullOrEmpty(localizationFile))
                {
                    // The path is joined without adding a separator, e.g. "C:\Support\" and "en"
                    // give "C:\Support\Resources\Translations\en\localize_en.xml".
                    localizationFile += $@"Resources\Translations\{UILanguage}\localize_{UILanguage}.xml";
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($@"Exception in GetLocalizationFile({UILanguage}); => {ex.Message}");
                }
            }
            
            return localizationFile;
        }
    }
}
