/*
 * Runs the printer offline diagnostic for the current printer and exposes that printer's label and
 * picture for binding. Construction arms a one-millisecond DispatcherTimer, so the work starts
 * once the dispatcher runs the first tick after construction has returned. That tick stops the
 * timer and hands the scan to a BackgroundWorker. The worker fills the shared
 * CommonUtils.PrinterOfflineCheckObj, and its completion handler then navigates to the offline
 * info page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using ObvoFen.Models;
using static ObvoFen.Models.CommonUtils;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using IXVEVO.SupportFramework.Common.Utilities;


namespace ObvoFen.ViewModels
{
    public class DiagnosticRunningVM : ViewModelBase
    {
        #region Private attr

        /// <summary>
        /// Cache for PrinterModel; null means not built yet, so the getter tries again on the next
        /// read.
        /// </summary>
        private string _PrinterModel;
        /// <summary>
        /// Cache for PrinterImage, with the same null-means-retry rule as _PrinterModel.
        /// </summary>
        private BitmapImage _PrinterImage;

        #endregion

        /// <summary>
        /// One-shot trigger: the tick handler stops it first, so the scan runs once per view model
        /// instance.
        /// </summary>
        DispatcherTimer testTimer = new DispatcherTimer();  // View Page Unit Testing

        public DiagnosticRunningVM()
        {
            try
            {
                // View Page Unit Testing
                testTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                testTimer.Tick += OnTestTimer;
                // Skipped in the designer, so opening the view there neither starts a scan nor
                // navigates.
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
                    DebugLog.LogDebugMessage("Exception in DiagnosticRunningVM(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #region View Page Unit Testing

        private void OnTestTimer(object sender, EventArgs e)
        {
            try
            {
                // Stopped before anything else, so the one-millisecond timer does not keep firing
                // and launching more workers.
                testTimer.Stop();

                // Use background worker to run PrinterOffline diagnostic
                BackgroundWorker printerOfflineCheckRunner = new BackgroundWorker { WorkerSupportsCancellation = true };
                printerOfflineCheckRunner.DoWork += runPrinterOfflineCheck;
                printerOfflineCheckRunner.WorkerReportsProgress = true;
                printerOfflineCheckRunner.RunWorkerCompleted += printerOfflineCheckRunner_RunWorkerCompleted;
                // RunWorkerAsync is called from this UI-thread tick, so BackgroundWorker raises
                // RunWorkerCompleted back on the UI thread.
                printerOfflineCheckRunner.RunWorkerAsync();

                // Form display redraw in main thread
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    // Ticks run on the UI thread, so Invoke on the current dispatcher runs the
                    // banner call inline while the scan proceeds on the worker.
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
                 

        private void runPrinterOfflineCheck(object sender, DoWorkEventArgs e)
        {
            try
            {
                ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.DiagnosingHPPrinterPageShowCount, true);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runPrinterOfflineCheck", DebugLog.IndentType.None);
                }

                // The diagnostic object lives in CommonUtils and outlives this page. The first run
                // creates it, and later runs call ResetInternalData on the same object before
                // scanning again.
                if (CommonUtils.PrinterOfflineCheckObj == null)
                {
                    CommonUtils.PrinterOfflineCheckObj = new PrinterOfflineDiag();
                }
                else
                {
                    CommonUtils.PrinterOfflineCheckObj.ResetInternalData();
                }

                // Any exception from the scan is swallowed below, so the completed handler still
                // runs and navigates.
                CommonUtils.PrinterOfflineCheckObj.RunScan();
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runPrinterOfflineCheck exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        private void printerOfflineCheckRunner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("printerOfflineCheckRunner_RunWorkerCompleted", DebugLog.IndentType.None);
                }

                
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    // Navigation is unconditional: both a finished scan and a swallowed failure
                    // lead to the offline info page.
                    Navigator.NavigateToUserControl(CommonUtils.GetPrinterOfflineInfoPage());
                });
            }
            catch (Exception ex)
            {
                // Logging
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in printerOfflineCheckRunner_RunWorkerCompleted(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #endregion View Page Unit Testing

        #region Public attr
        public string PrinterModel
        {
            get
            {
                // Built once from the current device; for example, Name "Laser 100" and
                // ProductNumber "A1" give "Laser 100 [A1]". While no device is set it returns null
                // and retries on the next read. Building it raises no PropertyChanged; only the
                // setter does.
                if ((_PrinterModel == null) && (CommonUtils.CurrentPrinterDevice != null))
                {
                    _PrinterModel = CommonUtils.CurrentPrinterDevice.Name + " [" + CommonUtils.CurrentPrinterDevice.ProductNumber + "]";
                }

                return _PrinterModel;
            }
            set
            {
                // Assigning null clears the cache, so the next get rebuilds the label from
                // CurrentPrinterDevice.
                _PrinterModel = value;
                OnPropertyChanged("PrinterModel");
            }
        }

        public BitmapImage PrinterImage
        {
            get
            {
                // Loaded on the first read once a device exists; a null result leaves the cache
                // empty, so the next read calls GetPrinterImage again.
                if ((_PrinterImage == null) && (CommonUtils.CurrentPrinterDevice != null))
                {
                    _PrinterImage = CommonUtils.GetPrinterImage(false);
                }

                return _PrinterImage;
            }
            set
            {
                _PrinterImage = value;
                OnPropertyChanged("PrinterImage");
            }
        }

        #endregion
    }
}
