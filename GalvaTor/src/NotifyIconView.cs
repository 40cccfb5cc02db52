/*
 * Lazily creates one tray icon with its right-click menu. The first read of Instance calls Init,
 * which builds the icon hidden, wires each menu item and icon click to a handler, and sets the
 * boot-start check from saved parameters; Show and Close only toggle visibility. The handlers
 * never touch windows directly: they send Messenger tokens, chosen by the islogin parameter, and
 * whichever view or view model is registered does the work. Boot-start changes are reported in a
 * balloon tip and saved to the local config only when they succeed.
 */
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.Resource;
using GalvaTor.Utils;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace GalvaTor
{
    public class NotifyIconView
    {
        /// <summary>
        /// 通知框的静态对象
        /// </summary>
        private static NotifyIconView _instance = null;
        private static readonly object _lockHelper = new object();

        private NotifyIconView()
        {
        }

        /// <summary>
        /// 实例化
        /// </summary>
        public static NotifyIconView Instance
        {
            get
            {
                // Double-checked locking so Init runs only once even when Instance is first read
                // from several threads; the instance is published only after Init.
                if (_instance == null)
                {
                    lock (_lockHelper)
                    {
                        if (_instance == null)
                        {
                            NotifyIconView instance = new NotifyIconView();
                            instance.Init();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 启动对象
        /// </summary>
        private NotifyIcon TaskBarIcon; // 右下角图标
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem logoutMenuItem;

        /// <summary>
        /// 用于显示通知栏
        /// </summary>
        public void Show()
        {
            TaskBarIcon.Visible = true;
        }

        /// <summary>
        /// 用于关闭通知栏
        /// </summary>
        public void Close()
        {
            TaskBarIcon.Visible = false;
        }

        /// <summary>
        /// 通知框的按钮：打开界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowWindowInterface(object sender, EventArgs e)
        {
            // Before login ("0"), every click, left or right, sends ShowWindowInterface. After
            // login, a right click is ignored, while a left click or any event whose args are not
            // MouseEventArgs asks for the main window.
            if (ParamDictionary.GetString(EParams.islogin) == "0")
            {
                Messenger.Default.Send<object>(null, MessengerToken.ShowWindowInterface); // 命令视图窗口呼出
                return;
            }
            
            if ((e as MouseEventArgs) != null && (e as MouseEventArgs).Button == MouseButtons.Right)
            {
                // 右键图标
                return;  
            }

            Messenger.Default.Send<object>(null, MessengerToken.ShowMainWindowOfRightBottom); // 命令视图窗口呼出
        }

        /// <summary>
        /// 通知框的按钮：开机启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BootStart(object sender, EventArgs e)
        {
            // With CheckOnClick set, WinForms flips Checked before raising Click, so Checked here
            // is the state the user asked for: true means enable, false means disable.
            if ((sender as ToolStripMenuItem).Checked)
            {
                if (BootStartHelper.Enable())
                {
                    ShowBalloonTip(ResourceUiText.TB_TTL_BOOTSTART_HINT + "\r\n" + ResourceUiText.TB_TXT_OPEN_BOOTSTART_SUCCEED);
                    // Saved only on success; on failure the menu check goes back to the real state.
                    ParamDictionary.AddString(EParams.boot_start, "1");
                    ParamDictionary.SaveParamsToLocal(EParams.boot_start);
                }
                else
                {
                    (sender as ToolStripMenuItem).Checked = false;
                    ShowBalloonTip(ResourceUiText.TB_TTL_BOOTSTART_HINT + "\r\n" + ResourceUiText.TB_TXT_OPEN_BOOTSTART_FAILED);
                }
            }
            else
            {
                // The disable path mirrors the enable path: on success, boot_start "0" is saved;
                // on failure, the item is re-checked and nothing is saved.
                if (BootStartHelper.Disable())
                {
                    ShowBalloonTip(ResourceUiText.TB_TTL_BOOTSTART_HINT + "\r\n" + ResourceUiText.TB_TXT_CLOSE_BOOTSTART_SUCCEED);
                    ParamDictionary.AddString(EParams.boot_start, "0");
                    ParamDictionary.SaveParamsToLocal(EParams.boot_start);
                }
                else
                {
                    (sender as ToolStripMenuItem).Checked = true;
                    ShowBalloonTip(ResourceUiText.TB_TTL_BOOTSTART_HINT + "\r\n" + ResourceUiText.TB_TXT_CLOSE_BOOTSTART_FAILED);
                }
            }
        }

        #region 右键快速菜单

        private void AskKefu(object sender, EventArgs e)
        {
            SystemHelper.OpenStaticLink(UrlToken.OnlineService);
        }

        private void TouSu(object sender, EventArgs e)
        {
            SystemHelper.OpenStaticLink(UrlToken.FeedbackEmail);
        }

        private void Logout(object sender, EventArgs e)
        {
            // When not logged in, this item closes the login view and hides the icon itself; when
            // logged in, it sends ExeExit, which MainModel handles with its running-state checks
            // and confirmation.
            if (ParamDictionary.GetString(EParams.islogin) == "0")
            {
                Messenger.Default.Send<object>(null, MessengerToken.LOGIN_VIEW_CLOSE);
                Instance.Close(); // 先关闭通知图标，否则不会消失
                return;
            }
            Messenger.Default.Send<object>(null, MessengerToken.ExeExit);
        }

        #endregion

        /// <summary>
        /// 复写 弹窗提示显示的函数
        /// </summary>
        /// <param name="sText"></param>
        public void ShowBalloonTip(string sText)
        {
            // Errors from the tray API are swallowed, so a failed tip never interrupts the caller;
            // for example, BootStart still saves the setting after showing it.
            try
            {
                TaskBarIcon.BalloonTipText = sText;
                TaskBarIcon.ShowBalloonTip(1);
            }
            catch
            { }
        }

        /// <summary>
        /// 初始化通知框
        /// </summary>
        private void Init()
        {
            TaskBarIcon = new NotifyIcon();

            TaskBarIcon.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); // 设置图标
            // NotifyIcon.Text throws when given text beyond its length limit, so App_Title must
            // stay short for Init to succeed.
            TaskBarIcon.Text = Default.UserConf.AppAutoText.App_Title; // 设置指定光标经过时的文本

            ContextMenuStrip rightMenuStrip = new ContextMenuStrip();

            #region 添加菜单

            // 打开主界面
            openMenuItem = new ToolStripMenuItem();
            openMenuItem.Text = ResourceUiText.TB_BTN_OPEN_INTERFACE;
            openMenuItem.Click += new System.EventHandler(ShowWindowInterface);
            openMenuItem.DoubleClick += new System.EventHandler(ShowWindowInterface);
            rightMenuStrip.Items.Add(openMenuItem);

            // 开机启动
            ToolStripMenuItem bootStartMenutItem = new ToolStripMenuItem();
            bootStartMenutItem.Text = ResourceUiText.TB_BTN_BOOT_START;
            bootStartMenutItem.CheckOnClick = true;
            bootStartMenutItem.Click += new System.EventHandler(BootStart);
            // This is read once while building the menu: only the exact value "1" checks the item,
            // and later changes go through BootStart.
            bootStartMenutItem.Checked = ParamDictionary.GetString(EParams.boot_start) == "1";
            rightMenuStrip.Items.Add(bootStartMenutItem);

            // 联系客服
            ToolStripMenuItem AskKefuItem = new ToolStripMenuItem();
            AskKefuItem.Text = ResourceUiText.TB_BTN_SAK_KEFU;
            AskKefuItem.Click += new System.EventHandler(AskKefu);
            rightMenuStrip.Items.Add(AskKefuItem);

            // 投诉
            ToolStripMenuItem TouSuItem = new ToolStripMenuItem();
            // The contact text is read once here, so a later change to TousuEmail does not update
            // this menu item.
            TouSuItem.Text = Default.UserConf.AppAutoText.TB_BTN_CONTACT_US;
            TouSuItem.Click += new System.EventHandler(TouSu);
            rightMenuStrip.Items.Add(TouSuItem);

            // 退出
            logoutMenuItem = new ToolStripMenuItem();
            logoutMenuItem.Text = ResourceUiText.TB_BTN_LOGOUT;
            logoutMenuItem.Click += new System.EventHandler(Logout);
            rightMenuStrip.Items.Add(logoutMenuItem);

            #endregion

            TaskBarIcon.ContextMenuStrip = rightMenuStrip; // 设置图标的右键的菜单
            // The icon starts hidden until Show is called, which MainModel does when the main
            // window loads.
            TaskBarIcon.Visible = false; // 图标是否可见
            // Both icon events, like the open menu item's, go to ShowWindowInterface, which sorts
            // out the button and the login state.
            TaskBarIcon.Click += new System.EventHandler(ShowWindowInterface);
            TaskBarIcon.DoubleClick += new System.EventHandler(ShowWindowInterface);
        }
    }
}
