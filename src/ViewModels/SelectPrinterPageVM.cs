/*
 * Lets the user pick a printer from the list supplied by the shared device handler, stores the
 * choice in CommonUtils.CurrentPrinterDevice, and moves on to diagnosis for an installed printer
 * or to installation otherwise, counting each step through the reporting agent.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using ObvoFen.Models;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObvoFen.ViewModels
{
    public class SelectPrinterPageVM : ViewModelBase
    {
        public ICommand SelectPrinterCommand { get; set; }

        public SelectPrinterPageVM()
        {
            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterSelectPageShowCount, true);
            SelectPrinterCommand = new RelayCommand(HandleSelectPrinterCommand);
        }

        /// <summary>
        /// A null parameter does nothing. A parameter that is not a PrinterDevice leaves
        /// CurrentPrinterDevice null, and the IsInstalled read then throws into the catch, which
        /// logs it.
        /// </summary>
        private void HandleSelectPrinterCommand(object sender)
        {
            try
            {
                if (sender != null)
                {
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        CommonUtils.CurrentPrinterDevice = sender as PrinterDevice;
                        if (CommonUtils.CurrentPrinterDevice.IsInstalled)
                        {
                            // The counter is added after navigation, so a navigation that throws
                            // skips it.
                            Navigator.NavigateToUserControl(CommonUtils.GetDiagnosticRunningPage());
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.InstalledPrinterButtonSelectCount, true);
                        }
                        else
                        {
                            Navigator.NavigateToUserControl(CommonUtils.GetInstallingPrinterPage());
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.NotInstalledPrinterButtonSelectCount, true);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleSelectPrinterCommand(): " + ex.Message);

                }
            }
        }

        /// <summary>
        /// Asks the handler again on each read; a missing handler gives null rather than an empty
        /// array.
        /// </summary>
        public PrinterDevice[] PrinterDevices
        {
            get
            {
                return CommonUtils.PrinterDeviceHandler?.GetPrinterDevices();
            }
        }
    }
}
