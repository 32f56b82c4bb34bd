/*
 * Sends alert-notice requests to a fixed HTTP endpoint through one HttpClient per instance. Each
 * public method builds a request object from its arguments and posts that object's ToContent text
 * to a path under URL. It then returns the response body, either as raw text or, for the notice
 * list, deserialized with Json.NET into AlertResponse. Default exposes a lazily created shared
 * instance, while the public constructor allows separate ones. Disposal cancels in-flight requests
 * and then releases the HttpClient.
 */
using POST.DataSources.AlertMessages.Requests;
using POST.DataSources.AlertMessages.Responses;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class AlertClient : IDisposable
    {
        /// <summary>
        /// Base address for every request; each method appends its own path segment ending in a
        /// slash.
        /// </summary>
        public const string URL = "http://203.0.113.10:8081/p4";

        /// <summary>
        /// Lazy defers construction until Default is first read and, in its default thread-safe
        /// mode, creates only one instance even if several threads read Default at once.
        /// </summary>
        private static readonly Lazy<AlertClient> _singletonFactory = new Lazy<AlertClient>(() => new AlertClient());
        public static AlertClient Default => _singletonFactory.Value;

        readonly HttpClient _httpClient;

        public AlertClient()
        {
            // ServerAddress is passed as the message handler, so every request sent by this
            // instance goes through it.
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<string> RegisterDeviceAsync(
            string userid,
            string firebaseid,
            string bundleid,
            CancellationToken cancellationToken)
        {
            var requestContent = new RegDeviceRequest(userid, firebaseid, bundleid);

            string geteway = $"{URL}/regdevice/";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, geteway))
            {
                // Unlike the other methods, this body is encoded with Encoding.Default rather than
                // StringContent's own default encoding.
                httpRequest.Content = new StringContent(requestContent.ToContent, Encoding.Default);

                using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                {
                    // The body is read completely into a string before the using block disposes
                    // the response.
                    return await httpResponse.Content.ReadAsStringAsync();
                }
            }
        }

        public async Task<AlertResponse> GetNoticeListAsync(
            string userid,
            CancellationToken cancellationToken)
        {
            var requestContent = new NoticeListRequest(userid);

            string geteway = $"{URL}/noticelist/";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, geteway))
            {
                httpRequest.Content = new StringContent(requestContent.ToContent);

                using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                {
                    // The whole body is read as text first and only then mapped onto AlertResponse
                    // by Json.NET.
                    return JsonConvert.DeserializeObject<AlertResponse>(await httpResponse.Content.ReadAsStringAsync());
                }
            }
        }

        public async Task<string> AddNoticeAsync(
            string userid,
            string stockid,
            string noticetype,
            string price,
            CancellationToken cancellationToken)
        {
            var requestContent = new AddNoticeRequest(userid, stockid, noticetype, price);

            string geteway = $"{URL}/addnotice/";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, geteway))
            {
                httpRequest.Content = new StringContent(requestContent.ToContent);

                using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                {
                    return await httpResponse.Content.ReadAsStringAsync();
                }
            }
        }

        public async Task<string> DeleteNoticeAsync(
            string userid,
            string noticeid,
            CancellationToken cancellationToken)
        {
            var requestContent = new DeleteNoticeRequest(userid, noticeid);

            string geteway = $"{URL}/deletenotice/";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, geteway))
            {
                httpRequest.Content = new StringContent(requestContent.ToContent);

                using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                {
                    return await httpResponse.Content.ReadAsStringAsync();
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes Dispose idempotent, so calls after the first do nothing.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Pending requests are cancelled before disposal, so callers still awaiting a
                    // send see a cancellation.
                    _httpClient.CancelPendingRequests();
                    _httpClient.Dispose();
                }

                // Set even when disposing is false, so a later call never attempts the cleanup
                // again.
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
