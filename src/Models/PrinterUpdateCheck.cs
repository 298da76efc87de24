/*
 * Decides whether the current printer has pending updates by calling an external update service
 * through the reflection helpers in CommonUtils. HasPendingUpdates builds a printer-info object
 * from the device fields, reads a service URL from the external configuration, and asks the
 * service for the device's update list. It does all of this on a background task that it waits on
 * for up to 90 seconds. GetPrinterDriverStatus maps the three-valued answer to a driver status, or
 * uses a forced value in test mode.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using IXVEVO.SupportFramework.Common.Utilities;
using static ObvoFen.TestHelper.Testing;

namespace ObvoFen.Models
{
    public static class PrinterUpdateCheck
    {
        /// <summary>
        /// method for checking the updates for printer
        /// </summary>
        /// <param name="currentPrinter"> this is the filled printer object.</param>
        /// <returns></returns>
        private static bool? HasPendingUpdates(PrinterDevice currentPrinter)
        {
            // Stays null unless the service call completes. Null means an error, a timeout or a
            // missing list; true means at least one update item; false means an empty list.
            bool? hasPendingUpdates = null;
            // Wrap the synchronous call in a Task
            Task.Run(() =>
            {
                object firmwareUpdateSvcInstance = null;
                try
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("\n---------------------Detected printer update details - Start ---------------\n");

                    // Creates an empty printer-info object in the external assembly, then sets its
                    // properties one by one from the device; DeviceType and VidPid are set to
                    // empty strings.
                    object currentPrinterInfo = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "");
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductNumber", currentPrinter.ProductNumber, currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "SerialNumber", currentPrinter.SerialNumber, currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "SamsungSerial", currentPrinter.SamsungSerial, currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductLineCode", currentPrinter.ProductLineCode, currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductName", currentPrinter.Name, currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "IpAddress", currentPrinter.Location, currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "DeviceType", "", currentPrinterInfo);
                    CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "VidPid", "", currentPrinterInfo);

                    // Walks Instance, MaintainConfig, AnalysisSection and Md5ServiceURL by
                    // reflection. The null-conditional chain yields a null URL instead of throwing
                    // if any step is missing, and a null URL is passed on to the service as it is.
                    var maintainConfig = CommonUtils.InvokeHPFrameworkCommon<object>("Config.Configuration", "Instance");
                    var maintainConfigSection = CommonUtils.InvokeHPFrameworkCommon<object>("Config.Configuration", "MaintainConfig", null, maintainConfig);
                    var analysisSection = maintainConfigSection?.GetType()?.GetProperty("AnalysisSection")?.GetValue(maintainConfigSection);
                    var md5ServiceURL = analysisSection?.GetType()?.GetProperty("Md5ServiceURL")?.GetValue(analysisSection)?.ToString();

                    // The list is built as a List of the info object's runtime type, which is
                    // known only at run time, so the argument carries that element type rather
                    // than object.
                    var currentPrinterList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(currentPrinterInfo.GetType()));
                    currentPrinterList.Add(currentPrinterInfo);

                    firmwareUpdateSvcInstance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance");
                    IList deviceUpdateList = CommonUtils.InvokeHPFrameworkServiceInterface<IList>("GetDeviceUpdateList", new object[] { currentPrinterList, md5ServiceURL }, firmwareUpdateSvcInstance);

                    // A null list from the service makes this line throw, and the catch logs it,
                    // leaving the result null.
                    hasPendingUpdates = deviceUpdateList.Count > 0;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Detected Printer Drivers count = " + deviceUpdateList.Count);
                        // Items are numbered from 1 in the log, and the per-item reads happen only
                        // when debug logging is on.
                        int deviceNo = 1;
                        foreach (var item in deviceUpdateList)
                        {
                            var title = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "Symptom", null, item);
                            var status = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "Status", null, item);
                            var spType = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "SPType", null, item);
                            var url = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "UrlResult", null, item);

                            DebugLog.LogDebugMessage($"{deviceNo++}-\tTitle = {title}\n\tStatus = {status} | Product Number = {currentPrinter.ProductNumber} | Type = {spType}\n\tUrl = {url}\n");
                        }

                        DebugLog.LogDebugMessage($"Has pending updates = {hasPendingUpdates.ToString()}\n");
                        DebugLog.LogDebugMessage("---------------------Detected printer updates detail - End ---------------");
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in HasPendingUpdates() for printer: " + currentPrinter.Name + " [" + currentPrinter.ProductNumber + "] - Exception = " + ex.Message);
                }
            }, CommonUtils.CancellationToken).Wait(new TimeSpan(0, 1, 30));
            // TimeSpan(0, 1, 30) is 90 seconds. If the task is still running then, Wait returns
            // false, which is ignored, and the value read here is whatever the task had set by
            // that moment. If the task was cancelled, Wait throws, and the caller's catch turns
            // that into NotDetected.
            return hasPendingUpdates;
        }

        /// <summary>
        /// Determines whether printer is updated or not.
        /// </summary>
        /// <returns><see cref="EPrinterDriverStatus"/></returns>
        public static EPrinterDriverStatus GetPrinterDriverStatus(PrinterDevice currentPrinter)
        {
            EPrinterDriverStatus driverStatus = EPrinterDriverStatus.NotDetected;
            try
            {
                // A forced test value bypasses the service call entirely.
                if (Test.TestEnabled && Test.ForcePrinterDriverResult != null)
                {
                    driverStatus = Test.ForcePrinterDriverResult.Value;
                }
                else
                {
                    bool? hasPendingUpdates = PrinterUpdateCheck.HasPendingUpdates(currentPrinter);
                    // Maps the answer: null gives NotDetected, true gives NotUpdated, false gives
                    // Updated.
                    if (hasPendingUpdates == null)//error.
                    {
                        driverStatus = EPrinterDriverStatus.NotDetected;
                    }
                    else if (hasPendingUpdates == true)
                    {
                        driverStatus = EPrinterDriverStatus.NotUpdated;
                    }
                    else
                    {
                        driverStatus = EPrinterDriverStatus.Updated;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including Wait throwing after cancellation, leaves NotDetected as
                // the result.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception PrinterUpdateCheck.HasPendingUpdates() => " + ex.Message);
            }
            return driverStatus;
        }
    }
}
