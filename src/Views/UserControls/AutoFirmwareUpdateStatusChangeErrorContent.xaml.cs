/*
 * Refreshes the error-message properties of its MessageOverlayVM each time the control loads, so
 * the shown text matches the view model's state at display time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.ViewModels;


namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for AutoFirmwareUpdateStatusChangeErrorContent.xaml
    /// </summary>
    public partial class AutoFirmwareUpdateStatusChangeErrorContent : UserControl
    {
        public AutoFirmwareUpdateStatusChangeErrorContent()
        {
            InitializeComponent();
            this.Loaded += Content_Loaded;
        }

        private void Content_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AutoFirmwareUpdateStatusChangeErrorContent content = sender as AutoFirmwareUpdateStatusChangeErrorContent;
                if (content != null)
                {
                    MessageOverlayVM messageOverlayVM = content.DataContext as MessageOverlayVM;
                    // If the DataContext is not a MessageOverlayVM this is null and the call
                    // throws; the catch only logs it.
                    messageOverlayVM.RefreshErrorMessagesProperties();
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Content_Loaded(): " + exception.Message);
                }
            }
        }
    }
}
