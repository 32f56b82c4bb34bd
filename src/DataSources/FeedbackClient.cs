/*
 * Sends user feedback to a fixed endpoint as one form-encoded POST and hands back the raw response
 * body. Each call builds a fresh request from the eight fields and sends it through a shared
 * HttpClient, so the process-wide instance from Default can serve every caller. Disposing an
 * instance cancels its in-flight sends and releases the HttpClient for good.
 */
using POST.DataSources;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class FeedbackClient : IDisposable
    {
        public const string URL = "https://data.brokerage.example/mobilex/v1/util/feedback";

        private readonly HttpClient _httpClient;
        /// <summary>
        /// Lazy with its default thread-safety runs the factory at most once, even when several
        /// threads read Default at the same moment.
        /// </summary>
        private static Lazy<FeedbackClient> _singletonFactory = new Lazy<FeedbackClient>(() => { return new FeedbackClient(); });
        #region IDisposable Support
        /// <summary>
        /// Guards Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool disposedValue;
        #endregion

        public static FeedbackClient Default => _singletonFactory.Value;

        public FeedbackClient()
        {
            // The ServerAddress instance becomes the HttpClient's message handler, so every
            // request this client sends passes through it.
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<string> SendFeedbackAsync(
            string feedbackText, 
            string appVersion,
            string os, 
            string osVersion, 
            string deviceType, 
            string deviceId,
            string userId,
            string password,
            System.Threading.CancellationToken cancellationToken)
        {
            // The keys are the exact form field names the server receives; note "deviceID" and
            // "userID" differ in case from the parameter names.
            System.Collections.Generic.Dictionary<string, string> requestParams = new System.Collections.Generic.Dictionary<string, string>();
            requestParams.Add("feedbackText", feedbackText);
            requestParams.Add("appVersion", appVersion);
            requestParams.Add("os", os);
            requestParams.Add("osVersion", osVersion);
            requestParams.Add("deviceType", deviceType);
            requestParams.Add("deviceID", deviceId);
            requestParams.Add("userID", userId);
            requestParams.Add("password", password);

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, URL))
            {
                httpRequest.Content = new FormUrlEncodedContent(requestParams);

                // The status code is never checked, so an error response still returns its body as
                // a normal string; network failures and cancellation reach the caller as
                // exceptions.
                using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                {
                    return await httpResponse.Content.ReadAsStringAsync();
                }
            }
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cancelling first makes any send still being awaited end with a cancellation
                    // instead of hanging on a client that is being torn down.
                    _httpClient.CancelPendingRequests();
                    _httpClient.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// No finalizer exists, so the HttpClient is released only through this explicit call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
