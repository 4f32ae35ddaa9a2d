/*
 * Sends a JSON body by HTTP POST to a given URL and reports the outcome through a boolean plus a
 * by-reference string. Callers should check the return value before they read the text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
namespace callback_localtext
{
    class APIRequest
    {
        /// <summary>
        /// On success, responseText holds the numeric status and the body joined by an underscore,
        /// so a 200 reply with body {"ok":1} gives 200_{"ok":1}. On any exception it returns false
        /// with only the message, and that includes error statuses that GetResponse raises as
        /// WebException.
        /// </summary>
        public Boolean callApi(string url,string requestJson,ref string responseText)
        {
            /* 
                Ruturns  true and responseText will be status and response 
                Ruturns  fale and responseText is exception message
             */
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                #region Post Keldirmek
                httpWebRequest.Method = "POST";
                httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                httpWebRequest.ContentType = "application/json";
                // The length is the UTF-8 byte count rather than the character count, so non-ASCII
                // text still matches the bytes written below.
                httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(requestJson);
                // The timeout is in milliseconds, so 300000 allows five minutes.
                httpWebRequest.Timeout = 300000;
                httpWebRequest.Proxy = null;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    if (stream == null)
                        return false;
                    byte[] data = Encoding.UTF8.GetBytes(requestJson);
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                #endregion
                #region Postu gondermek
                using HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                var statusCode = (int)httpWebResponse.StatusCode;
                using StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);
                var str = streamReader.ReadToEnd();
                responseText = statusCode.ToString() + "_" + str;
                #endregion
                return true;
            }
            catch(Exception er)
            {
                responseText = er.Message;
                return false;
            }
        }
    }
}
