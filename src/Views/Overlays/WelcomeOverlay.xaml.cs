/*
 * Prepares the welcome overlay when WPF loads it: the constructor builds the XAML content, and the
 * Loaded handler applies CommonUtils.SetFlowDirection and gives btnNext logical focus within the
 * main window's focus scope. Exceptions there are caught and logged only when DebugLog.IsDebug is
 * set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvoFen.Models;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Views.Overlays
{
    /// <summary>
    /// Interaction logic for WelcomeOverlay.xaml
    /// </summary>
    public partial class WelcomeOverlay : UserControl
    {
        #region Member Variables

        #endregion

        #region Constructor(s)

        public WelcomeOverlay()
        {
            InitializeComponent();
            this.Loaded += WelcomeOverlay_Loaded;
        }

        #endregion

        #region Private Methods

        private void WelcomeOverlay_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);

                // Without a running Application or a MainWindow there is no focus scope to set, so
                // the focus step is skipped and btnNext gets no initial focus.
                if (Application.Current != null && Application.Current.MainWindow != null)
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, btnNext);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in WelcomeOverlay_Loaded(): " + ex.Message);
            }
        }

        #endregion

    }
}
