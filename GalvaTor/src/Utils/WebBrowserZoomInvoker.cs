/*
 * Hooks a WebBrowser so that each finished page load sets the body's CSS zoom from the horizontal
 * DPI scale M11: at 144 DPI M11 is 1.5, so the page gets zoom 150%. Any failure, such as no
 * presentation source or a script error, is ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalvaTor.Utils
{
    public class WebBrowserZoomInvoker
    {
        /// <summary>
        /// 每次页面加载完成后，按屏幕DPI缩放网页
        /// </summary>
        public static void AddZoomInvoker(WebBrowser webBrowser)
        {
            webBrowser.LoadCompleted += (sender, e) =>
            {
                try
                {
                    PresentationSource source = PresentationSource.FromVisual(webBrowser);
                    int zoom = (int)(100 * source.CompositionTarget.TransformToDevice.M11);
                    webBrowser.InvokeScript("eval", new object[] { "document.body.style.zoom='" + zoom + "%'" });
                }
                catch { }
            };
        }
    }
}
