/*
 * Extension methods that position a window against the primary screen's work area.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace CommonLibs.Extensions
{
    public static class WindowExtension
    {
        /// <summary>
        /// 移动窗体至屏幕右下角
        /// </summary>
        /// <param name="window"></param>
        public static void MoveToRightBottom(this Window window)
        {
            // Uses the work area's size as coordinates, with the window's explicit Width and
            // Height. For example, a 1920 by 1040 work area and a 300 by 200 window give Left 1620
            // and Top 840.
            window.Left = SystemParameters.WorkArea.Width - window.Width;
            window.Top = SystemParameters.WorkArea.Height - window.Height;
        }

        /// <summary>
        /// 移动窗体出屏幕
        /// </summary>
        /// <param name="window"></param>
        public static void MoveOutOfScreen(this Window window)
        {
            window.Left = SystemParameters.WorkArea.Width;
            window.Top = SystemParameters.WorkArea.Height;
        }
    }
}
