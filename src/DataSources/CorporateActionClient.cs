/*
 * Retrieves a stock's corporate actions as a JSON array from a fixed news endpoint and
 * deserializes them into CorporateAction objects. The stock code is upper-cased and appended to
 * the path. The Default property shares one lazily created client among callers, and disposing it
 * cancels that client's pending requests.
 */
using Newtonsoft.Json;
using POST.DataSources.ApiResponses;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class CorporateActionClient : IDisposable
    {
        public const string URL = "https://chart.example/api/v1/news/corpact";
        public static CorporateActionClient Default => _singletonFactory.Value;

        private readonly HttpClient _httpClient;
        private bool disposedValue = false;

        public CorporateActionClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<CorporateAction[]> GetCorporateActionAsync(string stockCode, CancellationToken cancellationToken)
        {
            if (stockCode == null) throw new ArgumentNullException(nameof(stockCode));

            // ToUpper uses the current culture, so for example "abc" requests ".../corpact/ABC".
            var url = $"{URL}/{stockCode.ToUpper()}";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
            {
                var result = await httpResponse.Content.ReadAsStringAsync();
                // The reply must be a JSON array. A single object or text that cannot be read
                // throws from DeserializeObject, and the exception reaches the caller.
                return JsonConvert.DeserializeObject<CorporateAction[]>(result);
            }
        }

        /// <summary>
        /// disposedValue makes repeated calls no-ops, and pending requests are cancelled before the
        /// HttpClient is disposed.
        /// </summary>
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

        /// <summary>
        /// Lazy builds the client on the first read of Default, thread-safely, so all users of
        /// Default share one HttpClient.
        /// </summary>
        private static readonly Lazy<CorporateActionClient> _singletonFactory =
            new Lazy<CorporateActionClient>(() => new CorporateActionClient());

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
