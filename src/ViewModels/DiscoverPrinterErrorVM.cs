/*
 * Counts one showing of the no-printer-detected error page each time this view model is built, and
 * in silent mode then shuts the application down with exit code 0.
 */
using System.Windows;
using IXVEVO.SupportFramework.UI.ViewModel;
using ObvoFen.Models;
using DataReportPropertyTrackIndex = ObvoFen.Models.DataReportPropertyTrackIndex;

namespace ObvoFen.ViewModels
{
    class DiscoverPrinterErrorVM : ViewModelBase
    {
        #region Construction
        public DiscoverPrinterErrorVM()
        {
            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.NoPrinterDetectedErrorPageShowCount, true);
            if (CommandLineParser.IsSilentMode)
            {
                Application.Current.Shutdown(0);
            }
        }
        #endregion
    }
}
