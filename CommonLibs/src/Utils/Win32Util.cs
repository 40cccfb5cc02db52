/*
 * Wraps Win32 calls for reading the cursor position and the colour of a screen pixel, and exposes
 * window-handling functions for direct use. GetColorAt opens a device context for the whole
 * desktop, reads one pixel, releases the context and repacks the value as a WPF colour.
 * GetMousePosition converts a GDI point to a WPF point. Both work in physical screen pixels, not
 * WPF device-independent units, so on a scaled display their values differ from element positions.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Drawing;

namespace CommonLibs.Utils
{
    /// <summary>
    /// Win32API通用函数
    /// </summary>
    public class Win32Util
    {

        #region "内部API通用函数声明"

        /// <summary>
        /// Handle of the desktop window, whose window DC covers the whole screen and is what
        /// GetColorAt samples.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow", SetLastError = true)]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>获取屏幕资源</summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowDC", SetLastError = true)]
        private static extern IntPtr GetWindowDC(IntPtr window);

        /// <summary>释放设备资源</summary>
        [DllImport("user32.dll", EntryPoint = "ReleaseDC", SetLastError = true)]
        private static extern int ReleaseDC(IntPtr window, IntPtr dc);

        /// <summary>取屏幕像素点</summary>
        [DllImport("gdi32.dll", EntryPoint = "GetPixel", SetLastError = true)]
        private static extern uint GetPixel(IntPtr dc, int x, int y); 
        
        /// <summary>获取当前鼠标位置</summary>
        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        private static extern bool GetCursorPos(ref System.Drawing.Point lpPoint);

        /// <summary>
        /// 根据句柄设置指定窗口显示方式
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="cmdShow">显示状态</param>
        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        /// <summary>
        /// 设置窗口为焦点
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// 根据ClassName或WindowsName查找对应窗口句柄
        /// </summary>
        /// <param name="lpClassName">窗口类名</param>
        /// <param name="lpWindowName">窗口标题名</param>
        /// <returns>返回句柄</returns>
        [DllImport("user32.dll",CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 根据句柄设置指定窗口显示方式
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="nCmdShow">显示状态</param>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, Int32 attr,ref Int32 attrValue, Int32 attrSize);

        [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd,ref System.Drawing.Printing.Margins pMarInset);

        #endregion

        #region "公有API通用函数"

        #region 系统鼠标参数

        /// <summary>
        /// 取鼠标位置 
        /// </summary>
        public static System.Windows.Point GetMousePosition() 
		{
            // If GetCursorPos fails, cursorPoint keeps its initial (0, 0), and that is what gets
            // returned.
            System.Drawing.Point cursorPoint = new System.Drawing.Point();
            Win32Util.GetCursorPos(ref cursorPoint);
            return new System.Windows.Point(cursorPoint.X, cursorPoint.Y);     
		}

        #endregion

        #region 系统中某点色彩

        /// <summary>
        /// 取指定屏幕像素点颜色
        /// </summary>
        public static System.Windows.Media.Color GetColorAt(int x, int y) 
		{ 
            System.IntPtr desk=GetDesktopWindow(); 
		    // The DC must be released with the same window handle it was obtained from. It is
		    // released right after the read because only the integer is needed after that.
		    System.IntPtr dc1=GetWindowDC(desk); 
		    int a=(int)GetPixel(dc1,x,y);    //取指定点像素 
		    ReleaseDC(desk,dc1);             //释放资源 
            // GetPixel returns a COLORREF with red in the low byte, so 0x00336699 gives R 0x99, G
            // 0x66 and B 0x33. Alpha is forced to 255. A failed read returns 0xFFFFFFFF, which
            // becomes white.
            System.Drawing.Color color= System.Drawing.Color.FromArgb(255, (a & 0xFF),((a>>8) & 0xFF),((a>>16)& 0xFF));
            return System.Windows.Media.Color.FromArgb(color.A,color.R,color.G,color.B);
		}
  #endregion

        #endregion

    }
}
