/*
 * Starts each diagnostic cycle: it loads the test switches, resets reporting and shared printer
 * state, and tries to identify the printer named by the command-line serial number. A
 * one-millisecond DispatcherTimer fires once after construction; its tick loads and logs the test
 * settings, then starts a BackgroundWorker. The worker first tries a direct match on the serial
 * number, then falls back to reading the Windows print queues and looking the serial up there.
 * Back on the UI thread, the completion handler goes to diagnostics on a match, to the select page
 * when printers were found but none matched, and to network discovery otherwise.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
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
    public class MatchSerialNumberPageVM : ViewModelBase
    {
        /// <summary>
        /// One-shot trigger: the tick stops it first, so test loading and matching run once per
        /// instance.
        /// </summary>
        DispatcherTimer testTimer = new DispatcherTimer();  // View Page Unit Testing

        public MatchSerialNumberPageVM()
        {
            try
            {
                // View Page Unit Testing
                testTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                testTimer.Tick += OnTestTimer;
                // Skipped in the designer, so the view there does not load test files, match
                // printers or navigate.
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
                    DebugLog.LogDebugMessage("Exception in MatchSerialNumberPageVM(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #region View Page Unit Testing

        private void OnTestTimer(object sender, EventArgs e)
        {
            try
            {
                // Stopped first, so the one-millisecond timer does not fire again and repeat the
                // whole cycle.
                testTimer.Stop();

                // Load test properties from testing file
                Testing.LoadTestProperties();

                // Log testing setting
                if (Test.TestEnabled)
                {
                    // This block is not gated by DebugLog.IsDebug, unlike the other log calls in
                    // these pages. It lists the switches these pages consult, along with several
                    // others.
                    DebugLog.LogDebugMessage("----------Test Enabled - Parameter List-----------------", DebugLog.IndentType.None);

                    DebugLog.LogDebugMessage("ForceFunctionDiscoveryToFail = " + Test.ForceFunctionDiscoveryToFail.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForceReverseMatchToFail = " + Test.ForceReverseMatchToFail.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForcePrinterEnumeratorToBeEmpty = " + Test.ForcePrinterEnumeratorToBeEmpty.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForcePrinterDiscoverToBeEmpty = " + Test.ForcePrinterDiscoverToBeEmpty.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForceDiscoveredPrinterMatchToFail = " + Test.ForceDiscoveredPrinterMatchToFail.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForcePrinterInstallationToFail = " + Test.ForcePrinterInstallationToFail.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForcePrinterStatusToBeOffline = " + Test.ForcePrinterStatusToBeOffline.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForceAutoFirmwareUpdateError = " + Test.ForceAutoFirmwareUpdateError.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForcePrinterDriverResult = " + Test.ForcePrinterDriverResult.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("ForceWindowsUpdateResult = " + Test.ForceWindowsUpdateResult.ToString(), DebugLog.IndentType.None);

                    DebugLog.LogDebugMessage("--------------------------------------------------------", DebugLog.IndentType.None);
                }

                // Testing override ends here

                // Use background worker
                BackgroundWorker matchPrinter = new BackgroundWorker { WorkerSupportsCancellation = true };
                matchPrinter.DoWork += runMatchSerialNumber;
                matchPrinter.WorkerReportsProgress = true;
                matchPrinter.RunWorkerCompleted += runMatchSerialNumber_RunWorkerCompleted;
                // Test properties are loaded before this call, so the worker's switch checks see
                // the freshly loaded values.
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

        private void runMatchSerialNumber(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Logging - New cycle - Reset internal tracking reports
                DataReportingCheck.IsNewCycle = true;

                 // Logging      
                ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.IdentifyingHPPrinterPageShowCount, true);
               
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runMatchSerialNumber", DebugLog.IndentType.None);
                }

                // Cmd line input
                string SerialNumber = CommandLineParser.PrinterSerialNumber;
                // A whitespace-only serial trims to empty and is then treated like a missing one
                // by the IsNullOrEmpty check below.
                if (SerialNumber != null)
                {
                    SerialNumber = SerialNumber.Trim();
                }
                
                CommonUtils.CurrentPrinterDevice = null;   // Clear the existing matched printer record, if any
                // Later pages discover and look up printers through this shared handler. Replacing
                // it here means nothing gathered by an earlier handler is reached through
                // CommonUtils any more.
                CommonUtils.PrinterDeviceHandler = new PrinterDeviceHandler();  // New PrinterDeviceHandler

                // Step one, the direct match, is attempted only when the serial is non-empty.
                if (!String.IsNullOrEmpty(SerialNumber))
                {
                    // Try to match PSDR serial number with supported print devices
                    if ((!Test.TestEnabled) || (!Test.ForceFunctionDiscoveryToFail))
                    {
                        // A null result falls through to the queue fallback below.
                        CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.MatchPrinterDevice(SerialNumber);
                    }
                }

                // Reached when there is no direct match, a forced failure, or an empty or missing
                // serial. In that last case GetPrinterDevice below is still called with the null
                // or empty value.
                if (CommonUtils.CurrentPrinterDevice == null)   // No match found
                {
                    // Enumerate existing printers in Windows printer queue
                    if ((!Test.TestEnabled) || (!Test.ForcePrinterEnumeratorToBeEmpty))
                    {
                        // Enumeration runs only after the direct match has failed, so the lookup
                        // below searches the queue printers.
                        CommonUtils.PrinterDeviceHandler.GetHPPrintersFromWindowsQueue();
                    }
                    else
                    {
                        // Test mode with an empty enumerator forced: the worker waits three
                        // seconds instead of enumerating, so the handler gains no queue printers.
                        Thread.Sleep(3000);
                    }

                    // Try to match PSDR serial number with enumerated print devices
                    if ((!Test.TestEnabled) || (!Test.ForceReverseMatchToFail))
                    {
                        // An exception anywhere above is swallowed by the catch.
                        // CurrentPrinterDevice keeps whatever it held at that point, which is null
                        // if the failure came before a match.
                        CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.GetPrinterDevice(SerialNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runMatchSerialNumber exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        private void runMatchSerialNumber_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runMatchSerialNumber_RunWorkerCompleted", DebugLog.IndentType.None);
                }

                // Unlike the discovery page, a match here goes to diagnostics without checking
                // IsInstalled.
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
                            Navigator.NavigateToUserControl(CommonUtils.GetDiscoveringPrintersPage());    // Page 3 -- Discovering printers
                        }
                    }                    
                    else
                    {
                        Navigator.NavigateToUserControl(CommonUtils.GetDiagnosticRunningPage());    // Page 10 -- Diagnostic step
                    }
                });
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in runMatchSerialNumber_RunWorkerCompleted(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #endregion View Page Unit Testing

    }
}
