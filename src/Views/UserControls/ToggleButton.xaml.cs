/*
 * Draws a two-state switch from two XAML elements, a Back element and a Dot shape, by swapping
 * brushes and sliding the Dot with a negative margin. TurnOn, TurnOff and ShowDisabled are where
 * these visuals change. The IsToggled property's callback calls TurnOn or TurnOff while the
 * control is enabled and ShowDisabled otherwise. Nothing here reacts to IsEnabled itself changing,
 * so StatusGridControl's handler redraws the switch when its enabled state changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ObvoFen.Models;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ToggleButton.xaml
    /// </summary>
    public partial class ToggleButton : UserControl
    {
        #region Member Variables

        /// Visual when button is off
        private readonly Thickness LeftSide = new Thickness(-80, 0, 0, 0);
        /// <summary>
        /// LeftSide and RightSide are the Dot's margins: -80 on the left in the off state and -80
        /// on the right in the on state, which push it in opposite directions.
        /// </summary>
        private readonly Thickness RightSide = new Thickness(0, 0, -80, 0);
        private readonly SolidColorBrush Off = new SolidColorBrush(Color.FromRgb(102, 102, 102));
        private readonly SolidColorBrush On = new SolidColorBrush(Color.FromRgb(0, 150, 214));
        private readonly SolidColorBrush OnDot = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        /// <summary>
        /// Holds the background set in XAML so that TurnOff can restore it after TurnOn or
        /// ShowDisabled has replaced it; it stays null until the constructor reads it.
        /// </summary>
        private SolidColorBrush OffBackground = null;
        private readonly SolidColorBrush OffDisabled = new SolidColorBrush(Color.FromRgb(222, 222, 222));

        #endregion

        #region Constructor(s)

        /// Constructor
        public ToggleButton()
        {
            try
            {
                InitializeComponent();
                // This is read before TurnOff or ShowDisabled runs, since both overwrite
                // Back.Background; a background that is not a SolidColorBrush makes the cast
                // throw, and the catch then skips the initial TurnOff.
                OffBackground = (SolidColorBrush)Back.Background;
                TurnOff();
                if (!IsEnabled)
                {
                    ShowDisabled();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ToggleButton(): " + ex.Message);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Paints the border and background light grey with a white Dot but leaves the Dot's margin
        /// unchanged, so a disabled switch keeps its last on or off position.
        /// </summary>
        public void ShowDisabled()
        {
            try
            {
                Back.BorderBrush = OffDisabled;
                Back.Background = OffDisabled;
                Dot.Fill = OnDot;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ShowDisabled(): " + ex.Message);
            }
        }

        public void TurnOn()
        {
            try
            {
                Back.BorderBrush = On;
                Back.Background = On;
                Dot.Fill = OnDot;

                Dot.Margin = RightSide;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in TurnOn(): " + ex.Message);
            }
        }

        public void TurnOff()
        {
            try
            {
                // The off state restores the XAML background rather than the Off grey, which here
                // colours only the border and the Dot.
                Back.Background = OffBackground;
                Back.BorderBrush = Off;
                Dot.Fill = Off;
                Dot.Margin = LeftSide;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in TurnOff(): " + ex.Message);
            }
        }

        #endregion

        #region Dependency Properties

        /// Is toggled dependency property
        public static readonly DependencyProperty IsToggledProperty = DependencyProperty.Register(
                    "IsToggled",
                    typeof(bool),
                    typeof(ToggleButton),
                    new FrameworkPropertyMetadata(new PropertyChangedCallback(IsToggledPropertyChanged)));

        /// Get, set for IsToggled
        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        /// <summary>
        /// Runs after the new value is stored, so a change made while disabled is kept in IsToggled
        /// even though only the disabled look is drawn; it shows once TurnOn or TurnOff is later
        /// called from IsToggled.
        /// </summary>
        private static void IsToggledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var toggleButton = dependencyObject as ToggleButton;
                if (toggleButton != null)
                {
                    if (toggleButton.IsEnabled)             // if enabled, then change is supported otherwise reject change
                    {
                        if (e.NewValue != e.OldValue)
                        {
                            if ((bool)e.NewValue)
                            {
                                toggleButton.TurnOn();
                            }
                            else
                            {
                                toggleButton.TurnOff();
                            }
                        }
                    }
                    else
                    {
                        toggleButton.ShowDisabled();
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in IsToggledPropertyChanged(): " + ex.Message);
            }
        }

        #endregion

    }
}
