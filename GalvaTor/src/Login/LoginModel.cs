/*
 * View models for the login window, built on MvvmLight. LoginModel is the root: its constructor
 * creates one LoginVisiable and hands it to LoginICommand and CountrycodeModel, so all three
 * change the same visibility and button state. The classes also talk through Messenger.Default
 * tokens: the country picker sends the chosen code, commands send close and hide requests, and a
 * successful login sends LOGIN_SUCCESS. Login runs on a background task after SecurityManager
 * checks pass; credentials are copied into ParamDictionary first, and islogin becomes "1" only
 * after WebApi.Login returns.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using GalvaTor.Background;
using GalvaTor.Resource;
using GalvaTor.Utils;
using GalvaTor.Web;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalvaTor.Service;
using System.Windows.Controls;

namespace GalvaTor.Login
{
    /// <summary>
    /// One entry of the country picker; setting Code also sets ShowCode to the same value with a
    /// leading plus, so Code 86 shows +86.
    /// </summary>
    public class CountrycodeItemModel : ViewModelBase
    {
        private string _Country;
        public string Country
        {
            get { return _Country; }
            set { Set("Country", ref _Country, value); }
        }

        private string _Code;
        public string Code
        {
            get { return _Code; }
            set
            {
                Set("Code", ref _Code, value);
                // ShowCode is derived only here, so a value assigned to ShowCode directly is
                // overwritten by the next Code assignment.
                ShowCode = "+" + value;
            }
        }

        private string _ShowCode;
        public string ShowCode
        {
            get { return _ShowCode; }
            set { Set("ShowCode", ref _ShowCode, value); }
        }

        public CountrycodeItemModel() { }

        public CountrycodeItemModel(string country, string code)
        {
            Country = country;
            Code = code;

        }
    }


    /// <summary>
    /// Country code picker. It loads the list once from Data\WebCountrycode.json, filters it
    /// whenever SearchText changes and reports a choice by message; showing and hiding go through
    /// the shared LoginVisiable.
    /// </summary>
    public class CountrycodeModel : ViewModelBase
    {

        public LoginVisiable Visiables
        {
            get;
            set;
        }


        private bool _IsChecked;
        /// <summary>
        /// 是否打开国家码选择界面
        /// </summary>
        public bool IsChecked
        {
            get { return _IsChecked; }
            // True shows the picker and false hides it, so Visiables must be set before the first
            // assignment, which the constructor does.
            set
            {
                Set("IsChecked", ref _IsChecked, value);
                if (value)
                {
                    Visiables.ShowCountryCode();
                }
                else
                {
                    Visiables.HideCountryCode();
                }
            }
        }

        private string _SearchText;
        /// <summary>
        /// 国家码搜索文本
        /// </summary>
        public string SearchText
        {
            get { return _SearchText; }
            // Every assignment, including the empty string set in the constructor, rebuilds
            // CountryList from FCCList.
            set
            {
                Set("SearchText", ref _SearchText, value);
                SearchCountry();
            }
        }

        /// <summary>
        /// Keeps the FCCList entries whose country name or +code matches SearchText by
        /// StringHelper.NoLinkSubString. If the loop throws, the matches found so far are still
        /// shown.
        /// </summary>
        private void SearchCountry()
        {
            List<CountrycodeItemModel> SourceList = new List<CountrycodeItemModel>();

            try
            {
                foreach (CountrycodeItemModel Item in FCCList)
                {
                    if (StringHelper.NoLinkSubString(Item.Country, SearchText, true)
                        || StringHelper.NoLinkSubString(Item.ShowCode, SearchText, true)
                        )
                    {
                        SourceList.Add(Item);
                    }
                }
            }
            catch { }

            // A new collection is assigned rather than editing the old one, so the binding sees a
            // single property change.
            CountryList = new ObservableCollection<CountrycodeItemModel>(SourceList);
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public void Hide(object value)
        {
            // The message argument is ignored; any LOGIN_VIEW_HIDE_COUNTRY_CODE message closes the
            // picker and clears IsChecked.
            IsChecked = false;
        }


        private CountrycodeItemModel _SelectCountry;
        /// <summary>
        /// 选择国家
        /// </summary>
        public CountrycodeItemModel SelectCountry
        {
            get { return _SelectCountry; }
            set
            {
                // A null selection is ignored: the previous country stays selected and no message
                // is sent.
                if (value == null) return;

                // The message below is sent even when the same item is chosen again, because Set's
                // result is not checked.
                Set("SelectCountry", ref _SelectCountry, value);

                // 向登录界面发送选择的选择码
                Messenger.Default.Send<object>(value.Code, MessengerToken.CHANGE_COUNTRY_CODE);
            }
        }

        /// <summary>
        /// 缓存的国家码
        /// </summary>
        public List<CountrycodeItemModel> FCCList { get; set; }


        private ObservableCollection<CountrycodeItemModel> _CountryList;
        /// <summary>
        /// 显示的国家列表
        /// </summary>
        public ObservableCollection<CountrycodeItemModel> CountryList
        {
            get { return _CountryList; }
            set { Set("CountryList", ref _CountryList, value); }
        }



        /// <summary>
        /// 载入国家码
        /// </summary>
        private void LoadCountryCode()
        {
            // FCCList is replaced, not cleared. If the file is missing or cannot be parsed, the
            // outer catch leaves it empty and the picker shows no countries.
            FCCList = new List<CountrycodeItemModel>();

            try
            {
                JObject data = JObject.Parse(System.IO.File.ReadAllText(
                    Path.Combine(Environment.CurrentDirectory, "Data\\WebCountrycode.json"))
                )["data"]["list"] as JObject;


                // The data object is probed for every two-letter key from AA to ZZ (26 × 26 = 676
                // keys); keys of any other form are never read.
                for (char k1 = 'A'; k1 <= 'Z'; k1++)
                {
                    for (char k2 = 'A'; k2 <= 'Z'; k2++)
                    {
                        string key = "";
                        key += k1.ToString();
                        key += k2.ToString();

                        try
                        {
                            if (data.GetValue(key) != null)
                            {
                                JArray dataItem = data[key] as JArray;
                                // Only arrays of exactly two values are taken, read as country
                                // name then code. An entry that is not an array throws on Count
                                // and is skipped by the inner catch.
                                if (dataItem.Count == 2)
                                {
                                    CountrycodeItemModel item = new CountrycodeItemModel(dataItem[0].ToString(), dataItem[1].ToString());
                                    FCCList.Add(item);
                                }
                            }
                        }
                        catch { }

                    }
                }
            }
            catch { }

            // Sorted by country name with string.CompareTo, which uses the current culture's
            // ordering.
            FCCList.Sort(delegate(CountrycodeItemModel t1, CountrycodeItemModel t2)
               { return t1.Country.CompareTo(t2.Country); }
            );
           
            CountryList = new ObservableCollection<CountrycodeItemModel>(FCCList);
        }

        /// <summary>
        /// 加载已有的国家码
        /// </summary>
        /// <param name="code"></param>
        public void LoadDefaultCode(string code)
        {
            // Selects every item whose Code equals the given code, so with duplicate codes the
            // last match wins and each match sends a message; with no match the selection is left
            // unchanged.
            if (CountryList == null) return;

            foreach (var item in CountryList)
            {
                if (item.Code == code)
                {
                    SelectCountry = item;
                }
            }
        } // end LoadDefaultCode

        /// <summary>
        /// Order matters: Visiables before IsChecked, the list loaded before LoadDefaultCode, and
        /// SearchText set last so the first filter runs over the loaded list.
        /// </summary>
        public CountrycodeModel(LoginVisiable Visiables)
        {
            this.Visiables = Visiables;
            IsChecked = false;

            Messenger.Default.Register<object>(this, MessengerToken.LOGIN_VIEW_HIDE_COUNTRY_CODE, Hide);

            LoadCountryCode();
            // Preselecting the saved code also sends CHANGE_COUNTRY_CODE to the login view.
            LoadDefaultCode(ParamDictionary.GetString(EParams.country_code));

            SearchText = "";
        }



    }


    /// <summary>
    /// Login window commands that only switch view state, send messages or open pages; they share
    /// the LoginVisiable passed to the constructor.
    /// </summary>
    public class LoginICommand
    {
        public LoginVisiable Visiables
        {
            get;
            set;
        }


        #region 关闭窗口命令
        /// <summary>
        /// 关闭窗口命令
        /// </summary>
        public ICommand CloseCommand
        {
            get;
            set;
        }


        private void CloseCommandExcute()
        {
            // Closing is left to whoever registered for LOGIN_VIEW_CLOSE; null is sent because the
            // message has no payload.
            Messenger.Default.Send<object>(null, MessengerToken.LOGIN_VIEW_CLOSE);
        }
        #endregion

        #region 转换邮箱登陆命令

        public ICommand ChangeEmail
        {
            get;
            set;
        }

        private void ChangeEmailExcute()
        {
            // ShowEmail hides the picker itself, and the message sent next also goes to
            // CountrycodeModel.Hide, which clears IsChecked so the picker's state matches what is
            // shown.
            Visiables.ShowEmail();
            HideCountrycodeCommandExcute();
        }
        #endregion

        #region 转换手机登陆命令

        public ICommand ChangePhone { get; set; }

        private void ChangePhoneExcute()
        {
            // Same as ChangeEmailExcute for phone login; the message also clears the picker's
            // IsChecked.
            Visiables.ShowPhone();
            HideCountrycodeCommandExcute();
        }
        #endregion

        #region 隐藏国家码选择命令

        public ICommand HideCountrycodeCommand { get; set; }

        private void HideCountrycodeCommandExcute()
        {
            // Goes through the messenger rather than Visiables, so CountrycodeModel's IsChecked is
            // cleared and not only the visibility.
            Messenger.Default.Send<object>(null, MessengerToken.LOGIN_VIEW_HIDE_COUNTRY_CODE);
        }
        #endregion

        #region 转到找回密码页面命令
        public ICommand FindPasswordCommand { get; set; }

        private void FindPasswordCommandExcute()
        {
            SystemHelper.OpenStaticLink(UrlToken.FindPassword);
        }
        #endregion

        #region 转到注册页面命令
        public ICommand RegisterNow { get; set; }

        private void RegisterNowExcute()
        {
            SystemHelper.OpenStaticLink(UrlToken.Register);
        }
        #endregion


        public ICommand RemoteHlperCommand { get; set; }
        private void RemoteHlperCommandExcute()
        {
            SystemHelper.Remote();
        }


        /// <summary>
        /// Each RelayCommand is created without a can-execute predicate, so every command is always
        /// enabled.
        /// </summary>
        public LoginICommand(LoginVisiable visiables)
        {
            Visiables = visiables;

            CloseCommand = new RelayCommand(CloseCommandExcute);
            ChangeEmail = new RelayCommand(ChangeEmailExcute);
            ChangePhone = new RelayCommand(ChangePhoneExcute);
            HideCountrycodeCommand = new RelayCommand(HideCountrycodeCommandExcute);
            FindPasswordCommand = new RelayCommand(FindPasswordCommandExcute);
            RegisterNow = new RelayCommand(RegisterNowExcute);

            RemoteHlperCommand = new RelayCommand(RemoteHlperCommandExcute);

        }
    }

    /// <summary>
    /// Root view model of the login window; it owns the shared state objects and runs both normal
    /// and third-party login.
    /// </summary>
    public class LoginModel : ViewModelBase
    {
        /// <summary>
        /// Allows auto login on the first window load only.
        /// </summary>
        public bool IsFirstLogin { get; set; }
        public LoginICommand Commands { get; set; }
        public LoginUiText UiText { get; set; }
        public LoginVisiable Visiables { get; set; }
        public CountrycodeModel Countrycode { get; set; }
        public UserModel User { get; set; }

        #region 登陆按钮单击命令
        public ICommand OnLoginClickCommand
        {
            get;
            set;
        }
        /// <summary>
        /// 普通登陆
        /// </summary>
        /// <param name="value"></param>
        private void OnLoginClickCommandExcute(object value)
        {
            // 登陆进行中：按钮和回车都不再发起第二次登陆
            if (!Visiables.LoginButtonIsEnable) return;

            // When SecurityManager.OpenSpecialMode returns true, the click ends here, without
            // authentication or a login request.
            if (SecurityManager.OpenSpecialMode(User)) return;

            string loginFailedReason = string.Empty;
            // Authenticate fills loginFailedReason by ref. On failure the reason is logged and
            // shown, and the button stays usable because it has not been disabled yet.
            if (!SecurityManager.Authenticate(User,ref loginFailedReason))
            {
                LOG.DEBUG(string.Format("登陆失败,失败原因[ {0} ]",loginFailedReason));
                MsgBox.Show(loginFailedReason, ResourceUiText.MB_TTL_LOGIN_FAILED);
                return;
            }



            // Only the fields of the active login type are stored, and the country code is written
            // only for phone login.
            if (User.Type == LoginType.Phone)
            {
                ParamDictionary.Add(EParams.username, User.UsernameOfPhone);
                ParamDictionary.Add(EParams.password, User.PasswordOfPhone);
                ParamDictionary.Add(EParams.country_code, User.Countrycode);
            }
            else
            {
                ParamDictionary.Add(EParams.username, User.UsernameOfEmail);
                ParamDictionary.Add(EParams.password, User.PasswordOfEmail);
            }

            // Disabled before the task starts, so a quick second click or Enter finds a login
            // already running.
            Visiables.LoginButtonIsEnable = false;
            // Task.Factory.StartNew runs the request on the thread pool; UiText and Visiables are
            // changed from that task.
            Task.Factory.StartNew(() =>
            {
                LanguageHelper.LoadUsedLanguage();

                try
                {
                    UiText.Login = GalvaTor.Resource.ResourceUiText.SigningOn;

                    // The returned token is kept for the popup check below. If Login throws,
                    // islogin, the saved params and LOGIN_SUCCESS are all skipped.
                    JToken obj = WebApi.Login();
                    //主页面需要绘制头像和显示用户名，需要使用登录接口返回的数据更新相关参数
                    ParamDictionary.Add(EParams.user_type, User.Type == LoginType.Email ? "1" : "2");
                    // Persists the configured parameter set, including the user_type added just
                    // above if it belongs to that set; LoginVisiable reads user_type "1" as email
                    // at the next start.
                    ParamDictionary.SaveParamsToLocal(Default.UserConf.LoginSucessSaveParams);
                    // islogin "1" is what ErrorLog waits for before sending reports, and what
                    // ThirdPartyLoginCommandExcute checks after its message.
                    ParamDictionary.AddString(EParams.islogin, "1");


                    // Messenger.Default.Send calls handlers on the sending thread, so
                    // LOGIN_SUCCESS handlers run on this background task.
                    Messenger.Default.Send<object>(null, MessengerToken.LOGIN_SUCCESS);
          

                    // 检测是否有弹出最新消息
                    if (WebService.HaveNewWebPop(obj))
                    {
                        // The popup is shown on its own task after a one-second delay, with
                        // ShowUnblock, so this task can finish and the finally block can re-enable
                        // the button without waiting.
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(1000);
                            MsgBox.ShowUnblock(WebService.FetchWebPop(obj));
                        });
                    }
                }
                catch (Exception ex)
                {
                    LOG.DEBUG(ex.ToString());
                    // A WebMessageBoxException shows the popup model it carries; any other error
                    // shows its message under the login-failed title.
                    if (ex is WebMessageBoxException webPop)
                        MsgBox.Show(webPop.model); // 服务器返回的弹窗
                    else
                        MsgBox.Show(ex.Message, ResourceUiText.MB_TTL_LOGIN_FAILED);
                }
                finally
                {
                    // Runs on success and failure alike, restoring the button and its original
                    // text.
                    Visiables.LoginButtonIsEnable = true;
                    UiText.Login = GalvaTor.Resource.ResourceUiText.LOGIN_BTN_LOGIN;
                }
            });
        }

        #endregion

        #region 窗口Load命令
        public ICommand WindowLoadedCommand
        {
            get;
            set;
        }


        /// <summary>
        /// 窗口加载时触发
        /// </summary>
        private void WindowLoadedCommandExcute()
        {
            // Reset on every window load, so ErrorLog holds its entries and the third-party check
            // starts from "0" until a login succeeds.
            ParamDictionary.AddString(EParams.islogin, "0");

            NotifyIconView.Instance.Show();
            
            // Auto login runs only on the first load and only when the user enabled it; later
            // loads of the same model skip it.
            if (IsFirstLogin && User.IsAutoLogin)
            {
                // Goes through the same checks as a click, including the LoginButtonIsEnable
                // guard.
                OnLoginClickCommandExcute(null);
            }
            IsFirstLogin = false;
        }
        #endregion

        #region 第三方登陆命令


        /// <summary>
        /// 第三方登陆
        /// </summary>
        public ICommand ThirdPartyLoginCommand
        {
            get;
            set;
        }
        /// <summary>
        /// Third-party login is done by the THIRD_PARTY_LOGIN handler, which runs synchronously
        /// inside Send, so exceptions it throws reach this catch.
        /// </summary>
        private void ThirdPartyLoginCommandExcute(ThirdPartyType thirdPartyType)
        {
            try
            {
                Messenger.Default.Send<ThirdPartyType>(thirdPartyType, MessengerToken.THIRD_PARTY_LOGIN);

                // The handler of THIRD_PARTY_LOGIN is expected to set islogin; LOGIN_SUCCESS is
                // sent only when it did so.
                if (ParamDictionary.GetString(EParams.islogin) == "1")
                {
                    Messenger.Default.Send<Object>(null, MessengerToken.LOGIN_SUCCESS);
                }
            }
            catch (Exception ex)
            {
                LOG.DEBUG(ex.ToString());
                MsgBox.Show(ex.Message, "登陆失败！");
            }

        }
        #endregion


        /// <summary>
        /// Visiables is created before Commands and Countrycode because both keep a reference to
        /// it.
        /// </summary>
        public LoginModel()
        {
            IsFirstLogin = true; 

            User = new UserModel { };

            UiText = new LoginUiText { };

            Visiables = new LoginVisiable();

            Commands = new LoginICommand(Visiables);

            Countrycode = new CountrycodeModel(Visiables);

            OnLoginClickCommand = new RelayCommand<object>(OnLoginClickCommandExcute);

            WindowLoadedCommand = new RelayCommand(WindowLoadedCommandExcute);

            ThirdPartyLoginCommand = new RelayCommand<ThirdPartyType>(ThirdPartyLoginCommandExcute);

            // Enter in the view reaches the same handler as the button; the message payload is
            // ignored.
            Messenger.Default.Register<object>(this, MessengerToken.CLICK_ENTER_LOGIN, OnLoginClickCommandExcute);

            // 启动后台业务
            BackgroundManager.Instance.StartWorking();
        }


    }

    /// <summary>
    /// 登陆窗口文字说明类
    /// </summary>
    public class LoginUiText : ViewModelBase
    {

        /// <summary>
        /// Each text starts as the resource string read when the model is built; the setters notify
        /// the view, as when Login changes during sign-in.
        /// </summary>
        private string _TitleWelcomeBack = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_TITLE_WELCOME_BACK;

        public string TitleWelcomeBack
        {
            get { return _TitleWelcomeBack; }
            set { Set("TitleWelcomeBack", ref _TitleWelcomeBack, value); }
        }


        private string _TitleChangeEmail = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_TIELE_CHANGE_EMAIL;
        public string TitleChangeEmail
        {
            get { return _TitleChangeEmail; }
            set { Set("TitleChangeEmail", ref _TitleChangeEmail, value); }
        }

        private string _TitleChangePhone = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_TITLE_CHANGE_PHONE;
        public string TitleChangePhone
        {
            get { return _TitleChangePhone; }
            set { Set("TitleChangePhone", ref _TitleChangePhone, value); }
        }


        private string _WaterPhoneHint = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_WATER_PHONE_HINT;
        public string WaterPhoneHint
        {
            get { return _WaterPhoneHint; }
            set { Set("WaterPhoneHint", ref _WaterPhoneHint, value); }
        }

        private string _WaterPasswordHint = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_WATER_PASSWORD_HINT;
        public string WaterPasswordHint
        {
            get { return _WaterPasswordHint; }
            set { Set("WaterPasswordHint", ref _WaterPasswordHint, value); }
        }

        private string _WaterEmailHint = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_WATER_EMAIL_HINT;
        public string WaterEmailHint
        {
            get { return _WaterEmailHint; }
            set { Set("WaterEmailHint", ref _WaterEmailHint, value); }
        }


        private string _WaterCountrySearch = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_WATER_COUNTRY_SEARCH;
        public string WaterCountrySearch
        {
            get { return _WaterCountrySearch; }
            set { Set("WaterCountrySearch", ref _WaterCountrySearch, value); }
        }


        private string _Login = GalvaTor.Resource.ResourceUiText.LOGIN_BTN_LOGIN;
        public string Login
        {
            get { return _Login; }
            set { Set("Login", ref _Login, value); }
        }


        private string _AutoLogin = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_AUTO_LOGIN;
        public string AutoLogin
        {
            get { return _AutoLogin; }
            set { Set("AutoLogin", ref _AutoLogin, value); }
        }


        private string _FindPassword = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_FIND_PASSWORD;
        public string FindPassword
        {
            get { return _FindPassword; }
            set { Set("FindPassword", ref _FindPassword, value); }
        }


        private string _ThirdPartyLogin = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_THIRD_PARTY_LOGIN;
        public string ThirdPartyLogin
        {
            get { return _ThirdPartyLogin; }
            set { Set("ThirdPartyLogin", ref _ThirdPartyLogin, value); }
        }


        private string _RegisterNow = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_REGISTER_NOW;
        public string RegisterNow
        {
            get { return _RegisterNow; }
            set { Set("RegisterNow", ref _RegisterNow, value); }
        }


        private string _NotHaveAccount = GalvaTor.Resource.ResourceUiText.LOGIN_LAL_NOT_HAVE_ACCOUNT;
        public string NotHaveAccount
        {
            get { return _NotHaveAccount; }
            set { Set("NotHaveAccount", ref _NotHaveAccount, value); }
        }


        /// <summary>
        /// Read from ParamDictionary once, when the model is built.
        /// </summary>
        private string _Version = ParamDictionary.GetString(EParams.client_version);
        public string Version
        {
            get { return _Version; }
            set { Set("Version", ref _Version, value); }
        }

    }

    /// <summary>
    /// 登陆界面控件状态控制类
    /// </summary>
    public class LoginVisiable : ViewModelBase
    {
        /// <summary>
        /// The two titles are toggled as a pair: the one for the active type is hidden, and the one
        /// offering the other type is shown.
        /// </summary>
        private Visibility _TitleChangeEmail;
        public Visibility TitleChangeEmail
        {
            get { return _TitleChangeEmail; }
            set { Set("TitleChangeEmail", ref _TitleChangeEmail, value); }
        }

        private Visibility _TitleChangePhone;
        public Visibility TitleChangePhone
        {
            get { return _TitleChangePhone; }
            set { Set("TitleChangePhone", ref _TitleChangePhone, value); }
        }

        private Visibility _CountryCode;
        /// <summary>
        /// 国家码显隐
        /// </summary>
        public Visibility CountryCode
        {
            get { return _CountryCode; }
            set { Set("CountryCode", ref _CountryCode, value); }
        }
        private bool _LoginButtonIsEnable;

        /// <summary>
        /// 登录按钮是否可以使用
        /// true:可以使用
        /// false:不可使用
        /// </summary>
        public bool LoginButtonIsEnable
        {
            get { return _LoginButtonIsEnable; }
            set { Set("LoginButtonIsEnable", ref _LoginButtonIsEnable, value); }
        }


        public void ShowCountryCode()
        {
            CountryCode = Visibility.Visible;
        }

        public void HideCountryCode()
        {
            // Hidden keeps the picker's layout space, unlike Collapsed.
            CountryCode = Visibility.Hidden;
        }

        /// <summary>
        /// 只允许邮箱登陆
        /// </summary>
        public void ShowEmail()
        {
            TitleChangeEmail = Visibility.Hidden;
            TitleChangePhone = Visibility.Visible;
            // Also tells every CHANGE_LOGIN_TYPE listener the new type, then closes the picker.
            Messenger.Default.Send<LoginType>(LoginType.Email, MessengerToken.CHANGE_LOGIN_TYPE);
            HideCountryCode();
        }

        /// <summary>
        /// 只允许手机登陆
        /// </summary>
        public void ShowPhone()
        {
            TitleChangeEmail = Visibility.Visible;
            TitleChangePhone = Visibility.Hidden;
            Messenger.Default.Send<LoginType>(LoginType.Phone, MessengerToken.CHANGE_LOGIN_TYPE);
            HideCountryCode();
        }

        public LoginVisiable()
        {
            // 根据配置文件设置默认选中的登陆方式
            if (ParamDictionary.GetValue(EParams.user_type).ToString() == "1")
            {
                // Any user_type other than "1" selects phone login.
                ShowEmail();
            }
            else
            {
                ShowPhone();
            }
            // The button starts enabled; ShowEmail or ShowPhone above has already sent its
            // messages during construction.
            LoginButtonIsEnable = true;
        }
    }

}
