/*
 * Prepares the process before any window exists and controls how it starts. The static constructor
 * runs before Application_Startup. It fixes the working directory to the executable's folder,
 * loads the support assemblies and lets the custom-protocol handler end the process for register
 * or unregister requests. Startup then rejects a second process that carries the same session ID.
 * Outside silent mode it uses a machine-wide named mutex, so a second interactive instance
 * restores the first one's window and shuts down. Every handler catches its own exceptions and at
 * most logs them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Localization;
using ObvoFen.Models;
using System.Security.AccessControl;
using System.Threading;
using System.Security.Principal;

namespace ObvoFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field for the whole process life; its existence is what later instances
        /// detect when they try to open it by name.
        /// </summary>
        private static Mutex singleInstanceMutex;

        #region Native methods
        /// <summary>
        /// Win32 window calls; ShowCurrentWindow uses the first two on another process's main
        /// window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        #endregion Native methods


        /// <summary>
        /// Runs once, before the first use of any App member, so the directory, logging and
        /// assemblies are ready before startup events fire. An exception skips the remaining steps
        /// but is only logged, and the app still starts.
        /// </summary>
        static App()
        {
            try
            {
                // Keeps the assembly path up to its last backslash, e.g. C:\App\x.exe gives
                // C:\App, so relative paths resolve next to the executable whatever folder it was
                // launched from.
                string dir = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
                System.IO.Directory.SetCurrentDirectory(dir);


                DebugLog.Init("HP Printer Offline Check", false, false);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("============Begin ObvoFen v" + CommonUtils.AppVersion + "============", DebugLog.IndentType.None);
                }

                // The four framework names are added only when the version check passes, and the
                // common assembly always is, so the list holds one or five names.
                List<string> assemblyNames = new List<string>();

                // If we're running SA 9 or higher, assemblies will be hardcoded
                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    assemblyNames.AddRange(new string[]
                        {
                            "HP.SupportFramework.dll",
                            "HP.SupportFramework.Common.dll",
                            "HP.SupportFramework.Localization.dll",
                            "HP.SupportFramework.UI.dll"
                        });
                }

                assemblyNames.AddRange(new string[] { "HP.OCF.Common.dll", });

                //Load all additional items
                CommonAssemblyLoader.Initialize(assemblyNames);

                //This is to support Windows 10 installs as we cannot be in the .. folder at startup due to folder security or we'll get a exception
                System.IO.Directory.SetCurrentDirectory("..");
                // Called by assembly file, type and method name rather than through a compiled
                // reference, while the working directory is still the parent folder.
                DynamicInvoke.Invoke("HP.OCF.Common.dll", "HP.OCF.Common.Utils.Log", "Init", null, null);

                // Puts the executable's folder back as the working directory before the protocol
                // handler and loader below run.
                System.IO.Directory.SetCurrentDirectory(dir);

                CustomProtocolManager protocolManager = new CustomProtocolManager();
                // Any of these three outcomes ends the process at once with code 0, before any
                // startup event or window. That covers command lines that fail to parse and
                // launches that only register or unregister the protocol.
                if (protocolManager.ParsingError || protocolManager.RegisteringActionRequested() || protocolManager.UnregisteringActionRequested())
                {
                    Environment.Exit(0);
                }

                //Load PrintScanDoctor
                PSDRAssemblyLoader.Load();

            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in App(): " + exception.Message);
                }
            }
        }


        /// <summary>
        /// Returning right after Shutdown keeps a rejected session from reaching the
        /// single-instance step.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                //Log the details for command line parameters
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("----------Parameter List-----------------", DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Launch Point = " + CommandLineParser.LaunchPoint);
                    DebugLog.LogDebugMessage("Session ID = " + CommandLineParser.SessionId);
                    DebugLog.LogDebugMessage("Silent Mode = " + CommandLineParser.IsSilentMode.ToString());
                    DebugLog.LogDebugMessage("State Data Enabled = " + CommandLineParser.IsStateDataEnabled.ToString());
                    DebugLog.LogDebugMessage("Verbose Mode = " + CommandLineParser.IsVerboseMode.ToString());
                    DebugLog.LogDebugMessage("Context = " + CommandLineParser.Context);
                    DebugLog.LogDebugMessage("Source = " + CommandLineParser.Source);
                    DebugLog.LogDebugMessage("Serial Number = " + CommandLineParser.PrinterSerialNumber);
                    DebugLog.LogDebugMessage("-----------------------------------------");
                }

                //Set the Custom Security Protocol
                CommonUtils.SetCustomSecurityProtocol();

                // An empty or absent session ID skips the check, so only launches that carry one
                // are compared with other processes.
                if (!string.IsNullOrEmpty(CommandLineParser.SessionId) && !IsSessionIdUnique(CommandLineParser.SessionId))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ERROR. SessionId is already being used.");
                    }
                    Current.Shutdown(0);
                    return;
                }

                    //Single Instance checking
                if (!CommandLineParser.IsSilentMode)
                {

                    // The Mutex constructor sets this to whether this process created the mutex;
                    // it stays false when an existing one was opened.
                    bool isInitiallyLocked = false;
                        //First we check if the app is currently being run by another user.
                        MutexSecurity mutexSecurity = new MutexSecurity();
                        // Grants the Everyone group the same two rights that are requested when
                        // opening, so an instance under another account can open the mutex.
                        MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                        mutexSecurity.AddAccessRule(rule);
                        try
                        {
                            // The Global prefix makes the name visible across all sessions on the
                            // machine, and the assembly name makes every copy of this executable
                            // share one mutex.
                            singleInstanceMutex = Mutex.OpenExisting(@"Global\" + Assembly.GetExecutingAssembly().GetName().Name, MutexRights.Modify | MutexRights.Synchronize);
                        }
                        catch
                        {
                            // Reached when opening fails, normally because no instance has created
                            // the mutex yet. Only the rights granted above are asked for when
                            // opening, so another user's instance is found too.
                            singleInstanceMutex = new Mutex(true, @"Global\" + Assembly.GetExecutingAssembly().GetName().Name, out isInitiallyLocked, mutexSecurity);
                        }

                    // False means another instance already had the mutex, so its window is brought
                    // forward and this instance is shut down.
                    if (!isInitiallyLocked)
                    {
                        // Indicate the mutex could not be received on creation of second instance.
                        ShowCurrentWindow();
                        Current.Shutdown(0);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Application is already running. Closing second instance and restoring the current window.");
                        }
                    }
                }
                else
                {
                    // Initializing translations at application start up
                    Translations translations = Translations.Instance;
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Application_Startup(): " + exception.Message);
                }
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                CommonUtils.onBeforeExitTasks();
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Application_Exit: " + exception.Message);
                }
            }
            finally
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("============End session============");
                }
            }
        }
        /// <summary>
        /// Reports the innermost exception as its full type name and message, e.g. "Exception
        /// Details: System.InvalidOperationException: ...", but shows it only in test mode.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                Exception ex = e.Exception.GetBaseException();
                Type exType = ex.GetType();

                sb.Append("Exception Details: ");
                sb.Append(exType.FullName);
                sb.Append(": ");
                sb.Append(ex.Message);

                // A null result and false both skip the message box.
                bool? isTestMode = CommonUtils.InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsTestMode");
                if (isTestMode != null && isTestMode == true)
                {
                    MessageBox.Show(sb.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception err)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Application_DispatcherUnhandledException :" + Environment.NewLine + err.ToString());
                }
            }
        }

        /// <summary>
        /// Reads, through a WMI Win32_Process query by process ID, the command line of each other
        /// process that has this process's name. It returns false as soon as one contains the
        /// session ID as a substring. Any exception also returns false, so a failed query makes
        /// startup shut down.
        /// </summary>
        private bool IsSessionIdUnique(string currentSessionId)
        {
            bool isUnique = true;
            try
            {
                // Check if there is other process that uses same session ID.
                string query = "SELECT CommandLine FROM Win32_Process WHERE ProcessId = ";
                // Check if there is already an instance running.
                var currentProcess = Process.GetCurrentProcess();
                var runningProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
                foreach (Process pr in runningProcesses)
                {
                    // Skips this process, whose own command line would always contain the ID.
                    if (currentProcess.Id != pr.Id)
                    {
                        StringBuilder cmdLineBuilder = new StringBuilder();
                        using (ManagementObjectSearcher managementSearcher = new ManagementObjectSearcher(query + pr.Id.ToString()))
                        {
                            foreach (ManagementObject mgmtObj in managementSearcher.Get())
                            {
                                // A null CommandLine appends nothing, so that process's text is
                                // only spaces and cannot match.
                                cmdLineBuilder.Append(mgmtObj["CommandLine"]);
                                cmdLineBuilder.Append(" ");
                            }
                        }
                        string cmdLine = cmdLineBuilder.ToString();
                        if (!string.IsNullOrEmpty(cmdLine) && cmdLine.Contains(currentSessionId))
                        {
                            isUnique = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                isUnique = false;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsSessionIdUnique() => " + exc.Message);
                }
            }
            return isUnique;
        }

        private void ShowCurrentWindow()
        {
            try
            {
                // Find other instances of the app
                Process currentProcess = Process.GetCurrentProcess();
                foreach (Process proc in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    if (currentProcess.Id != proc.Id)
                    {
                        // Bring the already-opened instance's window to the foreground and restore it.
                        SetForegroundWindow(proc.MainWindowHandle);
                        // 9 is SW_RESTORE, which shows the window and returns it from minimized or
                        // maximized to its earlier size and position.
                        ShowWindow(proc.MainWindowHandle, 9);
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ShowCurrentWindow(): " + exc.Message);
                }
            }
        }
    }
}
