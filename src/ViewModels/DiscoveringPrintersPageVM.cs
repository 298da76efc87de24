/*
 * Searches the network for printers and then picks the next page from what was found. A
 * one-millisecond DispatcherTimer fires once after construction and starts a BackgroundWorker. The
 * worker clears CommonUtils.CurrentPrinterDevice, runs two discovery passes in parallel through
 * the shared CommonUtils.PrinterDeviceHandler, and looks up the command-line serial number among
 * the results. The completion handler runs on the UI thread and routes by three things: whether a
 * device was matched, whether it is installed, and whether any printer was detected at all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using ObvoFen.Models;
using static ObvoFen.Models.CommonUtils;
using ObvoFen.TestHelper;
using static ObvoFen.TestHelper.Testing;

using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using IXVEVO.SupportFramework.Common.Utilities;

using System.Threading.Tasks;


namespace ObvoFen.ViewModels
{
    public class DiscoveringPrintersPageVM : ViewModelBase
    {
        /// <summary>
        /// One-shot trigger: the timer is stopped in its first tick, so discovery runs once per
        /// instance.
        /// </summary>
        DispatcherTimer testTimer = new DispatcherTimer();  // View Page Unit Testing
        public DiscoveringPrintersPageVM()
        {
            try
            {
                // View Page Unit Testing
                testTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                testTimer.Tick += OnTestTimer;
                // Skipped in the designer, so the view can be opened there without starting
                // discovery or navigating.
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
                    DebugLog.LogDebugMessage("Exception in DiscoveringPrintersPageVM(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #region View Page Unit Testing

        private void OnTestTimer(object sender, EventArgs e)
        {
            try
            {
                // Stopped first, so the one-millisecond timer cannot start a second worker.
                testTimer.Stop();

                // Use background worker
                BackgroundWorker matchPrinter = new BackgroundWorker { WorkerSupportsCancellation = true };
                matchPrinter.DoWork += runDiscoverPrinters;
                matchPrinter.WorkerReportsProgress = true;
                matchPrinter.RunWorkerCompleted += runDiscoverPrinters_RunWorkerCompleted;
                // Started from the UI-thread tick, so RunWorkerCompleted comes back on the UI
                // thread, where the handler navigates.
                matchPrinter.RunWorkerAsync();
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

        private void runDiscoverPrinters(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Logging
                ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.DiscoveringHPPrintersPageShowCount, true);                

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runDiscoverPrinters", DebugLog.IndentType.None);
                }

                // Cmd line input
                string SerialNumber = CommandLineParser.PrinterSerialNumber;
                // A null serial stays null and is passed unchanged to GetPrinterDevice. Otherwise
                // surrounding spaces are removed; for example, " ABC12 " becomes "ABC12".
                if (SerialNumber != null)
                {
                    SerialNumber = SerialNumber.Trim();
                }
                
                // Cleared before searching, so a device left over from an earlier page cannot
                // survive a failed lookup or a swallowed exception. The completion handler reads
                // null as no match.
                CommonUtils.CurrentPrinterDevice = null;

                // Trigger search for HP printers locally attached
                if ((!Test.TestEnabled) || (!Test.ForcePrinterDiscoverToBeEmpty))
                {
                    // Both passes are created unstarted and then started together, so the worker
                    // blocks only as long as the slower one takes. The first pass waits on an
                    // asynchronous method inside its own task.
                    List<Task> discInitTasks = new List<Task>()
                    {
                        new Task(() => CommonUtils.PrinterDeviceHandler.GetHPPrintersFromWSDDiscovery().Wait(), CommonUtils.CancellationToken),
                        new Task(() => CommonUtils.PrinterDeviceHandler.GetHPPrintersFromARP(), CommonUtils.CancellationToken)
                    };

                    // Let 2 background tasks run
                    discInitTasks.ForEach(task => task.Start());
                    // WaitAll throws an AggregateException if either task faults or is canceled.
                    // The catch below swallows it, the lookup is skipped, and CurrentPrinterDevice
                    // stays null.
                    Task.WaitAll(discInitTasks.ToArray());
                }
                else
                {
                    // Test mode with empty discovery forced: the worker waits three seconds
                    // instead of searching, so the handler gains no newly discovered printers.
                    Thread.Sleep(3000); 
                }

                // Each test switch takes effect only when testing is enabled; with testing off,
                // the real lookup always runs.
                if ((!Test.TestEnabled) || (!Test.ForceDiscoveredPrinterMatchToFail))
                {
                    // Find a printer record matching the current PSDR serial number
                    CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.GetPrinterDevice(SerialNumber);
                }
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runDiscoverPrinters exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        private void runDiscoverPrinters_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runDiscoverPrinters_RunWorkerCompleted", DebugLog.IndentType.None);
                }

                // No device with printers detected, or a device that is not installed, both lead
                // to the select page. No device and none detected leads to the error page. An
                // installed device goes straight to diagnostics.
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    if (CommonUtils.CurrentPrinterDevice == null)   // No match found
                    {
                        // Check if any HP printer is available
                        if ((CommonUtils.PrinterDeviceHandler != null) && (CommonUtils.PrinterDeviceHandler.HPPrinterDetected))
                        {
                            Navigator.NavigateToUserControl(CommonUtils.GetSelectPrinterPage());    // Page 7 -- Select your printer
                        }
                        else
                        {
                            Navigator.NavigateToUserControl(CommonUtils.GetDiscoverPrinterErrorPage()); // Page 8 -- Discovery printer error
                        }
                    }
                    else
                    {
                        // Already installed
                        if (CommonUtils.CurrentPrinterDevice.IsInstalled)
                        {
                            Navigator.NavigateToUserControl(CommonUtils.GetDiagnosticRunningPage());    // Page 10 -- Diagnostic step
                        }
                        else    // Need to be installed
                        {
                            // A matched but uninstalled printer is sent to the select page rather
                            // than being installed from here.
                            Navigator.NavigateToUserControl(CommonUtils.GetSelectPrinterPage());    // Page 7 -- Select your printer
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in runDiscoverPrinters_RunWorkerCompleted(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        #endregion View Page Unit Testing
    }
}
