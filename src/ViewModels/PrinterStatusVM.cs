/*
 * Shows the diagnosis result for the selected printer. Device details come from
 * CommonUtils.CurrentPrinterDevice, and the online, firmware, driver and Windows Update states
 * come from CommonUtils.PrinterOfflineCheckObj; each is turned into translated text, a hex color,
 * a visibility or a button-enabled flag. Most getters read those shared objects on every call and
 * fall back to a not-detected text when the object is missing or the lookup fails, so a caller
 * must raise change notifications after the shared state changes. Five commands toggle automatic
 * firmware update, launch driver updates or analysis, open Windows Update, open the printers
 * folder and launch another tool, and each is counted through the reporting agent. The Windows
 * Update command also starts a background loop per instance that polls until updates are done and
 * then refreshes the related bindings.
 */
using ObvoFen.Models;
using ObvoFen.Views.UserControls;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.ViewModel;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace ObvoFen.ViewModels
{
    public class PrinterStatusVM : ViewModelBase
    {
        public ICommand AutoFirmwareUpdateCommand { get; set; }

        public ICommand PrinterDriverStatusCommand { get; set; }

        public ICommand WindowsUpdateStatusCommand { get; set; }

        public ICommand LaunchWindowsPrintersQueue { get; set; }

        public ICommand LorsaRelLauncherCommand { get; set; }

        /// <summary>
        /// Read once when the instance is built; a missing check object gives false. After that it
        /// changes only through the IsAutoFirmwareUpdateEnabled setter, which the toggle command
        /// uses, and not through later changes to the check object.
        /// </summary>
        private bool _IsAutoFirmwareUpdateEnabled = CommonUtils.PrinterOfflineCheckObj?.AutomaticFirmwareUpdateStatus == EAutoFirmwareUpdateStatus.Enabled;

        /// <summary>
        /// Guarded by lockObject. It is true while a background Windows Update poll runs, so a
        /// second click does not start a second loop.
        /// </summary>
        private bool _bBackgroundWindowsUpdateStatusRunning = false;
        private object lockObject = new object();

        /// <summary>
        /// Translated once when the type initializes and shared by all instances. These fields must
        /// stay above the arrays below, because static initializers run in textual order and an
        /// array built before them would hold nulls.
        /// </summary>
        private static readonly string _NotDetected = CommonUtils.GetTranslationFor("POC_NotDetected");
        private static readonly string _Online = CommonUtils.GetTranslationFor("POC_Online");
        private static readonly string _Offline = CommonUtils.GetTranslationFor("POC_Offline");
        private static readonly string _Updated = CommonUtils.GetTranslationFor("POC_Updated");
        private static readonly string _NotUpdated = CommonUtils.GetTranslationFor("POC_NotUpdated");
        private static readonly string _Enabled = CommonUtils.GetTranslationFor("POC_Enabled");
        private static readonly string _NotEnabled = CommonUtils.GetTranslationFor("POC_NotEnabled");
        private static readonly string _NotRecommended = CommonUtils.GetTranslationFor("POC_NotRecommended");
        private static readonly string _Unknown = CommonUtils.GetTranslationFor("POC_Unknown");

        /// <summary>
        /// Each array is indexed by the numeric value of the matching enum, so entry order must
        /// follow the enum's values; for example, a printer status of 1 reads _Offline. A value
        /// past the end throws, and the getters catch that and show _NotDetected.
        /// </summary>
        private static readonly string[] _PrinterStatus = { _Online, _Offline, _NotDetected };
        private static readonly string[] _AutoFirmwareUpdateStatus = { _Enabled, _NotEnabled, _NotDetected };
        private static readonly string[] _PrinterDriverStatus = { _Updated, _NotUpdated, _NotDetected };
        private static readonly string[] _WindowsUpdateStatus = { _Updated, _NotUpdated, _NotDetected };
        /// <summary>
        /// Only index 1 gives text; the other firmware states show nothing as a recommendation.
        /// </summary>
        private static readonly string[] _AutoFirmwareRecommendation = { "", _NotRecommended, "" };

        /// <summary>
        /// Filled on the first read of PrinterImage and reused after that.
        /// </summary>
        private BitmapImage _printerImage;

        public PrinterStatusVM()
        {
            // Counted before the silent-mode check, so a silent run still records a page show.
            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.DiagnosticResultPageShowCount, true);

            // In silent mode the app shuts down with exit code 0, and the constructor returns
            // before any command is built, which leaves all five commands null.
            if (CommandLineParser.IsSilentMode)
            {
                Application.Current.Shutdown(0);//successfulclosing
                return;
            }

            AutoFirmwareUpdateCommand = new RelayCommand(HandleAutoFirmwareUpdateCommand);
            PrinterDriverStatusCommand = new RelayCommand(HandlePrinterDriverStatusCommand);
            WindowsUpdateStatusCommand = new RelayCommand(HandleWindowsUpdateStatusCommand);
            LaunchWindowsPrintersQueue = new RelayCommand(HandleLaunchWindowsPrintersQueue);
            LorsaRelLauncherCommand = new RelayCommand(HandleLorsaRelLauncherCommand);
        }

        /// <summary>
        /// Toggles automatic firmware update on the printer and keeps the UI in step. The wait
        /// cursor covers the printer call. On success the flag flips and the dependent bindings
        /// refresh; on failure an overlay shows the reason and error counters are added.
        /// </summary>
        public void HandleAutoFirmwareUpdateCommand(object param)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Auto firmware update button clicked");

                }
                SetCursor(Cursors.Wait);

                // The counter is chosen from the state before the toggle: when the feature is
                // enabled, the click counts as turning it off.
                CommonUtils.ReportingAgent.AddTrackingCount((IsAutoFirmwareUpdateEnabled ? DataReportPropertyTrackIndex.TurnedOffAutomaticFirmwareUpdateCount : DataReportPropertyTrackIndex.TurnedOnAutomaticFirmwareUpdateCount), true);

                var newAutoFirmwareUpdateStatus = !IsAutoFirmwareUpdateEnabled;
                // A null check object throws here; the catch logs it and resets the cursor.
                var eAutoFirmwareStatusChangedResult = CommonUtils.PrinterOfflineCheckObj.EnableAutomaticFirmwareUpdate(newAutoFirmwareUpdateStatus);
                SetCursor(Cursors.Arrow);
                if (eAutoFirmwareStatusChangedResult == EAutoFirmwareStatusChangedResult.Success)
                {
                    IsAutoFirmwareUpdateEnabled = newAutoFirmwareUpdateStatus;
                    OnPropertyChanged(nameof(EnableFirmwareUpdateButton));
                    OnPropertyChanged(nameof(AutomaticFirmwareUpdateStatus));
                    OnPropertyChanged(nameof(AutomaticFirmwareRecommendation));
                    OnPropertyChanged(nameof(AutoFirmwareUpdateStatusColor));
                    OnPropertyChanged("AutomaticFirmwareRecommendationColor");
                }
                else
                {
                    // Indexed below by the result's numeric value. Entry 0 is empty, and entries 1
                    // to 3 are the error, not-idle and timeout texts, so the result values must
                    // stay in that order.
                    String[] errorReasonArray = { "", CommonUtils.GetTranslationFor("POC_Error"), CommonUtils.GetTranslationFor("POC_NotIdle"), CommonUtils.GetTranslationFor("POC_Timeout") };
                    var errorHeader = CommonUtils.GetTranslationFor("POC_ErrorTitle");
                    var errorMessage = CommonUtils.GetTranslationFor("POC_AutofirmwareUpdateStatusChangeMessage");
                    // A result value above 3 throws here; the catch then logs it and resets the
                    // cursor, and no overlay appears.
                    var errorReason = errorReasonArray[(int)eAutoFirmwareStatusChangedResult];
                    var autoFirmwareUpdateStatusChangeErrorContent = new AutoFirmwareUpdateStatusChangeErrorContent();
                    CommonUtils.MainVMInstance.ShowMessageOverlay(autoFirmwareUpdateStatusChangeErrorContent, errorHeader, errorMessage, errorReason);
                    // The overall error count is added for every failure, and the switch then adds
                    // one of three specific counts. A result that matches none of the cases adds
                    // only the overall count.
                    CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateToggleButtonSwitchingErrorCount, false);
                    switch (eAutoFirmwareStatusChangedResult)
                    {
                        case EAutoFirmwareStatusChangedResult.Error:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateToggleButtonSwitchingGeneralErrorCount, false);
                            break;
                        case EAutoFirmwareStatusChangedResult.NotIdle:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateToggleButtonSwitchingNotIdleErrorCount, false);
                            break;
                        case EAutoFirmwareStatusChangedResult.Timeout:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateToggleButtonSwitchingTimeoutErrorCount, false);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleAutoFirmwareUpdateCommand(): " + ex.Message);

                }
                SetCursor(Cursors.Arrow);
            }
        }

        /// <summary>
        /// Sets the main window's cursor through the calling thread's dispatcher. Any failure, such
        /// as there being no main window yet, is logged in debug mode and ignored, so callers never
        /// fail because of the cursor.
        /// </summary>
        private void SetCursor(Cursor cursorType)
        {
            try
            {
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    return Application.Current.MainWindow.Cursor = cursorType;
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetCursor(): " + ex.Message);

                }
            }
        }

        /// <summary>
        /// Sends the printer either to updates or to analysis, depending on whether DORDALIO
        /// already manages its serial number.
        /// </summary>
        public void HandlePrinterDriverStatusCommand(object param)
        {
            try
            {
            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusUpdateButtonClickCount, true);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Printer driver status button clicked");

                }
                SetCursor(Cursors.Wait);

                // A null current device throws here, and the catch puts the arrow cursor back.
                var managedDevice = DORDALIO.IsDeviceManaged(CommonUtils.CurrentPrinterDevice.SerialNumber);
                if (managedDevice.IsManaged)
                {
                    // Managed devices go straight to updates; unmanaged ones are first added to
                    // the profile and then analyzed.
                    DORDALIO.LaunchUpdates(CommonUtils.CurrentPrinterDevice.SerialNumber, 0);
                }
                else
                {
                    DORDALIO.AddDeviceToProfile(CommonUtils.CurrentPrinterDevice);
                    // A device whose key already exists gets a refresh with a value of 1500
                    // before the analyze step.
                    if ((managedDevice.ManagedResult & (int)DORDALIO.ManagedResult.HasPrinterKey) != 0)
                    {
                        DORDALIO.Refresh(1500);
                    }
                    DORDALIO.LaunchAnalyze(CommonUtils.CurrentPrinterDevice.SerialNumber, 0);
                }

                SetCursor(Cursors.Arrow);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandlePrinterDriverStatusCommand(): " + ex.Message);

                }
                SetCursor(Cursors.Arrow);
            }
        }

        public void HandleWindowsUpdateStatusCommand(object param)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusUpdateButtonClickCount, true);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Windows update status button clicked");
                    DebugLog.LogDebugMessage("Lauching Process.Start(ms-settings:windowsupdate-action);");

                }
                // The calling thread is held for 1500 ms between the two settings launches.
                Process.Start("ms-settings:windowsupdate");
                Thread.Sleep(1500);
                // If either launch throws, the exception leaves the try block before the
                // background poll is started.
                Process.Start("ms-settings:windowsupdate-action");
                // Watches for the updates to finish, so the status turns to Updated; Recheck cancels it.
                StartBackgroundWindowsUpdateStatusCheck();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleWindowsUpdateStatusCommand(): " + ex.Message);

                }
            }
        }

        /// <summary>
        /// Runs control with the printers argument through CommonUtils.StartProcess; any failure is
        /// only logged.
        /// </summary>
        public void HandleLaunchWindowsPrintersQueue(object param)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsPrinterQueueLinkClickCount, true);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Queue Name link button clicked");

                }
                CommonUtils.StartProcess("", "control", "printers");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleLaunchWindowsPrintersQueue(): " + ex.Message);

                }
            }
        }

        /// <summary>
        /// The click is counted before the launch, so a launch that throws is still counted.
        /// </summary>
        private void HandleLorsaRelLauncherCommand(object sender)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.LorsaRelButtonClickCount, true);
                CommonUtils.LaunchLorsaRel();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleLorsaRelLauncherCommand(): " + ex.Message);

                }
            }
        }

        /// <summary>
        /// A missing check object counts as detected here, so the grid shows; only an explicit
        /// NotDetected status hides it.
        /// </summary>
        public Visibility QueueNameGridVisibility
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.PrinterStatus != EPrinterStatus.NotDetected ?
                   Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The online message and the offline message with its button are exact opposites. Online
        /// shows the first, and every other state, including a missing check object, shows the
        /// second.
        /// </summary>
        public Visibility ShowPrinterOnlineMessage
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.PrinterStatus == EPrinterStatus.Online ?
                   Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ShowOfflineMessageAndButton
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.PrinterStatus == EPrinterStatus.Online ?
                   Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// True for any firmware state except NotDetected, including when the check object is
        /// missing.
        /// </summary>
        public bool EnableFirmwareUpdateButton
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.AutomaticFirmwareUpdateStatus != EAutoFirmwareUpdateStatus.NotDetected;
            }
        }

        /// <summary>
        /// Enabled only when the driver is reported NotUpdated, so a missing check object keeps the
        /// button disabled. The Windows Update button below follows the same rule.
        /// </summary>
        public bool EnablePrinterDriverStatusButton
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.PrinterDriverStatus == EPrinterDriverStatus.NotUpdated;
            }
        }

        public bool EnableWindowsUpdateStatusButton
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.WindowsUpdateStatus == EWindowsUpdateStatus.NotUpdated;
            }
        }

        /// <summary>
        /// These device fields fall back to the not-detected text when no printer is selected.
        /// IPAddress, read from the device's Location, falls back to the unknown text instead.
        /// </summary>
        public string PrinterName
        {
            get
            {
                return CommonUtils.CurrentPrinterDevice != null ?
                    CommonUtils.CurrentPrinterDevice.Name : _NotDetected;
            }
        }

        public string ProductNumber
        {
            get
            {
                return CommonUtils.CurrentPrinterDevice != null ?
                     CommonUtils.CurrentPrinterDevice.ProductNumber : _NotDetected;
            }
        }

        public string SerialNumber
        {
            get
            {
                return CommonUtils.CurrentPrinterDevice != null ?
                    CommonUtils.CurrentPrinterDevice.FullSerialNumber : _NotDetected;
            }
        }

        public string IPAddress
        {
            get
            {
                return CommonUtils.CurrentPrinterDevice != null ?
                    CommonUtils.CurrentPrinterDevice.Location : _Unknown;
            }
        }

        /// <summary>
        /// An empty queue name is treated like a missing device and shows the not-detected text.
        /// </summary>
        public string QueueName
        {
            get
            {
                return CommonUtils.CurrentPrinterDevice != null &&
                    !string.IsNullOrEmpty(CommonUtils.CurrentPrinterDevice.QueueName) ?
                    CommonUtils.CurrentPrinterDevice.QueueName : _NotDetected;
            }
        }

        /// <summary>
        /// Blue for online; red for every other state and for a missing check object.
        /// </summary>
        public string StatusColor
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.PrinterStatus == EPrinterStatus.Online ?
                "#0096d6" : "#bf2026";
            }
        }

        /// <summary>
        /// Each status color is blue only for its one good state, Enabled or Updated, and gray
        /// otherwise, including when the check object is missing.
        /// </summary>
        public string AutoFirmwareUpdateStatusColor
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.AutomaticFirmwareUpdateStatus != EAutoFirmwareUpdateStatus.Enabled ?
                    "#666666" : "#0096d6";
            }
        }

        public string PrinterDriverStatusColor
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.PrinterDriverStatus != EPrinterDriverStatus.Updated ?
                    "#666666" : "#0096d6";
            }
        }

        public string WindowsUpdateStatusColor
        {
            get
            {
                return CommonUtils.PrinterOfflineCheckObj?.WindowsUpdateStatus != EWindowsUpdateStatus.Updated ?
                     "#666666" : "#0096d6";
            }
        }

        /// <summary>
        /// If GetPrinterImage returns null, the field stays null and the next read asks again.
        /// </summary>
        public BitmapImage PrinterImage
        {
            get
            {
                if (_printerImage == null)
                {
                    _printerImage = CommonUtils.GetPrinterImage(false);
                }
                return _printerImage;
            }
        }

        /// <summary>
        /// The setter raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsAutoFirmwareUpdateEnabled
        {
            get
            {
                return _IsAutoFirmwareUpdateEnabled;
            }
            set
            {
                _IsAutoFirmwareUpdateEnabled = value;
                OnPropertyChanged(nameof(IsAutoFirmwareUpdateEnabled));
            }
        }

        /// <summary>
        /// Starts from the not-detected text and replaces it only when the lookup in _PrinterStatus
        /// succeeds, so a missing check object or an out-of-range status still returns text. The
        /// three status getters below follow the same pattern with their own arrays.
        /// </summary>
        public string Status
        {
            get
            {
                var uiString = _NotDetected;
                try
                {
                    if (CommonUtils.PrinterOfflineCheckObj != null)
                    {
                        var printerStatusValue = (int)CommonUtils.PrinterOfflineCheckObj.PrinterStatus;
                        uiString = _PrinterStatus[printerStatusValue];
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in Status(): " + ex.Message);

                    }
                }
                return uiString;
            }
        }

        /// <summary>
        /// For example, a firmware state of 1 gives the not-recommended text, states 0 and 2 give
        /// an empty string, and a missing check object gives the not-detected text.
        /// </summary>
        public string AutomaticFirmwareRecommendation
        {
            get
            {
                var uiString = _NotDetected;
                try
                {
                    if (CommonUtils.PrinterOfflineCheckObj != null)
                    {
                        var autoFirmwareUpdateStatusValue = (int)CommonUtils.PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus;
                        uiString = _AutoFirmwareRecommendation[autoFirmwareUpdateStatusValue];
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in AutomaticFirmwareRecommendation(): " + ex.Message);

                    }
                }

                return uiString;
            }
        }

        public string AutomaticFirmwareUpdateStatus
        {
            get
            {
                var uiString = _NotDetected;
                try
                {
                    if (CommonUtils.PrinterOfflineCheckObj != null)
                    {
                        var autoFirmwareUpdateStatusValue = (int)CommonUtils.PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus;
                        uiString = _AutoFirmwareUpdateStatus[autoFirmwareUpdateStatusValue];
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in AutomaticFirmwareUpdateStatus(): " + ex.Message);

                    }
                }

                return uiString;
            }
        }

        public string PrinterDriverStatus
        {
            get
            {
                var uiString = _NotDetected;
                try
                {
                    if (CommonUtils.PrinterOfflineCheckObj != null)
                    {
                        var printerDriverStatusValue = (int)CommonUtils.PrinterOfflineCheckObj.PrinterDriverStatus;
                        uiString = _PrinterDriverStatus[printerDriverStatusValue];
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in PrinterDriverStatus(): " + ex.Message);

                    }
                }

                return uiString;
            }
        }

        /// <summary>
        /// Reads the same shared status that the background poll writes back, so once a poll finds
        /// the updates done, this returns the updated text.
        /// </summary>
        public string WindowsUpdateStatus
        {
            get
            {
                var uiString = _NotDetected;
                try
                {
                    if (CommonUtils.PrinterOfflineCheckObj != null)
                    {
                        var windowsUpdateStatusValue = (int)CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus;
                        uiString = _WindowsUpdateStatus[windowsUpdateStatusValue];
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in WindowsUpdateStatus: " + ex.Message);

                    }
                }

                return uiString;
            }
        }

        /// <summary>
        /// Starts at most one polling loop per instance. The flag is tested and set under
        /// lockObject, and the loop clears it under the same lock when it ends, so a later click
        /// can start a fresh loop. The task itself is started outside the lock.
        /// </summary>
        private void StartBackgroundWindowsUpdateStatusCheck()
        {
            Action windowsUpdateStatusBackgroundCheckDelegate = null;
            lock (lockObject)
            {
                if (!_bBackgroundWindowsUpdateStatusRunning)
                {
                    _bBackgroundWindowsUpdateStatusRunning = true;
                    // A new token source is made for each loop and stored in CommonUtils, where
                    // code outside this instance can reach it. The token is stored there too, and
                    // the loop reads it on each pass.
                    CommonUtils.BackgroundWindowsUpdateStatusCancellationTokenSource = new CancellationTokenSource();
                    CommonUtils.BackgroundWindowsUpdateStatusCancellationToken = CommonUtils.BackgroundWindowsUpdateStatusCancellationTokenSource.Token;

                    windowsUpdateStatusBackgroundCheckDelegate = new Action(() =>
                    {
                        // With no check object the loop is skipped and only the flag is cleared;
                        // if the stored status is already Updated, the loop body never runs.
                        if (CommonUtils.PrinterOfflineCheckObj != null)
                        {
                            var windowsUpdateStatus = CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus;
                            while (windowsUpdateStatus != EWindowsUpdateStatus.Updated)
                            {
                                // Each pass queries the current status with the token, then stops
                                // at once if cancellation was requested, before any UI update.
                                windowsUpdateStatus = WindowsUpdateCheck.GetWindowsUpdateStatus(CommonUtils.BackgroundWindowsUpdateStatusCancellationToken);
                                if (CommonUtils.BackgroundWindowsUpdateStatusCancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }
                                if (windowsUpdateStatus == EWindowsUpdateStatus.Updated)
                                {
                                    // On Updated, the new status is written back to the shared
                                    // check object and the three Windows Update bindings are
                                    // refreshed; the while condition then ends the loop.
                                    Dispatcher.CurrentDispatcher.Invoke(() =>
                                    {
                                        CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus = windowsUpdateStatus;
                                        OnPropertyChanged(nameof(WindowsUpdateStatus));
                                        OnPropertyChanged(nameof(WindowsUpdateStatusColor));
                                        OnPropertyChanged(nameof(EnableWindowsUpdateStatusButton));
                                    });
                                }
                                else
                                {
                                    // Otherwise the loop waits 15 seconds before the next query,
                                    // so a cancel made during this wait is seen only after the
                                    // next query returns.
                                    Thread.Sleep(15000);
                                }
                            }
                        }

                        lock (lockObject)
                        {
                            _bBackgroundWindowsUpdateStatusRunning = false;
                        }
                    });
                }
            }
            if (windowsUpdateStatusBackgroundCheckDelegate != null)
            {
                // The same token is passed to Task.Run, so a cancel made before the task starts
                // keeps the loop from running.
                Task.Run(windowsUpdateStatusBackgroundCheckDelegate, CommonUtils.BackgroundWindowsUpdateStatusCancellationToken);
            }
        }
    }
}
