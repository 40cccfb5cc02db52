/*
 * View-model for the application's message dialog and its buttons. MsgBoxModel holds the title,
 * content, two MsgButtons, a process name and a checkbox state. Each button command runs that
 * button's Work action, copies the button's Result and sends CLOSE_MESSAGE_BOX so the view closes
 * the dialog. MsgButton is built either from a MsgButtonType, which sets visibility, result and
 * default caption, or from a server action string, which is mapped to a type by its suffix.
 * Callers read Result and IsChecked after the dialog closes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.Resource;
using System;
using System.Windows;
using System.Windows.Input;

namespace GalvaTor.MessageBox
{
    public class MsgBoxModel:ViewModelBase
    {
        private String _Title;
        public String Title
        {
            get { return _Title; }
            set { Set("Title", ref _Title, value); }
        }

        private String _Content;
        public String Content
        {
            get { return _Content; }
            set { Set("Content", ref _Content, value); }
        }

        private MsgButton _LeftButton;
        public MsgButton LeftButton
        {
            get { return _LeftButton; }
            set { Set("LeftButton", ref _LeftButton, value); }
        }

        private MsgButton _RightButton;
        public MsgButton RightButton
        {
            get { return _RightButton; }
            set { Set("RightButton", ref _RightButton, value); }
        }

        private String _ProccessName;
        public String ProccessName
        {
            get { return _ProccessName; }
            set { Set("ProccessName", ref _ProccessName, value); }
        }

        /// <summary>
        /// Bound to the dialog's checkbox and starts false. FightProccessService reads it after
        /// Show to decide whether to stop warning about a process.
        /// </summary>
        private Boolean _IsChecked;
        public Boolean IsChecked
        {
            get { return _IsChecked; }
            set { Set("IsChecked", ref _IsChecked, value); }
        }

        /// <summary>
        /// Starts as NONE and is overwritten by whichever of the three commands runs.
        /// </summary>
        public MsgBoxResult Result { get; set; }


        public ICommand OnLeftButtonClickCommmand { get; set; }
        private void OnLeftButtonClickCommmandExcute()
        {
            // Work runs before the dialog closes, so a link is opened or a message is sent first.
            // The button's Result is then copied for the caller.
            LeftButton.Work();
            Result = LeftButton.Result;
            this.SendCloseMessage();                   
        }

        public ICommand OnRightButtonCommand { get; set; }
        private void OnRightButtonCommandExcute()
        {
            RightButton.Work();
            Result = RightButton.Result;
            this.SendCloseMessage();         
        }

        public ICommand OnCloseButtonCommand { get; set; }
        private void OnCloseButtonCommandExcute()
        {
            // The close button runs neither button's action and reports CLOSE.
            Result = MsgBoxResult.CLOSE;
            this.SendCloseMessage();
        }

        private void SendCloseMessage()
        {
            // The message carries no payload. Whatever is registered for this token closes the
            // dialog, and the model holds no reference to a window.
            Messenger.Default.Send<Object>(null, MessengerToken.CLOSE_MESSAGE_BOX);
        }

        public MsgBoxModel(String strContent, 
            String strTitle = null,
            MsgButton btnRight = null, 
            MsgButton btnLeft = null,
            String proccess = "")
        {
            Content = strContent;
            Title = strTitle;
            RightButton = btnRight;
            LeftButton = btnLeft;
            ProccessName = proccess;
            IsChecked = false;
            Result = MsgBoxResult.NONE;

            // A null or whitespace-only title falls back to the default hint title.
            if (String.IsNullOrWhiteSpace(Title))
            {
                Title = ResourceUiText.MB_TTL_HINT;
            }

            // Defaults: the right button is a visible Yes, and the left button is an Empty button,
            // which is hidden. This gives a single-button dialog.
            if (btnRight == null) { RightButton = MsgButton.Yes; }
            
            if (btnLeft == null) { LeftButton = MsgButton.Empty; }

            OnLeftButtonClickCommmand = new RelayCommand(OnLeftButtonClickCommmandExcute);
            OnRightButtonCommand = new RelayCommand(OnRightButtonCommandExcute);
            OnCloseButtonCommand = new RelayCommand(OnCloseButtonCommandExcute);
                      
        }
    }

    public class MsgButton:ViewModelBase
    {
        private String _Content;
        public String Content
        {
            get { return _Content; }
            set { Set("Content", ref _Content, value); }
        }

        private Visibility _Visible;
        public Visibility Visible
        {
            get { return _Visible; }
            set { Set("Visible", ref _Visible, value); }
        }
        

        public MsgBoxResult Result { get; set; }

        /// <summary>
        /// Each getter builds a new instance, so changing one returned button does not affect
        /// others.
        /// </summary>
        public static MsgButton Yes { get { return new MsgButton(MsgButtonType.YES); } }
        public static MsgButton Cancel { get { return new MsgButton(MsgButtonType.CANCEL); } }
        public static MsgButton Empty { get { return new MsgButton(MsgButtonType.NONE); } }

        public MsgButtonType Type { get; set; }

        public String Link { get; set; }


        public void Work()
        {
            // Only BUY, KEFU, PROFILE and HTTP do anything here. For every other type the click
            // just closes the dialog through the command. BUY appends WebApi.RequestWebPostfix()
            // to the recharge URL.
            switch (Type) {
                case MsgButtonType.BUY: SystemHelper.OpenStaticLink(UrlToken.Recharge + WebApi.RequestWebPostfix()); break;
                case MsgButtonType.KEFU: SystemHelper.OpenStaticLink(UrlToken.OnlineService); break;
                case MsgButtonType.PROFILE: Messenger.Default.Send<Object>(null, MessengerToken.JumpProfile); break;
                case MsgButtonType.HTTP:SystemHelper.OpenStaticLink(Link);break;
            }
            
        }

        public MsgButton(MsgButtonType type, String content = null, String link = null) {
            Type = type;
            Content = content;
            Link = link;
            // NONE is hidden and reports NONE. YES and CANCEL are visible with their own result
            // and caption. A passed content overrides the default caption in every case.
            switch (Type) {
                case MsgButtonType.NONE:
                    Visible = System.Windows.Visibility.Hidden;
                    Result = MsgBoxResult.NONE;
                    Content = content ?? ResourceUiText.MB_BTN_NONE;
                    break;
                case MsgButtonType.YES:
                    Visible = System.Windows.Visibility.Visible;
                    Result = MsgBoxResult.YES;
                    Content = content ?? ResourceUiText.MB_BTN_YES;
                    break;
                case MsgButtonType.CANCEL:
                    Visible = System.Windows.Visibility.Visible;
                    Result = MsgBoxResult.CANCEL;
                    Content =content ?? ResourceUiText.MB_BTN_CANCEL;
                    break;
                // Any other type, such as BUY or HTTP, is shown like a Yes button and reports YES.
                default:
                    Visible = System.Windows.Visibility.Visible;
                    Result = MsgBoxResult.YES;
                    Content = content ?? ResourceUiText.MB_BTN_YES;
                    break;
            }
        }

        public MsgButton(String action, String content = null, String link = null) {
            try{
                Content = content;
                Link = link;
                Visible = System.Windows.Visibility.Visible;
                // Buttons built from a server action report CLOSE whatever type the action maps
                // to.
                Result = MsgBoxResult.CLOSE;

                if (action.EndsWith("buy")) { Type = MsgButtonType.BUY; }
                else if (action.EndsWith("customer_service")) { Type = MsgButtonType.KEFU; }
                else if (action.EndsWith("profile")) { Type = MsgButtonType.PROFILE; }
                else if (action == "http://") { Type = MsgButtonType.HTTP; }
                else { Type = MsgButtonType.CLOSE; }

                
            }
            catch { }

        }
    }
}
