// Stand-in for the support assistant's WPF UI framework (HP.SupportFramework.UI): its message box, shown
// here as a plain WPF message box whose answer calls the matching callback. The custom button labels of
// the host's box are not shown; the buttons keep their standard names.
using System;
using System.Windows;

namespace IXVEVO.SupportFramework.UI.Utilities
{
    public static class MessageBox
    {
        /// <summary>
        /// The callbacks go with OK, Yes, No and Cancel in that order; each gets the answer as its argument.
        /// </summary>
        public static void Show(string text, string caption, MessageBoxButton button, MessageBoxImage image,
            Action<object> okCallback, Action<object> yesCallback, Action<object> noCallback, Action<object> cancelCallback,
            string okText, string yesText, string noText, string cancelText)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show(text, caption, button, image);
            Action<object> callback = result == MessageBoxResult.OK ? okCallback
                : result == MessageBoxResult.Yes ? yesCallback
                : result == MessageBoxResult.No ? noCallback
                : cancelCallback;
            callback?.Invoke(result);
        }
    }
}
