/*
 * Posts a stock note request for one stock id and parses the JSON reply into a RemarksResponse.
 * The request body is whatever RemarksRequest.ToContent produces, sent as plain string content.
 * There is no error handling: network failures, bad JSON and cancellation all reach the caller.
 * Instances share the same lazy Default and dispose pattern as the other clients.
 */
using POST.DataSources.RemarksMessages.Requests;
using POST.DataSources.RemarksMessages.Responses;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class RemarksClient : IDisposable
    {
        public const string URL = "http://203.0.113.10:8081/p4/stocknote/";

        private readonly HttpClient _httpClient;
        private static Lazy<RemarksClient> _singletonFactory = new Lazy<RemarksClient>(() => { return new RemarksClient(); });
        #region IDisposable Support
        private bool disposedValue;
        #endregion

        public static RemarksClient Default => _singletonFactory.Value;

        public RemarksClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<RemarksResponse> GetRemarksAsync(
            string stockId,
            System.Threading.CancellationToken cancellationToken)
        {
            var remarksRequest = new RemarksRequest(stockId);

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, URL))
            {
                // StringContent built from only a string is sent as UTF-8 with a text/plain
                // content type.
                httpRequest.Content = new StringContent(remarksRequest.ToContent);

                using (var httpResponse = await this._httpClient.SendAsync(httpRequest, cancellationToken))
                {
                    string content = await httpResponse.Content.ReadAsStringAsync();
                    // The status code is not checked, so an error body is parsed as a
                    // RemarksResponse too, which may throw or give a mostly empty object.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<RemarksResponse>(content);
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
                    _httpClient.CancelPendingRequests();
                    _httpClient.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
