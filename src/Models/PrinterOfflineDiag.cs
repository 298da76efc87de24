/*
 * Runs an offline-printer diagnosis as three concurrent checks: Windows update state, printer
 * driver update state, and printer online status followed by the automatic firmware update
 * setting. ResetInternalData builds the three checks as unstarted tasks tied to the shared
 * cancellation token. RunScan starts them all through UpdateStatus and blocks until they finish.
 * Each check stores its outcome in a status property and reports it to the reporting agent in a
 * finally block, so a value is reported even when the check throws. A task can be started only
 * once, so ResetInternalData has to run again before each later RunScan.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using IXVEVO.SupportFramework.Common.Utilities;
using static ObvoFen.TestHelper.Testing;

namespace ObvoFen.Models
{
    /// <summary>
    /// this class will holds details about offline printer diagnostic process
    /// </summary>
    internal class PrinterOfflineDiag
    {
        /// <summary>
        /// Holds the unstarted checks built by ResetInternalData; UpdateStatus starts and awaits
        /// them.
        /// </summary>
        private List<Task> updateTasks;

        #region Properties
        /// <summary>
        /// Printer current status.
        /// </summary>
        public EPrinterStatus PrinterStatus { get; internal set; } = EPrinterStatus.NotDetected;

        /// <summary>
        /// Automatic Firmware status detected. (Enabled or disabled)
        /// </summary>
        public EAutoFirmwareUpdateStatus AutomaticFirmwareUpdateStatus { get; internal set; } = EAutoFirmwareUpdateStatus.NotDetected;

        /// <summary>
        /// Indicates whether printer driver is updated or not.
        /// </summary>
        public EPrinterDriverStatus PrinterDriverStatus { get; internal set; } = EPrinterDriverStatus.NotDetected;

        /// <summary>
        /// Indicates whether Windows update is updated or not.
        /// </summary>
        public EWindowsUpdateStatus WindowsUpdateStatus { get; set; } = EWindowsUpdateStatus.NotDetected;

        #endregion

        /// <summary>
        /// Constructor for PrinterOfflineDiag.
        /// </summary>
        public PrinterOfflineDiag()
        {
            // Builds the tasks here, so a new instance is ready for its first RunScan without a
            // separate reset.
            ResetInternalData();
        }

        /// <summary>
        /// Resets the diagnostic status into initial state.
        /// </summary>
        public void ResetInternalData()
        {
            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("PrinterOfflineDiag inititalization");
                // A new list replaces the old one rather than clearing it. The status properties
                // are not reset here; they keep their values until each task overwrites them.
                updateTasks = new List<Task>();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception creating Task list" + ex.Message);
            }

            // Queries Windows update state with a null argument and reports it. Only the three
            // listed statuses add a count; any other value adds a tracking value only.
            Action windowsUpdateDetect = delegate
            {

                try
                {
                    // Resetting to NotDetected before the query means that if the query throws,
                    // the value reported in finally is NotDetected rather than the result of an
                    // earlier run.
                    WindowsUpdateStatus = EWindowsUpdateStatus.NotDetected;
                    WindowsUpdateStatus = WindowsUpdateCheck.GetWindowsUpdateStatus(null);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception GetWindowsUpdateStatus() => " + ex.Message);
                }
                finally
                {
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.WindowsUpdateStatus,
                        this.WindowsUpdateStatus.ToString());
                    switch (this.WindowsUpdateStatus)
                    {
                        case EWindowsUpdateStatus.NotDetected:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusNotDetectedCount);
                            break;
                        case EWindowsUpdateStatus.NotUpdated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusNotUpdatedCount);
                            break;
                        case EWindowsUpdateStatus.Updated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusUpdatedCount);
                            break;
                    }
                }
            };
            // The task is created cold with the shared token and runs only when UpdateStatus calls
            // Start.
            this.updateTasks.Add(new Task(windowsUpdateDetect, CommonUtils.CancellationToken));

            Action printerUpdateDetect = delegate
            {
                try
                {
                    this.PrinterDriverStatus = EPrinterDriverStatus.NotDetected;
                    // Same pattern as the Windows check: the status is reset first so a query that
                    // throws reports NotDetected, and the query reads the shared current printer
                    // device.
                    this.PrinterDriverStatus = PrinterUpdateCheck.GetPrinterDriverStatus(CommonUtils.CurrentPrinterDevice);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception GetPrinterDriverStatus() => " + ex.Message);
                }
                finally
                {
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.PrinterDriverStatus,
                        this.PrinterDriverStatus.ToString());
                    switch (this.PrinterDriverStatus)
                    {
                        case EPrinterDriverStatus.NotDetected:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusNotDetectedCount);
                            break;
                        case EPrinterDriverStatus.NotUpdated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusNotUpdatedCount);
                            break;
                        case EPrinterDriverStatus.Updated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusUpdatedCount);
                            break;
                    }
                }
            };
            this.updateTasks.Add(new Task(printerUpdateDetect, CommonUtils.CancellationToken));

            // Finds the printer status, then in finally publishes it and reads the firmware update
            // setting. The firmware read comes after PrinterStatus is assigned because
            // CheckAutomaticFirmwareUpdateStatus only contacts the printer when that property is
            // Online.
            Action printerOfflineDetect = delegate
            {
                EPrinterStatus printerStatus = EPrinterStatus.NotDetected;
                string firstPrinterState = string.Empty;
                try
                {
                    // With the test override on, status is forced to Offline and the delegate
                    // returns early. The finally block still runs, so the forced Offline is
                    // reported, stored on the device and used to skip the firmware query.
                    if (Test.TestEnabled && Test.ForcePrinterStatusToBeOffline)
                    {
                        printerStatus = EPrinterStatus.Offline;
                        firstPrinterState = printerStatus.ToString();
                        return; // exit function.
                    }

                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Start running mPSDR Offline diagnostic.");

                    // firstPrinterState keeps this first result so the report shows the state
                    // before any repair attempt. If this call throws, it stays empty and the
                    // status stays NotDetected.
                    printerStatus = PSDRHandler.CheckPrinterStatus(CommonUtils.CurrentPrinterDevice.QueueName, CommonUtils.CurrentPrinterDevice.FullSerialNumber);
                    firstPrinterState = printerStatus.ToString();

                    if (printerStatus == EPrinterStatus.Online)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("mPSDR Offline diagnostic found no issues.");
                    }
                    else
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("mPSDR Offline diagnostic has found issues.");
                        // Any first result other than Online, including NotDetected, triggers a
                        // repair attempt, and its return value replaces printerStatus as the final
                        // status.
                        printerStatus = PSDRHandler.FixOfflineIssue(CommonUtils.CurrentPrinterDevice.QueueName, CommonUtils.CurrentPrinterDevice.FullSerialNumber, 3);
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("mPSDR issues" + (printerStatus == EPrinterStatus.Online ? "" : " not ") + " fixed.");
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception running mPSDR Printer Offline test => " + ex.Message);
                }
                finally
                {
                    // Runs on every path, including the early test return and exceptions. Both the
                    // first state and the final status are reported, e.g. Offline first and then
                    // an Online count after a successful repair.
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedPrinterStatusValue, firstPrinterState);
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.DiagnosedPrinterProductNumberValue,
                        CommonUtils.CurrentPrinterDevice.ProductNumber);
                    switch (printerStatus)
                    {
                        case EPrinterStatus.NotDetected:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterStatusNotDetectedCount);
                            break;
                        case EPrinterStatus.Offline:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterOfflineStatusDetectedCount);
                            break;
                        case EPrinterStatus.Online:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterOnlineStatusDetectedCount);
                            break;
                    }

                    // The final status is written to the shared device as well as to this object.
                    CommonUtils.CurrentPrinterDevice.Status = printerStatus;
                    this.PrinterStatus = printerStatus;

                    try
                    {
                        // The reported setting can be left over from an earlier scan, because the
                        // check returns the device's stored value without querying when the
                        // printer is not Online.
                        this.AutomaticFirmwareUpdateStatus = this.CheckAutomaticFirmwareUpdateStatus();
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception getting automatic firmware update status => " + ex.Message);
                    }
                    finally
                    {
                        CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatus,
                            this.AutomaticFirmwareUpdateStatus.ToString());
                        switch (this.AutomaticFirmwareUpdateStatus)
                        {
                            case EAutoFirmwareUpdateStatus.NotDetected:
                                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusNotDetectedCount);
                                break;
                            case EAutoFirmwareUpdateStatus.Disabled:
                                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusNotEnabledCount);
                                break;
                            case EAutoFirmwareUpdateStatus.Enabled:
                                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusEnabledCount);
                                break;
                        }
                    }
                }
            };
            this.updateTasks.Add(new Task(printerOfflineDetect, CommonUtils.CancellationToken));
        }

        /// <summary>
        /// Returns the setting stored on the shared device, refreshing it from the printer's
        /// embedded service first, but only when PrinterStatus is Online. Otherwise, or if the
        /// query throws, the stored value is returned unchanged.
        /// </summary>
        private EAutoFirmwareUpdateStatus CheckAutomaticFirmwareUpdateStatus()
        {
            try
            {
                //should not call embedded web sever when printer status is offline
                //because it will cause an exception which hangs the app
                if (PrinterStatus == EPrinterStatus.Online)
                {
                    //get printer's automatic firmware setting state
                    CommonUtils.CurrentPrinterDevice.AutomaticFirmwareUpdateStatus = EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(CommonUtils.CurrentPrinterDevice);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in CheckAutomaticFirmwareUpdateStatus() => " + ex.Message);
            }
            return CommonUtils.CurrentPrinterDevice.AutomaticFirmwareUpdateStatus;
        }

        /// <summary>
        /// Asks the current device to change the automatic firmware update setting and returns its
        /// result, or Error if the call throws. The setting is re-read only on Success, so
        /// AutomaticFirmwareUpdateStatus is unchanged after any other result.
        /// </summary>
        public EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdate(bool enableAutomaticFirmware)
        {
            EAutoFirmwareStatusChangedResult result = EAutoFirmwareStatusChangedResult.Error;

            try
            {
                //enable firmware
                result = CommonUtils.CurrentPrinterDevice.EnableAutomaticFirmwareUpdates(enableAutomaticFirmware);

                //if result is success => re-check toggle state
                if (result == EAutoFirmwareStatusChangedResult.Success)
                {
                    this.AutomaticFirmwareUpdateStatus = this.CheckAutomaticFirmwareUpdateStatus();
                }
            }
            catch (Exception ex)
            { 
                if(DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in EnableAutomaticFirmwareUpdate() => " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Starts every task in the list, then blocks the calling thread until all of them finish.
        /// The tasks run concurrently and all write to the shared device and the reporting agent.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("entered updateStatus");

                foreach (var task in this.updateTasks) // start all the diagnostic tasks.
                {
                    // Start throws on a task that was already started, so a second scan without
                    // ResetInternalData fails here and the error is logged.
                    task.Start();
                }

                // WaitAll throws if any task is cancelled or faults. The catch then skips the next
                // line, so the new-cycle flag is cleared only after all three checks complete.
                Task.WaitAll(this.updateTasks.ToArray());
                DataReportingCheck.IsNewCycle = false;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in UpdateStatus(): " + ex.Message);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exiting updateStatus");
        }

        /// <summary>
        /// Entry point for the diagnosis. It blocks until all checks finish, and on failure it logs
        /// the current directory along with the error.
        /// </summary>
        public void RunScan()
        {
            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered RunScan");
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Updating status");

                this.UpdateStatus();
            }

            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in RunScan: (" + Directory.GetCurrentDirectory() + ") " + ex.Message); //log ex messages
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting RunScan");
        }
    }
}
