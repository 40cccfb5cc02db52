/*
 * Shows a modal browser window for signing in through a third-party provider. Show stores the
 * provider and opens the window as a dialog; when the browser loads, the provider picks the window
 * title and the page to open, and the browser's scripting object is set to a helper built around
 * this window. OnLoginCompleted turns login data into the dialog result and closes the window, and
 * GetClientInfo returns client parameters as JSON.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using System.Security.Principal;

using GalvaTor;
using GalvaTor.Login;
using GalvaTor.Resource;
using GalvaTor.Utils;
using GalvaTor.Web;
using Newtonsoft.Json;

namespace ralrizo.Views
{
    /// <summary>
    /// ThirdPartyLoginView.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdPartyLoginView : Window
    {
        public ThirdPartyLoginView()
        {
            InitializeComponent();

            WebBrowserZoomInvoker.AddZoomInvoker(webBrowser);

            // Navigation waits for the browser's Loaded event, by which time Show has set
            // ThirdPartyType.
            webBrowser.Loaded += OnWebBrowserLoaded;
        }

        public ThirdPartyType ThirdPartyType
        {
            get;
            private set;
        }

        private void OnWebBrowserLoaded(object sender, RoutedEventArgs e)
        {
            // Detached on first run so a reload of the browser does not navigate again.
            webBrowser.Loaded -= OnWebBrowserLoaded;

            ObjectForScriptingHelper objectForScripting = new ObjectForScriptingHelper(this);
            webBrowser.ObjectForScripting = objectForScripting;

            string title = string.Empty;
            string url = string.Empty;
            switch (this.ThirdPartyType)
            {
                case ThirdPartyType.WeChat:
                    title = ResourceUiText.Login_WeChat;
                    url = UrlToken.LoginWeChat;
                    break;
                case ThirdPartyType.QQ:
                    title = ResourceUiText.Login_QQ;
                    url = UrlToken.LoginQQ;
                    break;
                case ThirdPartyType.Weibo:
                    title = ResourceUiText.Login_Weibo;
                    url = UrlToken.LoginWeibo;
                    break;
                case ThirdPartyType.Alipay:
                    title = ResourceUiText.Login_Alipay;
                    url = UrlToken.LoginAlipay;
                    break;
            }

            // A provider with no matching case leaves url empty and closes the window at once;
            // DialogResult stays unset, so ShowDialog returns false.
            if (string.IsNullOrEmpty(url))
            {
                Close();
                return;
            }

            this.Title = title;

            this.webBrowser.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
        }

        public bool? Show(ThirdPartyType thirdPartyType)
        {
            this.ThirdPartyType = thirdPartyType;
            // Blocks until the window closes and returns its DialogResult.
            return this.ShowDialog();
        }

        public void OnLoginCompleted(string info)
        {
            // BeginInvoke queues the work on the window's dispatcher, so this method returns
            // before the result is set and the window closes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // If ParseData throws, DialogResult stays unset and the window still closes,
                    // so Show returns false.
                    this.DialogResult = LoginHelper.ParseData(info);
                }
                catch { }
                this.Close();
            }));
        }

        public string GetClientInfo()
        {
            // The anonymous object's property names become the JSON keys; system_type is read from
            // system_plat and system_version from system.
            string data = JsonConvert.SerializeObject(new
            {
                mac           = ParamDictionary.GetString(EParams.mac),
                client_version= ParamDictionary.GetString(EParams.client_version),
                system_type   = ParamDictionary.GetString(EParams.system_plat),
                system_version = ParamDictionary.GetString(EParams.system),
                os_version    = ParamDictionary.GetString(EParams.os_version)
            });

            return data;
        }
    }
}
