/*
 * Wraps PrintScanDoctor calls for one printer: a status check, a repeated offline fix and a
 * repeated install. Each method builds a request, runs it and maps the response to an
 * EPrinterStatus or a bool. Every exception is caught, and the method then returns its starting
 * value (NotDetected or false) unless an attempt has already finished. Logging happens only when
 * debug is on, and the class keeps no state between calls.
 */
using Hp.PrintScanDoctor;
using Hp.PrintScanDoctor.Enums;
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Linq;
using System.Management;

namespace ObvoFen.Models
{
    internal static class PSDRHandler
    {
        /// <summary>
        /// Runs the PrinterOffline test as an Event request. An OnlinePrinter result maps to Online
        /// and any other result to Offline, while an exception leaves NotDetected.
        /// </summary>
        public static EPrinterStatus CheckPrinterStatus(string printerQueueName, string printerSerialNumber)
        {
            EPrinterStatus printerStatus = EPrinterStatus.NotDetected;
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Check printer status.");
                }
                PsdrTestRequest request = new PsdrTestRequest();
                request.Id = TestId.PrinterOffline;
                request.Type = RequestType.Event;
                request.SerialNumber = printerSerialNumber;
                request.PrintQueueName = printerQueueName;
                PsdrTestResponse response = (new PrintScanDoctor()).RunSingleTest(request);
                printerStatus = response.DiagnoseInfo.Result == DiagnoseResult.OnlinePrinter ? EPrinterStatus.Online : EPrinterStatus.Offline;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception on CheckPrinterStatus() => {ex.Message}");
                }
            }

            return printerStatus;
        }

        /// <summary>
        /// Runs the PrinterOffline test with RequestType.None up to numAttempts times and stops at
        /// the first run in which every attempted fix action succeeded. A zero or negative count
        /// runs nothing and returns NotDetected.
        /// </summary>
        public static EPrinterStatus FixOfflineIssue(string printerQueueName, string printerSerialNumber, int numAttempts = 3)
        {
            EPrinterStatus printerStatus = EPrinterStatus.NotDetected;
            try
            {
                for (int i = 0; i < numAttempts; i++)
                {
                    if (DebugLog.IsDebug)
                    {
                        // Attempts are logged zero-based, e.g. "Attempt 0/3" for the first of
                        // three.
                        DebugLog.LogDebugMessage($"Running fix offline issue => Attempt {i}/{numAttempts}.");
                    }
                    PsdrTestRequest request = new PsdrTestRequest();
                    request.Id = TestId.PrinterOffline;
                    request.Type = RequestType.None;
                    request.SerialNumber = printerSerialNumber;
                    request.PrintQueueName = printerQueueName;
                    PsdrTestResponse response = (new PrintScanDoctor()).RunSingleTest(request);
                    // Compares the count of successful actions with the total, so a run that
                    // attempted no fixes (0 == 0) also counts as fixed. With actions Success and
                    // Fail the counts are 1 and 2, so the loop retries.
                    if (response.FixInfo.AttemptedFixActionList.FindAll(fix => fix.Status == FixActionStatus.Success).Count() == response.FixInfo.AttemptedFixActionList.Count())
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Printer offline issue fixed.");
                        }
                        printerStatus = EPrinterStatus.Online;
                        break;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Printer offline issue not fixed.");
                    }
                    // Marks the run as Offline; if a later attempt throws, this value from the
                    // last finished attempt is returned.
                    printerStatus = EPrinterStatus.Offline;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception on FixOfflineIssue() => {ex.Message}");
                }
            }
            
            return printerStatus;
        }

        public static bool InstallPrinter(string printerIPAddress, string printerUUID, int numAttempts = 3)
        {
            bool isPrinterInstalled = false;
            try
            {
                // The request and the PrintScanDoctor instance are built once and reused by every
                // attempt, and the driver handler is subscribed only once.
                PsdrInstallRequest request = new PsdrInstallRequest()
                {
                    IpAddress = printerIPAddress,
                    UUId = printerUUID
                };
                request.UpdateDriverResponse += PsdrInstallRequest_UpdateDriverResponse;
                PrintScanDoctor psdr = new PrintScanDoctor();
                for (int i = 0; i < numAttempts; i++)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage($"Start running mPSDR for installing a printer. [IP = {CommonUtils.CurrentPrinterDevice.Location}] | [UUID = {CommonUtils.CurrentPrinterDevice.UUID}] => Attempt = {i}/{numAttempts}.");
                    }
                    PsdrInstallPrinterResponse response = psdr.InstallPrinterDevice(request);
                    // Warning counts as installed just like Success. A numAttempts of zero or less
                    // returns false without trying.
                    if (response.Result == PsdrInstallResult.Success || response.Result == PsdrInstallResult.Warning)
                    {
                        isPrinterInstalled = true;
                        break;
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage($"Printer installation attempt {i} failed => {response.Result} | {response.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in InstallPrinter(){ex.Message}");
                }
            }

            return isPrinterInstalled;
        }

        /// <summary>
        /// Runs when the install request reports a driver update result. It only logs, so a failed
        /// driver update does not change InstallPrinter's result.
        /// </summary>
        private static void PsdrInstallRequest_UpdateDriverResponse(PsdrUpdateDriverResponse response)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Printer installation - Update driver response => Message = {response.Message} | Result = {response.Result}");
                if (response.Result == PsdrUpdateDriverResult.Fail)
                {
                    DebugLog.LogDebugMessage($"Printer installation succeed but printer driver installation failed => {response.Message}");
                }
            }
        }
    }
}
