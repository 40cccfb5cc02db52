/*
 * Attached properties that change a Window's frame and mouse handling from XAML.
 * NoResizeWindowStyle replaces the standard frame with a fixed-size WindowChrome. SupportDragMove
 * lets the window be moved by pressing the left button on it. Each changed callback ignores
 * elements that are not a Window. Both properties default to false, so their callbacks first run
 * when true is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Shell;

namespace CommonLibs.Behaviors.AttachedProperties
{
    public class WindowBehavior
    {
        public static readonly DependencyProperty NoResizeWindowStyleProperty = DependencyProperty.RegisterAttached("NoResizeWindowStyle", typeof(bool), typeof(WindowBehavior), new PropertyMetadata(false, NoResizeWindowStyleChangedCallBack));
        public static bool GetNoResizeWindowStyle(DependencyObject obj)
        {
            return (bool)obj.GetValue(NoResizeWindowStyleProperty);
        }
        public static void SetNoResizeWindowStyle(DependencyObject obj, bool value)
        {
            obj.SetValue(NoResizeWindowStyleProperty, value);
        }
        private static void NoResizeWindowStyleChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window win = d as Window;
            if (win == null) return;

            win.WindowStyle = WindowStyle.SingleBorderWindow;
            win.ResizeMode = ResizeMode.NoResize;
            // CaptionHeight 0 leaves the chrome no caption strip to drag by, which SupportDragMove
            // can make up for. The chrome is applied through the attached WindowChrome property
            // rather than through a Window member.
            WindowChrome winChrome = new WindowChrome()
            {
                CaptionHeight = 0.0,
                CornerRadius = new CornerRadius(10),
                GlassFrameThickness = new Thickness(0, 0, 0, 1),
                ResizeBorderThickness = new Thickness(5)
            };
            win.SetValue(WindowChrome.WindowChromeProperty, winChrome);
        }

        public static readonly DependencyProperty SupportDragMoveProperty = DependencyProperty.RegisterAttached("SupportDragMove", typeof(bool), typeof(WindowBehavior), new PropertyMetadata(false, SupportDragMoveChangedCallBack));
        public static bool GetSupportDragMove(DependencyObject obj)
        {
            return (bool)obj.GetValue(SupportDragMoveProperty);
        }
        public static void SetSupportDragMove(DependencyObject obj, bool value)
        {
            obj.SetValue(SupportDragMoveProperty, value);
        }
        private static void SupportDragMoveChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window win = d as Window;
            if (win == null) return;

            // Removing the handler for the old value before adding it for the new one keeps
            // exactly one subscription as the value toggles.
            if ((bool)e.OldValue)
                win.MouseLeftButtonDown -= OnWindowMouseLeftButtonDownForSupportDragMove;
            if ((bool)e.NewValue)
                win.MouseLeftButtonDown += OnWindowMouseLeftButtonDownForSupportDragMove;
        }
        private static void OnWindowMouseLeftButtonDownForSupportDragMove(object sender, MouseButtonEventArgs e)
        {
            Window win = sender as Window;
            if (win != null)
            {
                try
                {
                    // DragMove throws if the left button is no longer pressed, and any such
                    // exception is swallowed.
                    win.DragMove();
                }
                catch { }
            }
        }
    }
}
