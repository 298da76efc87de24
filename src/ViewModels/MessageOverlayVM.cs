/*
 * Backs a message overlay with a header and two error texts that raise change notifications when
 * set, plus a close command that hides the overlay through the navigator. The two error texts live
 * in static fields, so every instance reads and writes the same pair, while each instance keeps
 * its own header.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ObvoFen.ViewModels
{
    internal class MessageOverlayVM : ViewModelBase
    {
        public ICommand CloseCommand { get; set; }

        private string _OverlayHeaderText;
        /// <summary>
        /// Static: a value set through any instance is what every other instance returns.
        /// </summary>
        private static string _OverlayFirstErrorMessageText;
        private static string _OverlaySecondErrorMessageText;

        public MessageOverlayVM()
        {
            // The handler ignores the command parameter.
            CloseCommand = new RelayCommand(HandleCloseCommand);
        }

        public string OverlayHeaderText
        {
            get
            {
                return _OverlayHeaderText;
            }
            set
            {
                _OverlayHeaderText = value;
                OnPropertyChanged(nameof(OverlayHeaderText));
            }
        }

        public string OverlayFirstErrorMessageText
        {
            get
            {
                return _OverlayFirstErrorMessageText;
            }
            set
            {
                _OverlayFirstErrorMessageText = value;
                OnPropertyChanged(nameof(OverlayFirstErrorMessageText));
            }
        }

        public string OverlaySecondErrorMessageText
        {
            get
            {
                return _OverlaySecondErrorMessageText;
            }
            set
            {
                _OverlaySecondErrorMessageText = value;
                OnPropertyChanged(nameof(OverlaySecondErrorMessageText));
            }
        }

        /// <summary>
        /// Raises change notifications for both shared error texts without setting them, so
        /// bindings on this instance re-read values that another instance may have written to the
        /// static fields.
        /// </summary>
        public void RefreshErrorMessagesProperties()
        {
            try
            {
                OnPropertyChanged(nameof(OverlayFirstErrorMessageText));
                OnPropertyChanged(nameof(OverlaySecondErrorMessageText));
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RefreshErrorMessagesProperties(): " + ex.Message);

                }
            }
        }

        private void HandleCloseCommand(object sender)
        {
            try
            {
                // Failures from the navigator are logged in debug mode and otherwise dropped, so
                // the command never throws.
                Navigator.SetOverlayVisibility(false);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleCloseCommand(): " + ex.Message);

                }
            }
        }
    }
}
