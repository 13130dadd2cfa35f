using IXLANO.Models.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using static IXLANO.Api.Log;

namespace IXLANO.Api
{
    /// <summary>
    /// REST client of the web service. Requests are synchronous (HttpWebRequest), so a call on the
    /// UI thread blocks it until the reply or the timeout, but never deadlocks.
    /// </summary>
    public class API
    {
        /// <summary>
        /// Milliseconds to wait for the connection and for each read of the reply.
        /// </summary>
        private const int timeout = 10000;

        #region Requests

        /// <summary>
        /// Sends body as JSON (POST when isPost, else GET) and returns the parsed reply envelope.
        /// Returns null when the server cannot be reached, times out or answers no envelope.
        /// </summary>
        public ResponseReturn sendRequest(string url, object body = null, bool isPost = false)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = isPost ? "POST" : "GET";
                request.Accept = "application/json";
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body, body.GetType()));
                    request.ContentType = "application/json";
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // An HTTP error status may still carry an envelope.
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonSerializer.Deserialize<ResponseReturn>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(sendRequest), ex, LogLeval.ERROR, true);
                return null;
            }
        }

        /// <summary>
        /// Sends one analytics event (GoogleAdsModel) to the analytics address. It runs off the
        /// calling thread, ends within the request timeout and never throws.
        /// </summary>
        public async Task googleAds(string eventName)
        {
            try
            {
                GoogleAdsModel googleAdsModel = new GoogleAdsModel(BRIVODOR.Properties.Settings.Default.UserId.ToString(), new List<Events> { new Events(eventName) });
                await Task.Run(() => sendRequest(BRIVODOR.Properties.Settings.Default.analytics, googleAdsModel, true));
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(googleAds), ex, LogLeval.ERROR, true);
            }
        }

        #endregion
    }
}
