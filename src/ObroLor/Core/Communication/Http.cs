/*
 * Sends JSON POST, JSON GET and raw stream GET requests, each on a new HttpClient built from
 * GetClientHandler, with a timeout clamped by SetTimeout and a bearer header when a token is
 * given. Every call logs its request and response lines under the HTTP label, tagged with one Guid
 * so the pair can be matched. Errors during the exchange are caught and logged, and the method
 * returns null. Only the POST retries, and only once.
 */
using CsvHelper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;

namespace ObroLor.Core.Communication
{
    public class Http
    {
        /// <summary>
        /// Async POST Json request & response
        /// </summary>
        /// <param name="url"></param>
        /// <param name="request"></param>
        /// <param name="bearerToken"></param>
        /// <param name="timeOutSeconds"></param>
        /// <returns></returns>
        public virtual async Task<RESPONSE?> PostJsonAsync<REQUEST, RESPONSE>(string url, REQUEST request, string bearerToken = "", short timeOutSeconds = 10)
          where REQUEST : class
          where RESPONSE : class
        {
            // Stays null if both attempts fail, and that null is what the caller receives.
            RESPONSE? response = null;
            // One id per call, shared by the request and response log lines so they can be paired.
            Guid guid = Guid.NewGuid();
            // A new client and handler for each call; disposing the client at the end of the block
            // also releases its handler.
            using (HttpClient httpClient = new HttpClient(GetClientHandler()))
            {
                //=== set timeout
                httpClient.Timeout = TimeSpan.FromSeconds(SetTimeout(timeOutSeconds));
                // This runs outside the try, so an empty or relative url makes the Uri constructor
                // throw to the caller instead of returning null.
                httpClient.BaseAddress = new Uri(url ?? "");

                // === add bearer token
                if (!string.IsNullOrEmpty(bearerToken))
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearerToken ?? "");

                // Counts failed attempts, so at most two posts are sent: a first failure sets 1
                // and loops again, and a second sets 2 and passes the check below.
                int retryCount = 0;
                while (true)
                {
                    // Yields before every attempt, including the first.
                    await Task.Delay(1);

                    //=== expand function
                    try
                    {
                        LogXnet.WriteLine($"[POST] Request({guid})::{url}" + Environment.NewLine + (request == null ? null : JsonUtils.ToJson(request)), LogXLabel.HTTP);
                        var requestTime = DateTime.Now;
                        HttpResponseMessage retval = await httpClient.PostAsJsonAsync<REQUEST>(url, request);
                        // The body is parsed whatever the status code; a body that is not RESPONSE
                        // JSON throws and counts as a failed attempt.
                        response = await retval.Content.ReadFromJsonAsync<RESPONSE>();
                        LogXnet.WriteLine($"[POST] Rseponse({guid}) ({(DateTime.Now - requestTime).TotalSeconds} sec)::{url}" + Environment.NewLine + (response == null ? null : JsonUtils.ToJson(response)), LogXLabel.HTTP);
                        // A successful exchange leaves the loop at once and never reaches the
                        // retry check.
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        LogXnet.WriteLine(ex);
                        retryCount++;
                    }

                    if (retryCount > 1)
                        break;
                }
            }
            return response;
        }


        /// <summary>
        /// Async GET Json response
        /// </summary>
        /// <param name="url"></param>
        /// <param name="bearerToken"></param>
        /// <param name="timeOutSeconds"></param>
        /// <returns></returns>
        public virtual async Task<RESPONSE?> GetJsonAsync<RESPONSE>(string url, string bearerToken = "", short timeOutSeconds = 10) where RESPONSE : class
        {
            RESPONSE? response = null;
            Guid guid = Guid.NewGuid();
            using (HttpClient httpClient = new HttpClient(GetClientHandler()))
            {
                // Unlike the POST, setup is inside the try, so a bad url is logged and gives null.
                try
                {
                    //=== set timeout
                    httpClient.Timeout = TimeSpan.FromSeconds(SetTimeout(timeOutSeconds));
                    httpClient.BaseAddress = new Uri(url ?? "");

                    // === add bearer token
                    if (!string.IsNullOrEmpty(bearerToken))
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearerToken ?? "");

                    //=== expand function
                    LogXnet.WriteLine($"[GET] Request({guid})::{url}", LogXLabel.HTTP);
                    var requestTime = DateTime.Now;
                    // GetFromJsonAsync throws on a non-success status, so such replies are logged
                    // by the catch and give null; there is no retry.
                    response = await httpClient.GetFromJsonAsync<RESPONSE>(url);
                    LogXnet.WriteLine($"[GET] Rseponse({guid}) ({(DateTime.Now - requestTime).TotalSeconds} sec)::{url}", LogXLabel.HTTP);
                }
                catch (System.Exception ex)
                {
                    LogXnet.WriteLine(ex);
                }
            }
            return response;
        }


        /// <summary>
        /// Async GET http Stream
        /// </summary>
        /// <param name="url"></param>
        /// <param name="bearerToken"></param>
        /// <param name="timeOutSeconds"></param>
        /// <returns></returns>
        public virtual async Task<Stream?> GetStreamAsync(string url, string bearerToken = "", short timeOutSeconds = 10)
        {
            Guid guid = Guid.NewGuid();
            Stream? stream = null;
            using (HttpClient httpClient = new HttpClient(GetClientHandler()))
            {
                try
                {
                    //=== set timeout
                    httpClient.Timeout = TimeSpan.FromSeconds(SetTimeout(timeOutSeconds));
                    httpClient.BaseAddress = new Uri(url ?? "");

                    // === add bearer token
                    if (!string.IsNullOrEmpty(bearerToken))
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearerToken ?? "");

                    //=== expand function
                    LogXnet.WriteLine($"[GET] Request({guid})::{url}", LogXLabel.HTTP);
                    var requestTime = DateTime.Now;
                    var response = await httpClient.GetAsync(url);
                    // The body is read whatever the status code, so an error reply still comes
                    // back as a stream.
                    stream = await response.Content.ReadAsStreamAsync();
                    LogXnet.WriteLine($"[GET] Rseponse({guid}) ({(DateTime.Now - requestTime).TotalSeconds} sec)::{url}", LogXLabel.HTTP);
                }
                catch (System.Exception ex)
                {
                    LogXnet.WriteLine(ex);
                }
            }
            return stream;
        }


        //=== Http request handler 
        protected HttpClientHandler GetClientHandler()
        {
            // Default settings; each client gets its own instance.
            return new HttpClientHandler();
        }

        /// <summary>
        /// Clamp timeout into the allowed range
        /// </summary>
        /// <param name="timeOutSeconds"></param>
        protected short SetTimeout(short timeOutSeconds)
        {
            // Caller values are clamped to 5–30 seconds: 2 becomes 5, 60 becomes 30, and the
            // default 10 passes through unchanged.
            short min = 5;
            short max = 30;
            return Math.Clamp(timeOutSeconds, min, max);
        }
    }
}
