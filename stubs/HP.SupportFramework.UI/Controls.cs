// Stand-in for the support assistant's WPF UI framework (HP.SupportFramework.UI): the controls that the
// program's views use. The window frame's look is in Themes/Generic.xaml.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>
    /// The frame of a support assistant window: a title bar with About, Feedback and Close, bound to the
    /// window's DispAboutCommand, FeedbackCommand and CloseApp, above the content.
    /// </summary>
    public class ResourceWindow : ContentControl
    {
        private Window window;

        static ResourceWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResourceWindow), new FrameworkPropertyMetadata(typeof(ResourceWindow)));
        }

        /// <summary>The Feedback button of the title bar.</summary>
        public UIElement CustFeedback
        {
            get
            {
                ApplyTemplate();
                return (UIElement)GetTemplateChild("CustFeedback");
            }
        }

        /// <summary>Takes over the window's frame: the title bar moves the window and closes it.</summary>
        public void InitializeWindow(Window hostWindow)
        {
            window = hostWindow;
            window.WindowStyle = WindowStyle.None;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("TitleBar") is UIElement titleBar)
            {
                titleBar.MouseLeftButtonDown += (sender, e) => window?.DragMove();
            }
        }
    }

    public class ButtonCommon : Button
    {
    }

    /// <summary>A text that copies itself to the clipboard when clicked.</summary>
    public class CopiableText : TextBlock
    {
        public CopiableText()
        {
            Cursor = Cursors.Hand;
            MouseLeftButtonUp += (sender, e) =>
            {
                try
                {
                    Clipboard.SetText(Text ?? string.Empty);
                }
                catch (ExternalException)
                {
                    // The clipboard is held by another program; the text is simply not copied.
                }
            };
        }
    }

    public class ScrollViewerLight : ScrollViewer
    {
    }

    /// <summary>An overlay frame whose own layout places OverlayContent, the inner content it shows.</summary>
    public class OverlayWindow : ContentControl
    {
        public static readonly DependencyProperty OverlayContentProperty =
            DependencyProperty.Register(nameof(OverlayContent), typeof(object), typeof(OverlayWindow));

        public object OverlayContent
        {
            get { return GetValue(OverlayContentProperty); }
            set { SetValue(OverlayContentProperty, value); }
        }
    }
}
