// Stand-in for the support assistant's WPF UI framework (HP.SupportFramework.UI): page navigation
// events that the main window's view model listens to.
using System;
using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Navigation
{
    public static class Navigator
    {
        /// <summary>Raised with the new page as sender.</summary>
        public static event EventHandler NavigationUpdated;

        /// <summary>Raised with the wanted visibility, a boxed bool, as sender.</summary>
        public static event EventHandler OverlayVisibilityChanged;

        /// <summary>Raised with the new overlay UserControl as sender.</summary>
        public static event EventHandler OverlayContentChanged;

        public static void NavigateToUserControl(UserControl page)
        {
            NavigationUpdated?.Invoke(page, EventArgs.Empty);
        }

        public static void SetOverlayVisibility(bool isVisible)
        {
            OverlayVisibilityChanged?.Invoke(isVisible, EventArgs.Empty);
        }
    }
}
