/*
 * View-model for the account and version details shown in the main window. Each property raises
 * change notification through MVVM Light's Set. Update copies values from ParamDictionary and
 * builds ShowUserinfoA from the nickname and StringHelper.MixUid of the uid. UpdateStreamLimit
 * runs on each UPDATE_TOTAL_STREAM_LIMIT message. It writes ShowUserinfoB as ShowUserinfoA
 * followed by the upload and download totals from SpeedEngineService. When StreamShow_OnOff is
 * off, Update makes ShowUserinfoB a copy of ShowUserinfoA.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.Resource;
using System;
using System.Text;

namespace GalvaTor.Main
{
    public class MainAttribute : ViewModelBase
    {

        private String _Version;
        public String Version
        {
            get { return _Version; }
            set { Set("Version", ref _Version, value); }
        }

        private String _Nickname;
        public String Nickname
        {
            get { return _Nickname; }
            set { Set("Nickname", ref _Nickname, value); }
        }

        private String _PacketType;
        public String PacketType
        {
            get { return _PacketType; }
            set { Set("PacketType", ref _PacketType, value); }
        }

        private String _ExpireDate;
        public String ExpireDate
        {
            get { return _ExpireDate; }
            set { Set("ExpireDate", ref _ExpireDate, value); }
        }

        private String _LowSpeed;
        public String LowSpeed
        {
            get { return _LowSpeed; }
            set { Set("LowSpeed", ref _LowSpeed, value); }
        }


        /// <summary>
        /// Base text without traffic. ShowUserinfoB is rebuilt from it each time, so repeated
        /// messages replace the totals instead of appending them again.
        /// </summary>
        private String _ShowUserinfoA;
        public String ShowUserinfoA
        {
            get { return _ShowUserinfoA; }
            set { Set("ShowUserinfoA", ref _ShowUserinfoA, value); }
        }

        private String _ShowUserinfoB;
        public String ShowUserinfoB
        {
            get { return _ShowUserinfoB; }
            set { Set("ShowUserinfoB", ref _ShowUserinfoB, value); }
        }

        /// <summary>
        /// 更新流量
        /// </summary>
        public void UpdateStreamLimit(Object value) {

            try{
                // Starting from ShowUserinfoA, not from the previous ShowUserinfoB, keeps older
                // totals out of the new text.
                String showString = this.ShowUserinfoA;
                Double showTotalDown = GalvaTor.SpeedEngine.SpeedEngineService.TotalDownStreamLimit;
                Double showTotalUp = GalvaTor.SpeedEngine.SpeedEngineService.TotalUpStreamLimit;

                showString += "    " + ResourceUiText.UpStreamLimit + "（";
                // Binary thresholds. For example, 500 gives "500 Byte" (cast truncates fractions),
                // 1536 gives "1.50 K", and 5242880 gives "5.00 M". At or above 1073741824 the
                // value is shown in G.
                if (showTotalUp < 1024){
                    showString += ((Int32)showTotalUp).ToString() + " Byte";
                }
                else if (showTotalUp < 1024 * 1024){
                    showString += (showTotalUp / 1024).ToString("F2") + " K";
                }
                else if (showTotalUp < 1024 * 1024 * 1024){
                    showString += (showTotalUp / (1024 * 1024)).ToString("F2") + " M";
                }
                else{
                    showString += (showTotalUp / (1024 * 1024 * 1024)).ToString("F2") + " G";
                }

                showString += "）";
                // Download uses the same thresholds and formatting as upload.
                showString += "   " + ResourceUiText.DownStreamLimit + "（";
                if (showTotalDown < 1024){
                    showString += ((Int32)showTotalDown).ToString() + " Byte";
                }
                else if (showTotalDown < 1024 * 1024){
                    showString += (showTotalDown / 1024).ToString("F2") + " K";
                }
                else if (showTotalDown < 1024 * 1024 * 1024){
                    showString += (showTotalDown / (1024 * 1024)).ToString("F2") + " M";
                }
                else{
                    showString += (showTotalDown / (1024 * 1024 * 1024)).ToString("F2") + " G";
                }
                showString += "）";

                // If anything above throws, the catch leaves ShowUserinfoB with its previous text.
                this.ShowUserinfoB = showString;
            }
            catch { }          
        }

        /// <summary>
        /// 更新一次加速器属性
        /// </summary>
        public void Update() {

            try{
                Version = ParamDictionary.GetString(EParams.client_version);
                Nickname = ParamDictionary.GetString(EParams.nick_name);
                PacketType = ParamDictionary.GetString(EParams.package_name);
                ExpireDate = ParamDictionary.GetString(EParams.expire_date);
                LowSpeed = ParamDictionary.GetString(EParams.low_speed);
                String uid = ParamDictionary.GetString(EParams.uid);

                // Produces "Nickname(…)", where the bracketed part is whatever MixUid returns for
                // the uid.
                this.ShowUserinfoA = String.Format("{0}({1})", Nickname, StringHelper.MixUid(uid));
                // When the traffic display is on, ShowUserinfoB is not touched here and keeps its
                // last text until the next UPDATE_TOTAL_STREAM_LIMIT message.
                if (!Default.Model.StreamShow_OnOff) {
                    this.ShowUserinfoB = this.ShowUserinfoA;
                }
            }
            catch { }
            
        }

        public MainAttribute()
        {
            // Update runs before registering, so ShowUserinfoA already has a value when the first
            // traffic message is handled.
            Update();
            Messenger.Default.Register<Object>(
                this, 
                MessengerToken.UPDATE_TOTAL_STREAM_LIMIT,
                UpdateStreamLimit);
        }
    }
}
