/*
 * Code-behind for a status grid that shows copiable values and toggle switches. On load it applies
 * CommonUtils.SetFlowDirection. Three Loaded handlers give the product number, serial number and
 * IP address CopiableText elements a tooltip built from the ClickToCopy text and the matching
 * value element. An IsEnabledChanged handler keeps a ToggleButton's look in step with its enabled
 * state and its IsToggled value. Every handler catches its own exceptions and logs them only in
 * debug mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Controls;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for StatusGridControl.xaml
    /// </summary>
    public partial class StatusGridControl : UserControl
    {
        #region Member Variables

        #endregion

        #region Constructor(s)

        public StatusGridControl()
        {
            InitializeComponent();
            this.Loaded += StatusGridControl_Loaded;
        }

        #endregion

        #region Private Methods

        private void StatusGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in StatusGridControl_Loaded(): " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the tooltip from two named elements, so ClickToCopy.Text "Click to copy" and
        /// ProductNumberValue.Text "123" give "Click to copy [123]"; the text is read only when
        /// Loaded fires, so a later change to the value is not shown until the element loads again.
        /// </summary>
        private void ProductNumberText_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CopiableText text = sender as CopiableText;
                // A sender that is not a CopiableText is ignored and its tooltip is left
                // untouched.
                if (text != null)
                    text.ToolTip = ClickToCopy.Text + " [" + ProductNumberValue.Text + "]";
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ProductNumberText_Loaded(): " + ex.Message);
            }
        }

        private void SerialNumberText_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CopiableText text = sender as CopiableText;
                // Same pattern as the product number, using SerialNumberValue for the bracketed
                // part.
                if (text != null)
                    text.ToolTip = ClickToCopy.Text + " [" + SerialNumberValue.Text + "]";
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in SerialNumberText_Loaded(): " + ex.Message);
            }
        }

        private void IPAddressText_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CopiableText text = sender as CopiableText;
                // Same pattern again, using IPAddressValue for the bracketed part.
                if (text != null)
                    text.ToolTip = ClickToCopy.Text + " [" + IPAddressValue.Text + "]";
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in IPAddressText_Loaded(): " + ex.Message);
            }
        }

        private void ToggleButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ToggleButton toggle = sender as ToggleButton;
                if (toggle != null)
                {
                    // e.NewValue is the new IsEnabled value. Redrawing from IsToggled matters
                    // because ToggleButton's own IsToggled callback draws only the disabled look
                    // while the switch is disabled, so the on or off visual has to be restored
                    // here when it is enabled again.
                    if (!(bool)e.NewValue)
                    {
                        toggle.ShowDisabled();          // do not let changes externally happen to control that is disabled
                    }
                    else if (toggle.IsToggled)
                    {
                        toggle.TurnOn();                // startup turning on
                    }
                    else
                    {
                        toggle.TurnOff();               // startup turning off
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ToggleButton_IsEnabledChanged(): " + ex.Message);
            }
        }

        #endregion

    }
}
