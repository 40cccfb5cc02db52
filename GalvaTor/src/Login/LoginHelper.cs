/*
 * Parses a login response, trying the decrypted text first and the raw text if that throws. It
 * then passes the JSON to WebService.CheckAndUpdateParams and sets islogin to "1".
 */
using GalvaTor.Log;
using GalvaTor.Web;
using static GalvaTor.Web.WebSetting;
using Newtonsoft.Json.Linq;
using System;

namespace GalvaTor.Login
{
    public class LoginHelper
    {
        public static bool ParseData(string loginResult)
        {
            JToken data = null;
            try
            {
                data = JToken.Parse(loginResult.Decrypt());            
                LOG.DEBUG(String.Format("Response Data = 【{0}】", loginResult.Decrypt()));
            }
            catch
            {
                // This fallback is not guarded, so if the raw text isn't valid JSON either, the
                // exception propagates out of ParseData.
                data = JToken.Parse(loginResult);
                LOG.DEBUG(String.Format("Response Data = 【{0}】", loginResult));
            }

            WebService.CheckAndUpdateParams(data, ResponseParams.Login);
            ParamDictionary.AddString(EParams.islogin, "1");
            // Returns true on every path that does not throw.
            return true;
        }
    }
}
