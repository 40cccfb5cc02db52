/*
 * Turns message boxes into Messenger traffic: both methods build a MsgBoxModel and send it, Show
 * under SHOW_MESSAGE_BOX and ShowUnblock under SHOW_MESSAGE_BOX_UNBLOCK, and a registered receiver
 * displays it. Messenger.Default.Send calls receivers on the sending thread before returning, so
 * Show's result is whatever the receiver wrote to model.Result; with no receiver, it is the
 * model's own initial value.
 */
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.MessageBox;
using System.Windows;

namespace GalvaTor
{
    public class MsgBox
    {
        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="content"></param>
        /// <param name="title"></param>
        /// <param name="rightButton"></param>
        /// <param name="leftButton"></param>
        public static MsgBoxResult Show(string content, string title = null, MsgButton rightButton = null, MsgButton leftButton = null)
        {
            return Show(new MsgBoxModel(content, title, rightButton, leftButton));
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="model"></param>
        public static MsgBoxResult Show(MsgBoxModel model)
        {
            Messenger.Default.Send<object>(model, MessengerToken.SHOW_MESSAGE_BOX);

            return model.Result;
        }


        public static void ShowUnblock(string content, string title = null, MsgButton rightButton = null, MsgButton leftButton = null)
        {
            ShowUnblock(new MsgBoxModel(content, title, rightButton, leftButton));
        }

        public static void ShowUnblock(MsgBoxModel model)
        {
            Messenger.Default.Send<object>(model, MessengerToken.SHOW_MESSAGE_BOX_UNBLOCK);
        }
    }
}
