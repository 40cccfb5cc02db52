/*
 * Tests the tray icon's context menu by reading the private NotifyIcon off the NotifyIconView
 * singleton through reflection and clicking its items by index. One test toggles item 1 and checks
 * that the current user's Run value and the iStart setting follow each click. The other sets
 * islogin to "0", clicks item 4 and expects a LOGIN_VIEW_CLOSE message.
 */
using System.Reflection;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor;
using Microsoft.Win32;
using Xunit;

namespace ralrizo.Tests
{
    /// <summary>The tray icon's menu (WinForms, under Xvfb).</summary>
    public class TrayTests : TestBase
    {
        private static ToolStripItemCollection Menu
        {
            get
            {
                // TaskBarIcon is a non-public instance field, so reflection is the only way in; if
                // it is renamed, GetField returns null and the getter throws.
                NotifyIcon icon = (NotifyIcon)typeof(NotifyIconView).GetField("TaskBarIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NotifyIconView.Instance);
                return icon.ContextMenuStrip.Items;
            }
        }

        [Fact]
        public void BootStartMenuSetsTheRunKeyAndTheSetting()
        {
            ToolStripMenuItem bootStart = (ToolStripMenuItem)Menu[1];
            // Starts from unchecked, whatever earlier state left behind, so the next click always
            // switches boot start on.
            if (bootStart.Checked)
                bootStart.PerformClick();

            bootStart.PerformClick();
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                // Contains only requires the executable path to appear somewhere in the stored
                // command, not to be the whole value.
                Assert.Contains(Application.ExecutablePath, (string)run.GetValue(Default.UserConf.MainProccessName));
            }
            Assert.Equal("1", RegistryHelper.Read("iStart", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));

            bootStart.PerformClick();
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                // From checked, the second click must delete the Run value outright, not leave it
                // blank.
                Assert.Null(run.GetValue(Default.UserConf.MainProccessName));
            }
            Assert.Equal("0", RegistryHelper.Read("iStart", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
        }

        [Fact]
        public void LogoutMenuClosesTheLoginWindowWhenNotLoggedIn()
        {
            bool closed = false;
            object recipient = new object();
            // A fresh recipient object lets the finally block remove just this handler, so it
            // cannot fire during later tests.
            Messenger.Default.Register<object>(recipient, MessengerToken.LOGIN_VIEW_CLOSE, value => closed = true);
            try
            {
                // "0" steers the click into the not-logged-in branch.
                ParamDictionary.Add(EParams.islogin, "0");
                Menu[4].PerformClick();
                Assert.True(closed);
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
        }
    }
}
