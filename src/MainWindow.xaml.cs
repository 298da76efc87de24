/*
 * Sets up the main window. It stays topmost only until first loaded, and in silent mode it hides
 * itself and hands the work to the shared main view model. It also disables the feedback control
 * while an overlay is visible, and it creates the shared browser overlay when its host panel
 * loads.
 */
using ObvoFen.Models;
using ObvoFen.ViewModels;
using ObvoFen.Views.Overlays;
using IXVEVO.SupportFramework.UI.Controls;
using System;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;


namespace ObvoFen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // Cleared again in MainWindow_Loaded, so the window opens in front once without
                // staying above other windows.
                Topmost = true;
                Loaded += MainWindow_Loaded;
                ResourceWindow.InitializeWindow(this);

                if (CommandLineParser.IsSilentMode)
                {
                    Hide();
                    CommonUtils.MainVMInstance.RunSilentMode();
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MainWindow(): " + exception.Message);
                }
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
                Topmost = false;
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MainWindow_Loaded(): " + exception.Message);
                }
            }
        }

        /// <summary>
        /// A sender that is not a ContentControl gives null and ends in the catch, leaving the
        /// feedback control's state unchanged.
        /// </summary>
        private void ResourceOverlay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                System.Windows.Controls.ContentControl cc = sender as System.Windows.Controls.ContentControl;
                ResourceWindow.CustFeedback.IsEnabled = (cc.Visibility != Visibility.Visible);
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ResourceOverlay_IsVisibleChanged(): " + exception.Message);
                }
            }
        }
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event replaces the shared overlay with a new one, with a new WebBrowser
            // hosted over this panel.
            CommonUtils.WindowsFormsHostOverlay = new WindowsFormsHostOverlay(sender as FrameworkElement, new System.Windows.Forms.WebBrowser());
        }
    }
}
