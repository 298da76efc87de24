namespace ObvoFen.ViewModels
{
    using System;
    using System.Windows.Input;

    using IXVEVO.SupportFramework.Common.Utilities;
    using IXVEVO.SupportFramework.UI.Navigation;
    using IXVEVO.SupportFramework.UI.ViewModel;

    using ObvoFen.Models;
    using Microsoft.Win32;

    /// <summary>
    ///  Welcome screen View model.
    /// </summary>
    public class WelcomeVM : ViewModelBase
    {
        /// <summary>
        /// This path stores information about initial state of welcome screen.
        /// </summary>
        private string _keyName = $"Software\\{CommonUtils.GetHPPath()}\\HPSF\\{CommonUtils.AppName}";

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomeVM"/> class.
        /// </summary>
        public WelcomeVM()
        {      
            SaveCommand = new RelayCommand(HandleSave);
        }

        /// <summary>
        /// Gets or sets a value indicating whether welcome screen will be hidden.
        /// It will be read and updated from registry.
        /// </summary>
        public bool IsHideWelcome
        {
            get
            {
                try
                {
                    // A missing key means the value was never saved, so the welcome screen is
                    // shown.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_keyName))
                    {
                        if (key == null)
                            return false;
                        // The stored value is "show welcome", the inverse of this property; a key
                        // without the value reads as "True", so the welcome screen stays visible.
                        return !Convert.ToBoolean(key.GetValue("welcome", "True"));
                    }
                }
                catch (Exception ex)
                {
                    if(DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in get IsHideWelcome: " + ex.Message);
                }
                // Any registry or conversion failure also falls back to showing the welcome
                // screen.
                return false;
            }
            set
            {
                try
                {
                    // Opened writable so the value can be set; CreateSubKey covers the first run,
                    // when the key does not exist yet.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(_keyName,true);
                    if (key == null)
                        key = Registry.CurrentUser.CreateSubKey(_keyName);                    
                    // Stored inverted, matching the getter: hiding the welcome screen writes
                    // False.
                    key.SetValue("welcome", !value);
                    key.Close();
                }
                catch (Exception ex)
                {
                    if(DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in set IsHideWelcome: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Save command will invoke in case of checkbox is visible.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// It will be invoked, In case of checkbox is changed.
        /// </summary>
        /// <param name="sender">sender</param>
        private void HandleSave(object sender)
        {
            try
            {
                // Hides the welcome overlay before moving on, so the serial number match page is
                // not left covered.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    Navigator.SetOverlayVisibility(false);
                    Navigator.NavigateToUserControl(CommonUtils.GetMatchSerialNumberPage());
                });
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandleSave(): " + ex.Message);
            }
        }
    }
}
