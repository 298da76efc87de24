/*
 * Sets the control's flow direction once it has loaded, through the shared helper, and logs any
 * failure only when debug logging is on.
 */
using ObvoFen.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for DiagnosticRunning.xaml
    /// </summary>
    public partial class DiagnosticRunning : UserControl
    {
        #region Construction
        /// <summary>
        /// constructor to initialize DiagnosticRunning control
        /// </summary>
        public DiagnosticRunning()
        {
            InitializeComponent();
            // The handler runs each time WPF loads the control into the visual tree, which can
            // happen more than once per instance.
            this.Loaded += DiagnosticRunning_Loaded;
        }
        #endregion
        #region event handlers
        private void DiagnosticRunning_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                // A failure is swallowed, so the control keeps its default flow direction and
                // still shows; the message is written only in debug mode.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in DiagnosticRunning_Loaded(): " + ex.Message);
            }
        }
        #endregion
    }
}
