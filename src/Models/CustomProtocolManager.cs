/*
 * Parses the command line when constructed and then, on request, registers or unregisters the
 * application's URL protocol for its own executable. Registering also writes a state-data value
 * under a fixed HKLM registry key, and unregistering removes the state-data values there. The
 * constructor must run first: it fills appProcessFile, which both actions pass to CustomProtocol,
 * and it sets ParsingError. Each action does work only when its CommandLineParser flag is set.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Reflection;

namespace ObvoFen.Models
{
    /// <summary>
    /// Responsible for all custom protocol functions
    /// </summary>
    internal class CustomProtocolManager
    {
        #region Private Members

        private string appProcessFile;
        private string appProcess;
        private string appPath;

        private static readonly string _hpPath = DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath();
        /// <summary>
        /// Built once at type load from DORDALIOCommon.Set64BitPath and CommonUtils.GetHPPath;
        /// register and unregister both target this same key.
        /// </summary>
        private static readonly string _keyName = $@"SOFTWARE\{ _hpPath }\HPActiveSupport\Resources\ObvoFen";

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Stays true unless the constructor finishes parsing and path setup without failure;
        /// callers read it to decide whether to continue.
        /// </summary>
        public bool ParsingError { get; set; }
        #endregion

        public CustomProtocolManager()
        {
            try
            {
                // Set before parsing so that an early return or an exception leaves it true.
                ParsingError = true;
                if (!CommandLineParser.ParseCommandLine(Environment.GetCommandLineArgs()))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Parse command line failed. Exit.");
                    }

                    return;
                }
                appProcessFile = Assembly.GetExecutingAssembly().Location;
                // Splits the assembly path into folder and file name, e.g. "C:\App\ObvoFen.exe"
                // gives "C:\App\" and "ObvoFen".
                appProcess = appProcessFile.Substring(appProcessFile.LastIndexOf("\\") + 1);
                appPath = appProcessFile.Substring(0, (appProcessFile.Length - appProcess.Length));
                // Drops the last four characters, which assumes a four-character extension such as
                // ".exe".
                appProcess = appProcess.Substring(0, (appProcess.Length - 4));

                ParsingError = false;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in CustomProtocolManager(): {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Returns true once the URL protocol registration call has returned. The state-data write
        /// that follows catches its own errors, so its failure does not change the result. Returns
        /// false when the Register flag is unset or registration throws.
        /// </summary>
        public bool RegisteringActionRequested()
        {
            bool isActionComplete = false;
            try
            {
                if (CommandLineParser.Register)
                {
                    CustomProtocol.RegisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog);
                    }
                    isActionComplete = true;                    
                    RegisterStateDataSuppport();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in RegisteringActionRequested(): {ex.Message}");
                }
            }

            return isActionComplete;
        }

        /// <summary>
        /// Returns true once the protocol removal call has returned; the later removal of the
        /// state-data values swallows its own errors. Returns false when the Unregister flag is
        /// unset or removal throws.
        /// </summary>
        public bool UnregisteringActionRequested()
        {
            bool isActionComplete = false;

            try
            {
                if (CommandLineParser.Unregister)
                {
                    CustomProtocol.UnregisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog);
                    }
                    isActionComplete = true;
                    UnregisterStateDataSuppport();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in UnregisteringActionRequested(): {ex.Message}");
                }
            }

            return isActionComplete;
        }

        /// <summary>
        /// Creates the key if it is missing and stores StateDataSupport as false.
        /// </summary>
        private void RegisterStateDataSuppport()
        {
            try
            {
                using (RegistryKey soft = Registry.LocalMachine.CreateSubKey(_keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    soft.SetValue("StateDataSupport", false);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in RegisterStateDataSuppport(): {ex.Message}");
                }
            }
        }

        private void UnregisterStateDataSuppport()
        {
            try
            {
                // Any failure, including a missing key (null from OpenSubKey) or a missing value,
                // is logged and swallowed. StateDataSupportVersion is deleted only if deleting
                // StateDataSupport succeeded.
                using (RegistryKey softKey = Registry.LocalMachine.OpenSubKey(_keyName, true))
                {
                    softKey.DeleteValue("StateDataSupport");
                    softKey.DeleteValue("StateDataSupportVersion");
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in UnregisterStateDataSuppport(): {ex.Message}");
                }
            }
        }

        private void RegisterPSDRPresent()
        {
        }

        private void UnregisterPSDRPresent()
        {
        }
    }
}
