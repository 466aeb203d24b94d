/*
 * Sends HTTP GET, POST and PUT requests and turns failures during the send into
 * HttpResponseMessage results rather than exceptions. Get, Post and Put are thin wrappers over
 * GetInternal and PostPutInternal. These build the request, create a fresh HttpClient over a
 * ModernHttpClient native handler for that one call, send the request, and dispose the client in
 * finally. Caller cancellation, timeouts and other exceptions are logged through Track and
 * replaced by synthetic responses whose status and reason phrase tell them apart.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using Xamarin.Essentials;

namespace TrackAndMonitor.Services
{
    public abstract class BaseRestService : IBaseRestService
    {
        internal static Mutex ClientMutex = new Mutex(false);
        public DelegatingHandler HttpHandler;
        private async Task PrintRequest(HttpRequestMessage request)
        {
            request.Headers.ForEach(h =>
            {
            });
            if (request.Content != null)
            {
                await request.Content.ReadAsStringAsync();
            }
        }

        private async Task PrintResponse(HttpResponseMessage response)
        {
            response.Headers.ForEach(h =>
            {
            });
            if (response != null)
            {
                await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// timeoutSeconds is in seconds, so the default of 10000 allows about 2 hours 47 minutes,
        /// far longer than HttpClient's 100-second default.
        /// </summary>
        public async Task<HttpResponseMessage> Get(string uriString, Dictionary<string, string> nvc, CancellationToken cancellationToken = default, int timeoutSeconds = 10000, Dictionary<string, string> headerParams = null)
        {
            return await GetInternal(uriString, nvc, cancellationToken, timeoutSeconds, headerParams);
        }

        protected async Task<HttpResponseMessage> GetInternal(string uriString, Dictionary<string, string> nvc, CancellationToken cancellationToken = default, int timeoutSeconds = 10000, Dictionary<string, string> headerParams = null)
        {
            // Each nvc pair is URL-encoded and joined with '&', and the result replaces any query
            // already in uriString; e.g. {"q":"a b","t":"x&y"} gives "?q=a+b&t=x%26y". A null nvc
            // keeps uriString as given. A malformed uriString throws here, before the try, so it
            // reaches the caller instead of becoming a 500 response.
            var uriBuilder = (nvc != null) ? new UriBuilder($"{uriString}") { Query = string.Join("&", nvc.Keys.Select(key => $"{ WebUtility.UrlEncode(key)}={WebUtility.UrlEncode(nvc[key])}")) } : new UriBuilder($"{uriString}");
            var request = new HttpRequestMessage() { RequestUri = uriBuilder.Uri, Method = HttpMethod.Get };

            // A new client is made per call and disposed in finally; SendAsync's default
            // completion option buffers the body before returning, so the returned response can
            // still be read after disposal.
            var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());

            try
            {
                httpClient.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
                httpClient.DefaultRequestHeaders.Clear();

                // Every platform other than Android is reported as "IPhone".
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    request.Headers.Add("source-system", "Android");
                }
                else
                {
                    request.Headers.Add("source-system", "IPhone");
                }

                request.Headers.Add("Accept", "application/json");
                if (headerParams != null)
                {
                    // Extra headers are added after the fixed ones; a name that HttpRequestHeaders
                    // refuses, such as the content header Content-Type, throws inside the try and
                    // so comes back as the 500 response.
                    foreach (KeyValuePair<string, string> header in headerParams)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                var response = await httpClient.SendAsync(request, cancellationToken);

                return response;
            }
            catch (OperationCanceledException opx) when (cancellationToken.IsCancellationRequested)
            {
                // Cancellation by the caller's token is reported as status 100 with reason
                // "HttpRequestCancelled", so callers tell it apart by that phrase rather than by an
                // exception.
                var httpResponse = new HttpResponseMessage(HttpStatusCode.Continue) { ReasonPhrase = "HttpRequestCancelled" };
                // The filter checks the caller's token, so a cancellation caused by the client's
                // own Timeout skips this clause and falls to the next one; the order of these two
                // clauses is what separates the two cases.
                opx.Track("HTTP METHOD : GET; HTTP URI : " + uriBuilder.Uri.ToString() + "; OperationCanceledException EXCEPTION : " + opx.Message);
                return httpResponse;
            }
            catch (Exception tiex) when (tiex is TimeoutException || tiex is OperationCanceledException)
            {
                // A TimeoutException, or the client's own cancellation when its Timeout passes,
                // maps to 408.
                var httpResponse = new HttpResponseMessage(HttpStatusCode.RequestTimeout) { ReasonPhrase = "HttpRequestTimeout" };
                tiex.Track("HTTP METHOD : GET; HTTP URI : " + uriBuilder.Uri.ToString() + "; TimeoutException EXCEPTION : " + tiex.Message);
                return httpResponse;
            }
            catch (Exception exception)
            {
                // Any other exception from adding headers or sending, such as a network failure,
                // becomes status 500 with reason "HttpInternalServerError", so callers never see
                // it thrown.
                var httpResponse = new HttpResponseMessage(HttpStatusCode.InternalServerError) { ReasonPhrase = "HttpInternalServerError" };
                exception.Track("HTTP METHOD : GET; HTTP URI : " + uriBuilder.Uri.ToString() + "; RESPONSE EXCEPTION : " + exception.Message);
                return httpResponse;
            }
            finally
            {
                httpClient?.Dispose();
            }

        }

        /// <summary>
        /// Post and Put differ only in the putMethod flag they pass to PostPutInternal.
        /// </summary>
        public async Task<HttpResponseMessage> Post(string uriString, object itemToPost, CancellationToken cancellationToken = default, int timeoutSeconds = 10000)
        {
            return await PostPutInternal(uriString, itemToPost, cancellationToken, timeoutSeconds, false);
        }

        public async Task<HttpResponseMessage> Put(string uriString, object itemToPost, CancellationToken cancellationToken = default, int timeoutSeconds = 10000, bool useOkapiAuth = true)
        {
            return await PostPutInternal(uriString, itemToPost, cancellationToken, timeoutSeconds, true);
        }

        protected async Task<HttpResponseMessage> PostPutInternal(string uriString, object itemToPost, CancellationToken cancellationToken = default, int timeoutSeconds = 10000, bool putMethod = false)
        {
            var uriBuilder = new UriBuilder($"{uriString}");
            // itemToPost is serialized with Newtonsoft's default settings, so null becomes the
            // JSON text "null". This step runs outside the try, as does the UriBuilder above, so
            // its exceptions reach the caller. The body is sent as UTF-8 with content type
            // application/json.
            var itemAsJson = JsonConvert.SerializeObject(itemToPost);
            var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            var httpContent = new StringContent(itemAsJson, Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage() { RequestUri = uriBuilder.Uri, Method = (putMethod) ? HttpMethod.Put : HttpMethod.Post };            

            try
            {
                // No query is added here, unlike GET, so any query parameters must already be part
                // of uriString.
                httpClient.Timeout = TimeSpan.FromSeconds((double)timeoutSeconds);
                httpClient.DefaultRequestHeaders.Clear();
                request.Headers.Add("Accept", "application/json");
                
                
                
                request.Content = httpContent;  
                await PrintRequest(request);
                var response = await httpClient.SendAsync(request, cancellationToken); 
                await PrintResponse(response);
                return response;
               
            }
            catch (OperationCanceledException opx) when (cancellationToken.IsCancellationRequested)
            {
                // The caller's cancellation, a timeout and any other exception map to the same
                // statuses and reason phrases as in GetInternal.
                var httpResponse = new HttpResponseMessage(HttpStatusCode.Continue) { ReasonPhrase = "HttpRequestCancelled" };
                opx.Track("HTTP METHOD : POST; HTTP URI : " + uriString + "; OperationCanceledException EXCEPTION : " + opx.Message);
                return httpResponse;
            }
            catch (Exception tiex) when (tiex is TimeoutException || tiex is OperationCanceledException)
            {
                var httpResponse = new HttpResponseMessage(HttpStatusCode.RequestTimeout) { ReasonPhrase = "HttpRequestTimeout" };
                tiex.Track("HTTP METHOD : POST; HTTP URI : " + uriString + "; TimeoutException EXCEPTION : " + tiex.Message);
                return httpResponse;
            }
            catch (Exception exception)
            {
                var httpResponse = new HttpResponseMessage(HttpStatusCode.InternalServerError) { ReasonPhrase = "HttpInternalServerError" };
                exception.Track("HTTP METHOD : POST; HTTP URI : " + uriString + "; RESPONSE EXCEPTION : " + exception.Message);
                return httpResponse;
            }
            finally
            {
                httpClient?.Dispose();                
            }
        
        }
    }

}
