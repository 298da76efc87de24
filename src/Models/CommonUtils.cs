/*
 * Serves as a static hub for the application. It holds shared state: the app name, version and
 * folder, the reporting agent, the current printer, the cancellation sources, and the last-created
 * instance of each dialog page. It also offers helpers used across views and view models. Outside
 * work goes through a few channels: starting processes or custom-protocol URLs, reflecting into
 * framework assemblies through DynamicInvoke, and writing to the registry. When
 * DORDALIOCommon.IsDORDALIO9OrHigher is true, each reflection helper moves the process working
 * directory one level up and restores it in a finally block, so callers see no lasting change. At
 * exit, onBeforeExitTasks cancels the shared token, adds printer status values, sends the report
 * and stamps the last run, in that order.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Controls;
using ObvoFen.Views.Controls;
using ObvoFen.Views.UserControls;
using ObvoFen.Models;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ObvoFen.ViewModels;
using System.Net.Security;
using System.Net;
using System.Diagnostics;
using System.Threading;
using ObvoFen.Views.Overlays;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvoFen.Models
{
    /// <summary>
    /// Class containing useful global variables and methods.
    /// </summary>
    internal static class CommonUtils
    {
        #region Class Constants and Static Members

        public static string AppName = "ObvoFen";
        /// <summary>
        /// Read from the executing assembly's name, so it follows the assembly version attribute
        /// and is formatted by Version.ToString as dot-separated numbers.
        /// </summary>
        public static string AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public const string UrlProtocol = "obvofen";
        /// <summary>
        /// Cuts the assembly location at its last backslash, so a location such as X:\dir\app.exe
        /// gives X:\dir with no trailing separator.
        /// </summary>
        public static string AppPath = System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
        /// <summary>
        /// Used by TrackPrinterData and SendReportData. It must be assigned before
        /// onBeforeExitTasks runs; otherwise those calls fail inside their own try blocks and are
        /// only logged.
        /// </summary>
        public static DataReporting ReportingAgent;
        /// <summary>
        /// Supplies the last-detected status values in TrackPrinterData. While it is null, all four
        /// values are reported as NotDetected.
        /// </summary>
        public static PrinterOfflineDiag PrinterOfflineCheckObj;

        /// <summary>
        /// Each page field holds the instance most recently built by its matching Get method below.
        /// Every call replaces it with a new object, so older references no longer match the field.
        /// </summary>
        public static MatchSerialNumberPage MatchSerialNumberPage;
        public static DiscoveringPrintersPage DiscoveringPrintersPage;
        public static DiagnosticRunning DiagnosticRunningPage;
        public static PrinterOfflineInfo PrinterOfflineInfoPage;
        public static SelectPrinterPage SelectPrinterPage;
        public static DiscoverPrinterError DiscoverPrinterErrorPage;
        public static InstallingPrinterPage InstallingPrinterPage;
        public static InstallPrinterFailed InstallPrinterFailed;

        /// <summary>
        /// Must be assigned before GetMatchSerialNumberPage is called, because that method writes
        /// FeedbackContext on it without a null check.
        /// </summary>
        public static MainWindowVM MainVMInstance;

        /// <summary>
        /// Created in the static constructor and cancelled by onBeforeExitTasks. CancellationToken
        /// is a struct copy of the token taken at construction, so if the source were later
        /// replaced, the token field would not follow it.
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource = null;
        public static CancellationToken CancellationToken;

        /// <summary>
        /// Starts null and is neither created nor cancelled in this class. Its token stays
        /// default(CancellationToken), which can never be cancelled, until both fields are
        /// assigned.
        /// </summary>
        public static CancellationTokenSource BackgroundWindowsUpdateStatusCancellationTokenSource = null;
        public static CancellationToken BackgroundWindowsUpdateStatusCancellationToken;

        public static PrinterDeviceHandler PrinterDeviceHandler = null;

        public static WindowsFormsHostOverlay WindowsFormsHostOverlay;

        /// <summary>
        /// Cache for CurrentLocale; null means the value has not been fetched yet.
        /// </summary>
        private static string _currentLocale = null;

        /// <summary>
        /// Gets the current local in use by the application.
        /// </summary>
        public static string CurrentLocale
        {
            get
            {
                // Fetched by reflection on first access. A failed invocation returns null, so the
                // cache stays empty and the getter tries again on the next read.
                if (_currentLocale == null)
                {
                    _currentLocale = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguage");
                }
                return _currentLocale;
            }
        }

        /// <summary>
        /// Allow-lists checked by LaunchCustomProtocol. The command and sub command come from the
        /// first tuple, and the parameter keys from every later tuple. List.Contains compares
        /// exactly, so matching is case-sensitive.
        /// </summary>
        private static List<string> commandWhiteList = new List<string> { "HPSupportAssistant" };
        private static List<string> subCommandWhiteList = new List<string> { "Updates", "Analyze", "GetAssist", "diags" };
        private static List<string> parameterWhiteList = new List<string> { "Device", "LaunchPoint" };
        private static string protocolSeparator = $"{':'}{'/'}{'/'}";
        private static string parameterSeparator = $"{'?'}";
        private static string keyValueParSeparator = $"{'&'}";
        private static string keyValueParEquals = $"{'='}";

        /// <summary>
        /// The printer whose image and serial number GetPrinterImage and ContactHPSupport use.
        /// GetPrinterImage may replace this instance after its product image lookup.
        /// </summary>
        public static PrinterDevice CurrentPrinterDevice { get; set; }

        /// <summary>
        /// Win32 call that ContactHPSupport uses to bring an already running process's main window
        /// forward before it starts the protocol URL.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// Runs once, before any static member is first used, so the shared token exists before any
        /// task can read it; it overrides the null field initializer above.
        /// </summary>
        static CommonUtils()
        {
            CancellationTokenSource = new CancellationTokenSource();
            CancellationToken = CancellationTokenSource.Token;
        }

        #endregion Class Constants and Members

        #region Dialog Pages
        /// <summary>
        /// Get a match serial number page.
        /// </summary>
        /// <returns></returns>
        public static MatchSerialNumberPage GetMatchSerialNumberPage()
        {
            // Sets the view model's feedback context to 1 before building the page; a null
            // MainVMInstance makes this line throw to the caller.
            MainVMInstance.FeedbackContext = 1;
            MatchSerialNumberPage = new MatchSerialNumberPage();
            return MatchSerialNumberPage;
        }

        /// <summary>
        /// Get a discover printer error page.
        /// </summary>
        /// <returns></returns>
        public static DiscoverPrinterError GetDiscoverPrinterErrorPage()
        {
            // Like every page getter here, this always builds a new page rather than reusing the
            // stored one, then stores and returns it.
            DiscoverPrinterErrorPage = new DiscoverPrinterError();
            return DiscoverPrinterErrorPage;
        }

        /// <summary>
        /// Get a select printer page.
        /// </summary>
        /// <returns></returns>
        public static SelectPrinterPage GetSelectPrinterPage()
        {
            SelectPrinterPage = new SelectPrinterPage();
            return SelectPrinterPage;
        }

        /// <summary>
        /// Get a discovering printer page.
        /// </summary>
        /// <returns></returns>
        public static DiscoveringPrintersPage GetDiscoveringPrintersPage()
        {
            DiscoveringPrintersPage = new DiscoveringPrintersPage();
            return DiscoveringPrintersPage;
        }

        /// <summary>
        /// Get a installing printer page.
        /// </summary>
        /// <returns></returns>
        public static InstallingPrinterPage GetInstallingPrinterPage()
        {
            InstallingPrinterPage = new InstallingPrinterPage();
            return InstallingPrinterPage;
        }

        /// <summary>
        /// Get a install printer failed page.
        /// </summary>
        /// <returns></returns>
        public static InstallPrinterFailed GetInstallPrinterFailed()
        {
            InstallPrinterFailed = new InstallPrinterFailed();
            return InstallPrinterFailed;
        }

        /// <summary>
        /// Get a diagnostic running page.
        /// </summary>
        /// <returns></returns>
        public static DiagnosticRunning GetDiagnosticRunningPage()
        {
            DiagnosticRunningPage = new DiagnosticRunning();
            return DiagnosticRunningPage;
        }

        /// <summary>
        /// Get a printer offline info page.
        /// </summary>
        /// <returns></returns>
        public static PrinterOfflineInfo GetPrinterOfflineInfoPage()
        {
            PrinterOfflineInfoPage = new PrinterOfflineInfo();
            return PrinterOfflineInfoPage;
        }

        #endregion Dialog Pages

        /// <summary>
        /// Get translation from key.
        /// </summary>
        /// <param name="translationKey"></param>
        /// <returns></returns>
        public static string GetTranslationFor(string translationKey)
        {
            // Delegates straight to the translation singleton. There is no exception handling
            // here, so any error there reaches the caller.
            return IXVEVO.SupportFramework.Localization.Translations.Instance.GetTranslationFromKey(translationKey);
        }

        /// <summary>
        /// Call to open url of unhandled detected printer states.
        /// </summary>
        /// <param name="launcherKey"></param>
        public static void LoadWebPages(string launcherKey)
        {
            try
            {
                // A bare file name. Because the working directory is switched to
                // DORDALIOCommon.ParentPath before the start, a relative name like this is
                // resolved against that folder.
                string launcherExecutable = "DORDALIOLauncher.exe";

                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"Running {launcherExecutable} {launcherKey});"); }

                ProcessStartInfo loadWebPagesStart = new ProcessStartInfo();
                loadWebPagesStart.FileName = launcherExecutable;
                loadWebPagesStart.Arguments = launcherKey;
                // The working directory is process-wide state. It is changed only around the start
                // call, and the inner finally restores it even when Process.Start throws; the
                // outer catch then logs the error.
                string currentWorkingDirectory = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(DORDALIOCommon.ParentPath);
                try
                {
                    Process.Start(loadWebPagesStart);
                }
                finally
                {
                    Directory.SetCurrentDirectory(currentWorkingDirectory);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in LoadWebPages(): " + ex.Message); }
            }
        }

        /// <summary>
        /// Call to open external process.
        /// </summary>
        /// <param name="systemPath"></param>
        /// <param name="programName"></param>
        /// <param name="parameters"></param>
        public static void StartProcess(string systemPath, string programName, string parameters = null)
        {
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"Running StartProcess({systemPath + programName},{parameters});"); }

                // The file name is plain concatenation, so systemPath must end with a separator.
                // With UseShellExecute false the file runs directly, not through the shell, and a
                // null parameters value passes no arguments.
                Process.Start(new ProcessStartInfo
                {
                    FileName = systemPath + programName,
                    Arguments = parameters,
                    UseShellExecute = false
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in StartProcess(): " + ex.Message); }
            }
        }

        /// <summary>
        /// Call to open url of unhandled printer states.
        /// </summary>
        /// <param name="customProtocolParameters"></param>
        public static void LaunchCustomProtocol(Tuple<string, string>[] customProtocolParameters)
        {
            // Index 0 must hold the command and sub command. An empty or null array throws here,
            // the catch logs it, and nothing is launched.
            try
            {
                //If passed values are not on whitelist
                if (!commandWhiteList.Contains(customProtocolParameters[0].Item1) || !subCommandWhiteList.Contains(customProtocolParameters[0].Item2))
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Invalid custom protocol command or sub command."); }
                    return;
                }

                // Every later tuple must have an allowed key; only keys are checked, never values.
                // A single rejected key stops the whole launch.
                for (int i = 1; i < customProtocolParameters.Length; i++)
                {
                    //If passed values are not on whitelist
                    if (!parameterWhiteList.Contains(customProtocolParameters[i].Item1))
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Invalid custom protocol parameter."); }
                        return;
                    }
                }

                string customProtocolCommand = customProtocolParameters[0].Item1 + protocolSeparator + customProtocolParameters[0].Item2 + parameterSeparator;
                for (int i = 1; i < customProtocolParameters.Length; i++)
                {
                    customProtocolCommand += customProtocolParameters[i].Item1 + keyValueParEquals + customProtocolParameters[i].Item2;

                    if ((i + 1) < customProtocolParameters.Length)
                        customProtocolCommand += keyValueParSeparator;
                }

                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"Running LaunchCustomProtocol({customProtocolCommand});"); }

                // Process.Start with one string goes through shell execution, which hands the URL
                // to whatever handler is registered for its scheme.
                Process.Start(customProtocolCommand);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in LaunchCustomProtocol(): " + ex.Message); }
            }
        }

        /// <summary>
        /// Handle mousewheel event when it comes from HTML content.
        /// </summary>
        /// <param name="controlParent"></param>
        /// <param name="e"></param>
        public static void HandlePreviewMouseWheelForInnerControls(DependencyObject controlParent, MouseWheelEventArgs e)
        {
            try
            {
                FrameworkElement frameworkElement = controlParent as FrameworkElement;

                // Walks up the logical tree through Parent until it finds an element whose exact
                // type is ScrollViewerLight. Derived types do not match, and a parent that is not
                // a FrameworkElement ends the walk with null.
                while (frameworkElement != null && frameworkElement.GetType() != typeof(ScrollViewerLight))
                {
                    frameworkElement = frameworkElement.Parent as FrameworkElement;
                }

                if (frameworkElement != null && frameworkElement.GetType() == typeof(ScrollViewerLight))
                {
                    ScrollViewer scrollViewerParent = (ScrollViewerLight)frameworkElement;
                    // Delta is positive when the wheel turns away from the user, so subtracting it
                    // scrolls up; one standard notch of 120 moves the offset by 120. Marking the
                    // event handled keeps later handlers from acting on it again.
                    scrollViewerParent.ScrollToVerticalOffset(scrollViewerParent.VerticalOffset - e.Delta);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in HandlePreviewMouseWheelForInnerControls(): " + ex.Message); }
            }
        }

        /// <summary>
        /// Get current name path 
        /// </summary>
        /// <returns></returns>
        public static string GetHPPath()
        {
            // Picks one of two fixed branch names by the DORDALIO9 check; RegisterLastRun uses the
            // result to build its registry key.
            if (!DORDALIOCommon.IsDORDALIO9OrHigher)
            {
                return "MellaDor";
            }

            return "HP";
        }

        /// <summary>
        /// Invoke HP.SupportFramework.Common.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public static T InvokeHPFrameworkCommon<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            // Stays null if the invocation throws. The final cast then gives null for a reference
            // or nullable T, and throws for a non-nullable value type, so callers should pick T
            // accordingly.
            object result = null;
            string currentWorkingDirectory = null;

            try
            {
                string assemblyName = "HP.SupportFramework.Common";
                // Qualifies the class with the assembly name. For example,
                // AppProperties.SupportAssistantCommon becomes the assembly name, a dot, then that
                // text.
                className = assemblyName + "." + className;

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    // The directory change affects the whole process, so other threads see the
                    // parent folder while the invocation runs.
                    currentWorkingDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                result = DynamicInvoke.Invoke(
                    assemblyName,
                    className, methodName,
                    arguments,
                    classObject
                );
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkCommon(): " + ex.Message); }
            }
            finally
            {
                // Restores only when a directory was saved. On older hosts, or if
                // GetCurrentDirectory itself failed, there is nothing to put back.
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentWorkingDirectory))
                {
                    Directory.SetCurrentDirectory(currentWorkingDirectory);
                }
            }

            return (T)result;
        }

        /// <summary>
        /// Invoke HP.SupportFramework.ServiceManager service interface.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public static T InvokeHPFrameworkServiceInterface<T>(string methodName, object arguments = null, object classObject = null)
        {
            object result = null;
            // Starts as String.Empty rather than null; the IsNullOrEmpty check in finally treats
            // both the same.
            string currentWorkingDirectory = String.Empty;

            try
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentWorkingDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                // The assembly and the fully qualified interface class are fixed; only the method
                // name, arguments and target object vary per call.
                result = DynamicInvoke.Invoke(
                    "HP.SupportFramework.ServiceManager",
                    "HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface", methodName,
                    arguments,
                    classObject
                );
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkServiceInterface(): " + ex.Message); }
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !String.IsNullOrEmpty(currentWorkingDirectory))
                {
                    Directory.SetCurrentDirectory(currentWorkingDirectory);
                }
            }

            return (T)result;
        }

        /// <summary>
        /// Invoke HP Support Assistant.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public static T InvokeDORDALIOEngine<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            object result = null;
            string currentWorkingDirectory = null;

            try
            {
                // Locates the engine assembly by first asking the common framework for the main
                // application path. That nested call switches and restores the directory on its
                // own before this method moves it. A null path makes Path.Combine throw, so the
                // result stays null.
                string appPath = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "MainAppPath");

                string fileName = "HP.SupportAssistant.Engine";

                string path = Path.Combine(appPath, fileName);
                // The class is looked up under a namespace equal to the assembly file name.
                className = fileName + "." + className;

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentWorkingDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                result = DynamicInvoke.Invoke(
                    path,
                    className, methodName,
                    arguments,
                    classObject
                );
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in InvokeDORDALIOEngine(): " + ex.Message); }
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentWorkingDirectory))
                {
                    Directory.SetCurrentDirectory(currentWorkingDirectory);
                }
            }

            return (T)result;
        }


        /// <summary>
        /// Invoke HP Support Assistant.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public static T InvokeHPSAUIController<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            object result = null;
            string currentWorkingDirectory = null;

            try
            {
                // Same sequence as InvokeDORDALIOEngine with a different assembly: resolve the
                // main app path, build the assembly path and qualified class name, switch
                // directory, invoke, restore, then cast.
                string appPath = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "MainAppPath");

                string fileName = "HP.SupportAssistant.UIController";

                string path = Path.Combine(appPath, fileName);
                className = fileName + "." + className;

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentWorkingDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                result = DynamicInvoke.Invoke(
                    path,
                    className, methodName,
                    arguments,
                    classObject
                );
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in InvokeHPSAUIController(): " + ex.Message); }
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentWorkingDirectory))
                {
                    Directory.SetCurrentDirectory(currentWorkingDirectory);
                }
            }

            return (T)result;
        }

        /// <summary>
        /// Tasks to run before exit.
        /// </summary>
        public static void onBeforeExitTasks()
        {
            // Each called step catches its own errors, so one failing step does not stop the later
            // ones. Only Cancel, which also runs any registered callbacks, can end this sequence
            // early.
            try
            {
                // Request graceful task completiton cancellation
                CancellationTokenSource.Cancel();
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Stop pending taks."); }

                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Sending data report."); }
                // TrackPrinterData must stay ahead of SendReportData so the tracking values are
                // already added when the report is sent.
                TrackPrinterData();
                SendReportData();

                CommonUtils.RegisterLastRun();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in onBeforeExitTasks(): " + ex.Message); }
            }
        }

        #region Data Report

        /// <summary>
        /// Send Data Report
        /// </summary>
        internal static void SendReportData()
        {
            try
            {
                // Sends under the app name with a fixed second argument. A non-empty returned
                // string is treated as an error message and logged.
                string sendError = ReportingAgent.SendReportData("ObvoFen", "0");

                if (DebugLog.IsDebug && !String.IsNullOrEmpty(sendError))
                {
                    DebugLog.LogDebugMessage("Data report sendError=" + sendError);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in SendReportData(): " + ex.Message); }
            }
        }

        /// <summary>
        /// Track printer data.
        /// </summary>
        internal static void TrackPrinterData()
        {
            try
            {
                string notDetectedStr = "NotDetected";
                // On a new cycle, the first-detected values and the product number are seeded with
                // NotDetected. IsNewCycle starts true and is never changed in this class.
                if (DataReportingCheck.IsNewCycle)
                {
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedPrinterStatusValue, notDetectedStr);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedAutomaticFirmwareUpdateStatusValue, notDetectedStr);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedPrinterDriverUpdateStatusValue, notDetectedStr);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedWindowsUpdateStatusValue, notDetectedStr);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.DiagnosedPrinterProductNumberValue, notDetectedStr);
                }

                string printerStatus = notDetectedStr;
                string fwStatus = notDetectedStr;
                string pdStatus = notDetectedStr;
                string uwStatus = notDetectedStr;
                // The last-detected values default to NotDetected and are replaced by each status
                // property's ToString only when the diagnostic object exists.
                if (PrinterOfflineCheckObj != null)
                {
                    printerStatus = PrinterOfflineCheckObj.PrinterStatus.ToString();
                    fwStatus = PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus.ToString();
                    pdStatus = PrinterOfflineCheckObj.PrinterDriverStatus.ToString();
                    uwStatus = PrinterOfflineCheckObj.WindowsUpdateStatus.ToString();
                }

                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedPrinterStatusValue, printerStatus);
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedAutomaticFirmwareUpdateStatusValue, fwStatus);
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedPrinterDriverUpdateStatusValue, pdStatus);
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedWindowsUpdateStatusValue, uwStatus);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in TrackPrinterData(): " + ex.Message); }
            }
        }

        /// <summary>
        /// Register last run
        /// </summary>
        public static void RegisterLastRun()
        {
            try
            {
                // The registry branch name depends on the support assistant version: HP from
                // version 9 onward, MellaDor before that.
                string hpPath = DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath();

                // The key is SOFTWARE\, then the 64-bit prefix from DORDALIOCommon, then the
                // branch name, then a fixed subpath ending in the app's own key.
                string regKey = @"SOFTWARE\" + hpPath + "\\HPActiveSupport\\Resources\\ObvoFen";
                // Opened writable under HKEY_LOCAL_MACHINE. OpenSubKey returns null when the key
                // is absent, so the SetValue below then throws into the catch and no key is
                // created here.
                using (RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(regKey, true))
                {
                    // The "s" format gives a sortable local-style pattern with no zone marker, so
                    // Z is appended to mark the UTC value.
                    var lastRunTimestamp = $"{DateTime.UtcNow.ToString("s")}Z";
                    regSubKey.SetValue("LastRun", lastRunTimestamp);
                    // An int argument is stored as a DWORD value of 0.
                    regSubKey.SetValue("OverallResult", 0);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in RegisterLastRun(): " + ex.Message); }
            }
        }

        #endregion

        /// <summary>
        /// Return true if current machine is using bidirectional language.
        /// </summary>
        /// <returns></returns>
        public static bool IsBidirectionalLanguage()
        {
            // Uses bool? so that a failed invocation returns null instead of throwing on the cast;
            // null is treated as left-to-right.
            bool? value = InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsBidirectionalLanguage");

            if (value == null)
                return false;

            return (bool)value;
        }

        /// <summary>
        /// Adjust control flow direction for bidirectional language.
        /// </summary>
        /// <param name="contentControl"></param>
        internal static void SetFlowDirection(ContentControl contentControl)
        {
            // Only ever switches a control to right-to-left. It never resets one to left-to-right,
            // so a control that is already RTL stays that way.
            if (CommonUtils.IsBidirectionalLanguage())
            {
                contentControl.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        #region Printer Image

        /// <summary>
        /// Relative resource path of the fallback image, used once both the device data and the
        /// product lookup yield nothing.
        /// </summary>
        internal static string NoPrinterImage
        {
            get { return "/Resources/Images/NoPrinterImage.png"; }
        }

        /// <summary>
        /// Tries the device's image file first, then its image URI. Each must be an absolute URI;
        /// otherwise the Uri constructor throws into the catch, and the second source is not tried
        /// in that pass.
        /// </summary>
        internal static BitmapImage GetPrinterImage(bool isRecall = false)
        {
            BitmapImage bitmapImage = null;

            try
            {
                if (CurrentPrinterDevice != null)
                {
                    if (!string.IsNullOrEmpty(CurrentPrinterDevice.ImageFile))
                    {
                        bitmapImage = new BitmapImage(new Uri(CurrentPrinterDevice.ImageFile, UriKind.Absolute));
                    }

                    if (bitmapImage == null && !string.IsNullOrEmpty(CurrentPrinterDevice.ImageUri))
                    {
                        bitmapImage = new BitmapImage(new Uri(CurrentPrinterDevice.ImageUri, UriKind.Absolute));
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrinterImage(): " + ex.Message); }
            }
            finally
            {
                // The fallback runs in finally, so it also applies after an exception. The first
                // pass asks the product web service to fill in image data, then calls itself once
                // with isRecall true. That second pass ends with NoPrinterImage, so the recursion
                // goes at most one level deep.
                if (bitmapImage == null)
                {
                    if (!isRecall)
                    {
                        PrinterDevice printerDevice = CurrentPrinterDevice;
                        ProductWebService.GetProductImageFileFromPIDS(ref printerDevice);
                        // Written back because the lookup takes the device by ref and may change
                        // which instance the variable holds.
                        CurrentPrinterDevice = printerDevice;

                        bitmapImage = GetPrinterImage(true);
                    }
                    else
                    {
                        bitmapImage = new BitmapImage(new Uri(NoPrinterImage, UriKind.Relative));
                    }
                }
            }
            return bitmapImage;
        }

        #endregion Printer Image

        #region Virtual Agent

        /// <summary>
        /// Uses the virtual agent without a callback when the profile reports support; otherwise
        /// falls back to the custom-protocol launch in ContactHPSupport.
        /// </summary>
        internal static void LaunchContactHP()
        {
            if (CommonUtils.IsVirtulAgentSupported())
            {
                LaunchVirtualAgent(null);
            }
            else
            {
                ContactHPSupport();
            }
        }

        /// <summary>
        /// Opens the LorsaRel page through the host's launcher.
        /// </summary>
        internal static void LaunchLorsaRel()
        {
            LoadWebPages("LorsaRel");
        }

        public static bool IsVirtulAgentSupported()
        {
            // Reading this property builds VirtualAgentProfile on first access, which in turn
            // fetches CurrentLocale.
            return VirtualAgentProfile.IsVirtualAgentSupported;
        }

        public static void LaunchVirtualAgent(EventHandler onAfterVirtualAgentLoadedCallback)
        {
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("LaunchVirtualAgent requested."); }

                VirtualAgentProfile.LaunchVirtualAgent(onAfterVirtualAgentLoadedCallback);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in LaunchVirtualAgent(): " + ex.Message); }
            }
        }

        #endregion Virtual Agent

        #region ContactHP

        /// <summary>
        /// Call contact HP.
        /// </summary>
        public static void ContactHPSupport()
        {
            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("ContactHPSupport was requested."); }

            try
            {
                // The serial number is chosen in order: the current printer's, then the one parsed
                // from the command line, then the literal DeviceSelector when both are empty or
                // missing.
                string serialNumber = !string.IsNullOrEmpty(CommonUtils.CurrentPrinterDevice?.SerialNumber)
                    ? CommonUtils.CurrentPrinterDevice?.SerialNumber
                    : (!string.IsNullOrEmpty(CommandLineParser.PrinterSerialNumber)
                        ? CommandLineParser.PrinterSerialNumber
                        : "DeviceSelector");

                var deviceParam = $"&Device={serialNumber}";

                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The URL is built directly here rather than through LaunchCustomProtocol, so the
                // allow-lists are not consulted for it.
                startInfo.FileName = "HPSupportAssistant://GetAssist?LaunchPoint=71" + deviceParam;
                startInfo.UseShellExecute = true;

                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"Running ProcessStart({startInfo.FileName});"); }

                // If a process with that exact name is running, its main window is brought forward
                // first; the URL is started in either case.
                Process dordalio = CommonUtils.GetProcess("HPSF");

                if (dordalio != null)
                {
                    dordalio.StartInfo = startInfo;
                    SwitchToThisWindow(dordalio.MainWindowHandle, true);
                }

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in ContactHPSupport(): " + ex.Message); }
            }
        }

        public static Process GetProcess(string processName)
        {
            // Returns the first process whose name matches exactly and case-sensitively.
            // ProcessName has no file extension, so pass the bare name; null means no match.
            foreach (Process process in Process.GetProcesses())
            {
                if (process.ProcessName.Equals(processName))
                {
                    return process;
                }
            }

            return null;
        }

        /// <summary>
        /// Create a custom security protocol
        /// </summary>
        public static void SetCustomSecurityProtocol()
        {
            // A process-wide setting: restricts ServicePointManager connections to TLS 1.2 and 1.3
            // and replaces any earlier certificate validation callback.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("ServerCertificateValidationCallback called."); }
                // Accepts a server certificate only when the platform reported no SSL policy
                // errors; each call is logged in debug mode.
                return sslPolicyErrors == SslPolicyErrors.None;
            };
        }

        #endregion ContactHP

        #region Virtual Agent

        /// <summary>
        /// Virtual Agent configuration and profile.
        /// </summary>
        public static VirtualAgentProfile VirtualAgentProfile
        {
            get
            {
                // Built lazily with the locale at first access and then kept, so it is never
                // rebuilt for a later locale.
                if (_virtualAgentProfile == null)
                {
                    _virtualAgentProfile = new VirtualAgentProfile(CurrentLocale);
                }
                return _virtualAgentProfile;
            }
        }

        private static VirtualAgentProfile _virtualAgentProfile = null;

        #endregion
    }

    /// <summary>
    /// Holds the flag read by TrackPrinterData. It starts true, so the first-detected values are
    /// seeded unless the flag is set false before that call.
    /// </summary>
    public static class DataReportingCheck
    {
        public static bool IsNewCycle { get; set; } = true;
    }
}
