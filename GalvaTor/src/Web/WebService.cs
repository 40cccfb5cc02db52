/*
 * Sends form-encoded POST requests whose whole payload is encrypted into one info field, then
 * decrypts the reply and parses it as JSON. The EParams overload builds the payload from
 * ParamDictionary and stores defaults for missing keys. CheckAndUpdateParams writes fields of a
 * code-0 reply back into that dictionary, so values learned from one call feed later requests.
 * Error codes either throw (server text, or a WebMessageBoxException holding a dialog built by
 * FetchWebPop) or are broadcast through the MVVM Light messenger. DownloadFile keeps a fetched
 * file only if its SHA-1 matches.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalvaTor;
using GalvaTor.Log;
using GalvaTor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GalvaTor.Web
{
    /// <summary>
    /// Carries a server-defined dialog model, with its buttons, out of CheckAndUpdateParams so a
    /// catcher can show that model instead of plain error text.
    /// </summary>
    class WebMessageBoxException : Exception
    {
        public WebMessageBoxException(MessageBox.MsgBoxModel model)
        {
            this.model = model;
        }
        public MessageBox.MsgBoxModel model { get; set; }
    }
    static class WebService
    {
        /// <summary>
        /// 用POST方式向web服务器发送请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="isJson"></param>
        /// <returns></returns>
        public static JToken POST(string url, string data, bool isJson = false, bool isErrorLog = false)
        {
            // Returns the parsed reply. A WebException is logged by status and rethrown, unless
            // isErrorLog is true, in which case nothing is logged and null is returned. Other
            // exceptions, such as a failed decrypt or JSON parse, always propagate.
            try
            {
                LOG.DEBUG(String.Format("Request url =【{0}】", url));
                // Any payload containing 'password=' is masked entirely in the debug log, not just
                // the password value.
                LOG.DEBUG(String.Format("Request Data =【{0}】", (data != null && data.Contains("password=")) ? "***" : data));
                // The whole payload, e.g. 'username=a&password=b', is encrypted and sent as the
                // single form field info. isJson appends the marker field encrypt-type=pc-json,
                // which the path report uses for its raw JSON payload.
                string postData = "info=" + StringHelper.Encrypt(data);
                if (isJson)
                {
                    postData += "&encrypt-type=pc-json";
                }
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Method = "POST";
                //如果需要POST数据
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("real_brand", Default.UserConf.MainProccessName);
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;
                request.AllowAutoRedirect = false;//不允许重定向 提高速度
                request.KeepAlive = true;
                request.ServicePoint.Expect100Continue = false;

                // The setting is in seconds: 10 becomes 10000 ms, which applies to both
                // GetRequestStream and GetResponse.
                request.Timeout = WebSetting.RequestTimeoutSec * 1000;
                // 出错时也关闭请求流、响应和读取器，不占着连接
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                string responseText;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    responseText = reader.ReadToEnd();
                }
                // The body is decrypted twice, once to parse and once for the log. A parse failure
                // throws past the WebException handler.
                JToken jToken = JToken.Parse(StringHelper.Decrypt(responseText));
                LOG.DEBUG(String.Format("Response Data = 【{0}】", StringHelper.Decrypt(responseText)));
                try
                {

                    // A data.feedback value starts a helper executable from the working directory
                    // with that value as its argument. If data is missing, the lookup throws and
                    // the error is swallowed, so the token is still returned.
                    if (jToken["data"]["feedback"] != null)
                    {
                        Process.Start(new ProcessStartInfo(){FileName = Path.Combine(Environment.CurrentDirectory, "Question.exe"), Arguments = jToken["data"]["feedback"].ToString(), WindowStyle = ProcessWindowStyle.Normal});
                    }
                }
                catch
                { 
                }
                return jToken;
            }
            catch (WebException exWeb)
            {
                if (!isErrorLog)
                {
                    try
                    {
                        // Each listed status maps to its own error code, and unlisted statuses
                        // fall under the unknown code. A failure inside logging is ignored so the
                        // original exception is still rethrown.
                        switch (exWeb.Status)
                        {
                            case WebExceptionStatus.NameResolutionFailure:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_NAME_RESOLUTION_FAIURE, "WIN_WEB_NAME_RESOLUTION_FAIURE:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.ConnectFailure:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_CONNECT_FAILUER, "WIN_WEB_CONNECT_FAILUER:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.ReceiveFailure:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_RECEIVE_FAILURE, "WIN_WEB_RECEIVE_FAILURE:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.SendFailure:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_SEND_FAILURE, "WIN_WEB_SEND_FAILURE:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.ProtocolError:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_PROTOCOL_ERROR, "WIN_WEB_PROTOCOL_ERROR:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.ConnectionClosed:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_CONNECTTION_CLOSED, "WIN_WEB_CONNECTTION_CLOSED:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.ServerProtocolViolation:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_SERVER_PROTOCOLVIOLATION, "WIN_WEB_SERVER_PROTOCOLVIOLATION:" + exWeb.Message);
                                break;
                            case WebExceptionStatus.Timeout:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_TIMEOUT, "WIN_WEB_TIMEOUT:" + exWeb.Message);
                                break;
                            default:
                                LOG.ERROR(ERROR_CODE.WIN_WEB_UNKNOWERROR, "WIN_WEB_UNKNOWERROR:" + exWeb.Message);
                                break;
                        }
                    }
                    catch
                    {

                    }
                    throw exWeb;
                }
                // Reached only when isErrorLog is true.
                return null;
            }
        }

        /// <summary>
        /// 用POST方式向web服务器发送请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static JToken POST(string url, EParams[] keys)
        {
            // Builds 'key=value' pairs joined by '&' in the order of keys, using the enum name as
            // the key and URL-encoding only the value. For example, client_version 1.0 and
            // language zh-CN give 'client_version=1.0&language=zh-CN'. A key missing from
            // ParamDictionary gets its default, which is stored for later calls. A key with no
            // default throws before any request is sent.
            string data = string.Empty;
            foreach (EParams p in keys)
            {
                if (!ParamDictionary.ContainParam(p))
                {
                    object defaultV = ParamDictionary.DefaultParams(p);
                    if (defaultV == null)
                    {
                        throw new Exception(String.Format("{0} 没有对应参数值", p.ToString()));
                    }
                    else
                    {
                        LOG.DEBUG(String.Format("{0} 使用默认值 {1}", p.ToString(), defaultV.ToString()));
                        ParamDictionary.Add(p, defaultV);
                    }
                }
                if (!string.IsNullOrWhiteSpace(data))
                {
                    data += "&";
                }
                data += p.ToString() + "=" + HttpUtility.UrlEncode(ParamDictionary.GetValue(p).ToString());
            }
            return WebService.POST(url, data);
        }
        /// <summary>
        /// Convert The Web JToken 
        /// </summary>
        /// <param name="jToken"></param>
        /// <param name="keys"></param>
        public static void CheckAndUpdateParams(JToken jToken,EParams[] keys)
        {
            // Checks the reply envelope and acts on its code. Codes -1, 102 and 1 always throw.
            // Code 101 sends a message to subscribers on a background task and returns without
            // updating. Code 0 copies each listed data field into ParamDictionary. Any other code
            // returns with no update. A missing data or code field throws before the code is read.
            if (jToken["data"] == null)
            {
                LOG.ERROR(ERROR_CODE.WIN_WEB_RETURN_VALUE_ERROR, "Web 返回值异常 【data】 不能为空");
                throw new Exception("Web 返回值异常 【data】 不能为空");
            }
            if (jToken["code"] == null)
            {
                LOG.ERROR(ERROR_CODE.WIN_WEB_RETURN_VALUE_ERROR, "Web 返回值异常 【code】 不能为空");
                throw new Exception("Web 返回值异常 【code】 不能为空");
            }

            try
            {
                // Non-zero codes are logged with the info text. The catch also covers a missing
                // info field, whose ToString would otherwise throw.
                if (jToken.Value<int>("code") != 0)
                {
                    LOG.ERROR(ERROR_CODE.WIN_WEB_RESV_CODE_NOT_ZERO, "接收到的数据是:" + jToken["info"].ToString());
                }
            }
            catch
            { 
            }
            
            // Precedence for these codes: a full dialog with buttons becomes a
            // WebMessageBoxException, then pop_content when pop is 1, then info, then a generic
            // message.
            if (jToken.Value<int>("code") == -1 || jToken.Value<int>("code") == 102 || jToken.Value<int>("code") == 1)
            {
                //有信息弹出
                if (WebService.HaveNewWebPop(jToken))
                {
                    throw new WebMessageBoxException(WebService.FetchWebPop(jToken));
                }
                if (jToken["data"]["pop"] != null && jToken["data"].Value<int>("pop") == 1 && jToken["data"]["pop_content"] != null)
                {
                    throw new Exception(jToken["data"]["pop_content"].ToString());
                }
                if (jToken["info"] != null)
                {
                    throw new Exception(jToken["info"].ToString());
                }
                throw new Exception("Web 返回值异常 ！");
            }
            if (jToken.Value<int>("code") == 101)
            {
                string message = "";
                if (jToken["data"]["pop"] != null && jToken["data"].Value<int>("pop") == 1 && jToken["data"]["pop_content"] != null)
                {
                    message = jToken["data"]["pop_content"].ToString();
                }
                else if (jToken["info"] != null)
                {
                    message = jToken["info"].ToString();
                }
                else
                {
                    message = "您的账户发生异常，请及时修改密码";
                }
                // The message is sent on a pool thread, so this method returns at once and
                // receivers registered under CONTROL_CODE_101 run off the calling thread.
                Task.Factory.StartNew(() => {
                    Messenger.Default.Send<string>(message, MessengerToken.CONTROL_CODE_101);
                });
                return;
            }

            if (jToken["data"] != null && jToken["code"] != null && jToken.Value<int>("code") == 0)
            {

                // Keys are handled in order. The first key missing from data throws, and keys
                // before it keep the values already written.
                foreach (EParams p in keys)
                {
                    string keyName = p.ToString();
                    if (jToken["data"][keyName] != null) //报文里不为空
                    {
                        object value = jToken["data"].Value<object>(keyName);
                        if (ParamDictionary.ContainParam(p))
                        {
                            // Both branches store the value the same way; they differ only in the
                            // debug text.
                            LOG.DEBUG(String.Format("Param 【{0}】 Update From 【{1}】 => To 【{2}】", keyName, ParamDictionary.GetValue(p), value));
                            ParamDictionary.Add(p, value);
                        }
                        else
                        {
                            LOG.DEBUG(String.Format("New Param key=【{0}】 Value=【{1}】", keyName, value));
                            ParamDictionary.Add(p, value);

                        }
                    }
                    else
                    {
                        LOG.ERROR(ERROR_CODE.WIN_WEB_RETURN_VALUE_ERROR, string.Format("Web 返回值异常 【{0}】 不能为空", p));
                        throw new Exception(string.Format("Web 返回值异常 【{0}】 不能为空", p));
                    }
                }
            }
        }

        /// <summary>
        /// 下载文件，下载内容的SHA-1与sha1一致时才保存到path
        /// </summary>
        /// <returns>是否已保存</returns>
        public static bool DownloadFile(string url, string path, string sha1)
        {
            // Downloads to path plus '.download', so 'app.exe' is fetched as 'app.exe.download',
            // and an existing file at path is replaced only after the hash matches. The comparison
            // ignores letter case. The temporary file is deleted whatever the outcome, including
            // after a successful copy.
            string tempFile = path + ".download";
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, tempFile);
                }
                if (!String.Equals(MySha1.MySha1File(tempFile), sha1, StringComparison.OrdinalIgnoreCase))
                {
                    LOG.ERROR(String.Format("文件 {0} SHA1校验失败", url));
                    return false;
                }
                File.Copy(tempFile, path, true);
                return true;
            }
            catch (Exception ex)
            {
                LOG.ERROR(String.Format("文件 {0} 下载失败：{1}", url, ex.Message));
                return false;
            }
            finally
            {
                try { File.Delete(tempFile); }
                catch { }
            }
        }

        /// <summary>
        /// 返回是否有新的弹窗
        /// </summary>
        /// <param name="jToken"></param>
        /// <returns></returns>
        public static bool HaveNewWebPop(JToken jToken)
        {
            // Returns true only when data exists, data.pop is present and non-zero, and
            // data.buttons is present. A pop value that is not a number throws inside the try and
            // yields false.
            try
            {
                if (jToken["data"] == null)
                {
                    return false;
                }
                if (jToken["data"]["pop"] == null)
                {
                    return false;
                }
                if (jToken["data"].Value<int>("pop") == 0)
                {
                    return false;
                }
                if (jToken["data"]["buttons"] == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;

            }
        }
        /// <summary>
        /// 解析Web弹窗提示信息
        /// </summary>
        /// <param name="jToken"></param>
        /// <returns></returns>
        public static MessageBox.MsgBoxModel FetchWebPop(JToken jToken)
        {
            // The first buttons entry becomes button1 and each later entry replaces button2, so
            // with three entries the third wins. An entry missing action or text, or a buttons
            // value that is not an array, throws and the method returns null. Title and content
            // default to empty strings.
            if (!HaveNewWebPop(jToken))
            {
                return null;
            }
            try
            {
                JArray ja = jToken["data"]["buttons"] as JArray;
                MessageBox.MsgButton button1 = null;
                MessageBox.MsgButton button2 = null;
                foreach (JToken jt in ja)
                {
                    string action = jt["action"].ToString();
                    string text = jt["text"].ToString();
                    string url = null;
                    if (jt["url"] != null)
                    {
                        url = jt["url"].ToString();
                    }

                    if (button1 == null)
                    {
                        button1 = new MessageBox.MsgButton(action, text, url);
                    }
                    else
                    {
                        button2 = new MessageBox.MsgButton(action, text, url);
                    }
                }
                string caption = string.Empty;
                string content = string.Empty;
                if (jToken["data"]["pop_title"] != null)
                {
                    caption = jToken["data"]["pop_title"].ToString();
                }
                if (jToken["data"]["pop_content"] != null)
                {
                    content = jToken["data"]["pop_content"].ToString();
                }

                return new MessageBox.MsgBoxModel(content, caption, button1, button2, "");
            }
            catch
            {
                return null;
            }
        }

    }
}
