using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using ObvoFen.Models;
using static ObvoFen.Models.CommonUtils;
using ObvoFen.TestHelper;
using static ObvoFen.TestHelper.Testing;

using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using IXVEVO.SupportFramework.Common.Utilities;


namespace ObvoFen.ViewModels
{
    /// <summary>
    /// Installs CurrentPrinterDevice, then shows the diagnostic page or the failure page.
    /// </summary>
    public class InstallingPrinterPageVM : ViewModelBase
    {
        /// <summary>
        /// One-shot deferral timer, so the install starts after the page is shown.
        /// </summary>
        DispatcherTimer testTimer = new DispatcherTimer();  // View Page Unit Testing
        public InstallingPrinterPageVM()
        {
            try
            {
                // View Page Unit Testing
                testTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                testTimer.Tick += OnTestTimer;
                if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                    testTimer.Start();
                }
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in InstallingPrinterPageVM(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #region View Page Unit Testing

        private void OnTestTimer(object sender, EventArgs e)
        {
            try
            {
                testTimer.Stop();

                // Use background worker to install printer
                BackgroundWorker installPrinterRunner = new BackgroundWorker { WorkerSupportsCancellation = true };
                installPrinterRunner.DoWork += runInstallPrinter;
                installPrinterRunner.WorkerReportsProgress = true;
                installPrinterRunner.RunWorkerCompleted += runInstallPrinter_RunWorkerCompleted;
                installPrinterRunner.RunWorkerAsync();

                // Form display redraw in main thread
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    CommonUtils.WindowsFormsHostOverlay.ShowAdsBanner();
                });
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in OnTestTimer(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Requires CurrentPrinterDevice to be set; if it is null, the exception here is swallowed
        /// and the completed handler shows the install failed page.
        /// </summary>
        private void runInstallPrinter(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Logging
                ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.InstallingPrinterPageCount, true);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runInstallPrinter", DebugLog.IndentType.None);
                }

                if ((!Test.TestEnabled) || (!Test.ForcePrinterInstallationToFail))
                {
                    // Use PSDR configuration tool to install the current printer
                    if (PSDRHandler.InstallPrinter(CommonUtils.CurrentPrinterDevice.Location, CommonUtils.CurrentPrinterDevice.UUID, 3))
                    {
                        // Marked installed before the queue name is checked; the re-read below may
                        // replace the device object.
                        CommonUtils.CurrentPrinterDevice.IsInstalled = true;

                        // PSDR tool will ask UI app to update printer name and port name in registry
                        // If those items are empty, PSDR tool may fail
                        if (String.IsNullOrEmpty(CommonUtils.CurrentPrinterDevice.QueueName))
                        {
                            // The queue name may only be present in the registry once installation
                            // has happened.
                            CommonUtils.CurrentPrinterDevice.TryReadingPendingPrinterDataFromRegistry();
                        }

                        if (String.IsNullOrEmpty(CommonUtils.CurrentPrinterDevice.QueueName))
                        {
                            // With still no queue name, the stale record is dropped and the
                            // Windows queue re-enumerated, so the device is looked up again once.
                            CommonUtils.PrinterDeviceHandler.RemovePrinterDevice(CommonUtils.CurrentPrinterDevice.FullSerialNumber);

                            // Consider the current printer not installed - try installing once
                            CommonUtils.PrinterDeviceHandler.GetHPPrintersFromWindowsQueue();
                            // The argument is read before the assignment, so the lookup uses the
                            // old device's serial. A miss sets CurrentPrinterDevice to null, which
                            // the completed handler takes as a failed install.
                            CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.GetPrinterDevice(CommonUtils.CurrentPrinterDevice.FullSerialNumber);                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runInstallPrinter exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Reads IsInstalled from whichever device object the worker left in place; no device
        /// counts as not installed.
        /// </summary>
        private void runInstallPrinter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runInstallPrinter_RunWorkerCompleted", DebugLog.IndentType.None);
                }

                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    if (CommonUtils.CurrentPrinterDevice?.IsInstalled == true)
                    {
                        Navigator.NavigateToUserControl(CommonUtils.GetDiagnosticRunningPage());    // Page 10 -- Diagnostic step
                    }
                    else
                    {
                        Navigator.NavigateToUserControl(CommonUtils.GetInstallPrinterFailed()); // Install printer failed
                    }
                });
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in runInstallPrinter_RunWorkerCompleted(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #endregion View Page Unit Testing
    }
}
