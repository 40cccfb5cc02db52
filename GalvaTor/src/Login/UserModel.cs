/*
 * Bindable login form state, loaded from ParamDictionary when constructed. The stored username and
 * password fill either the email pair or the phone pair, depending on user_type. The model then
 * listens on the default Messenger for login type and country code changes until it is finalized.
 * Setting IsAutoLogin writes the flag back to ParamDictionary and persists it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.Log;
using GalvaTor.Web;
using Newtonsoft.Json.Linq;
using System;

namespace GalvaTor.Login
{
    public class UserModel:ViewModelBase
    {
        private string _PasswordOfPhone = null;
        public string PasswordOfPhone
        {
            get { return _PasswordOfPhone; }
            // MvvmLight's Set stores the value and raises PropertyChanged only when the value
            // actually changes.
            set { Set(() => this.PasswordOfPhone, ref _PasswordOfPhone, value); }
        }

        private string _UsernameOfPhone = null;
        public string UsernameOfPhone
        {
            get { return _UsernameOfPhone; }
            set { Set(() => this.UsernameOfPhone, ref _UsernameOfPhone, value); }
        }

        private string _PasswordOfEmail = null;
        public string PasswordOfEmail
        {
            get { return _PasswordOfEmail; }
            set { Set(() => this.PasswordOfEmail, ref _PasswordOfEmail, value); }
        }

        private string _UsernameOfEmail = null;
        public string UsernameOfEmail
        {
            get { return _UsernameOfEmail; }
            set { Set(() => this.UsernameOfEmail, ref _UsernameOfEmail, value); }
        }

        public LoginType Type { get; set; }

        public string Countrycode { get; set; }

        private bool _IsAutoLogin;
        public bool IsAutoLogin
        {
            set
            {
                Set(() => this.IsAutoLogin, ref _IsAutoLogin, value);
                try
                {
                    // Runs on every assignment, even an unchanged one, so the constructor's own
                    // assignment also saves auto_login once.
                    ParamDictionary.Add(EParams.auto_login, IsAutoLogin ? "1" : "0");
                    ParamDictionary.SaveParamsToLocal(EParams.auto_login);
                }
                catch (Exception exc)
                {
                    LOG.ERROR(exc.ToString());
                }
            }
            get { return _IsAutoLogin; }
        }

        /// <summary>
        /// Type is an auto-property, so a change arriving here raises no PropertyChanged.
        /// </summary>
        private void ChangeLoginType(LoginType value)        
        {
            try
            {
                Type = value ;
                LOG.DEBUG(String.Format("登录方式设置为[ {0} ]", Type.ToString()));
            }
            catch { }
        }

        private void ChangeCountrycode(object value)
        {            
            // A null message payload throws here, and nothing catches it.
            Countrycode = value.ToString() ;
            LOG.DEBUG(String.Format("国家区号设置为[ {0} ]", value));
        }

        ~UserModel()
        {
            try
            {
                Messenger.Default.Unregister(this);
            }
            catch
            {
            }
        }

        public UserModel()
        {
            // Any user_type other than "1" means Phone. Type must be assigned first because the
            // branch below uses it to choose which credential pair to fill.
            Type = ParamDictionary.GetValue(EParams.user_type).ToString() == "1" ? LoginType.Email : LoginType.Phone;
            Countrycode = ParamDictionary.GetString(EParams.country_code);
            IsAutoLogin = ParamDictionary.GetString(EParams.auto_login) == "1";
            if (Type.Equals(LoginType.Email))
            {
                UsernameOfEmail = ParamDictionary.GetString(EParams.username);
                PasswordOfEmail = ParamDictionary.GetString(EParams.password);
            }
            else
            {
                UsernameOfPhone = ParamDictionary.GetString(EParams.username);
                PasswordOfPhone = ParamDictionary.GetString(EParams.password);
            }
            // Handlers run only for messages sent with these tokens. The finalizer removes both
            // registrations.
            Messenger.Default.Register<LoginType>(this, MessengerToken.CHANGE_LOGIN_TYPE, ChangeLoginType);
            Messenger.Default.Register<object>(this, MessengerToken.CHANGE_COUNTRY_CODE, ChangeCountrycode);
        }
    }    
}
