/*
 * Fetches one company's profile as JSON from a fixed URL and deserializes it with Newtonsoft into
 * a CompanyProfile. GetCompanyProfileAsync appends the stock code to the path exactly as given. As
 * with the other data-source clients, Default shares one lazily created instance, and disposing it
 * cancels requests still pending.
 */
using Newtonsoft.Json;
using POST.DataSources.ApiResponses;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class CompanyProfileClient : IDisposable
    {
        public const string URL = "https://chart.example/companyprofile";

        public static CompanyProfileClient Default => _singletonFactory.Value;

        private readonly HttpClient _httpClient;
        private bool disposedValue = false;

        public CompanyProfileClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<CompanyProfile> GetCompanyProfileAsync(string stockCode, CancellationToken cancellationToken)
        {
            if (stockCode == null) throw new ArgumentNullException(nameof(stockCode));

            // Unlike the corporate-action client, the code is not upper-cased, so "abc" requests
            // ".../companyprofile/abc".
            var url = $"{URL}/{stockCode}";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
            {
                var result = await httpResponse.Content.ReadAsStringAsync();
                // If the body cannot be read as a CompanyProfile, DeserializeObject throws, and
                // the exception propagates to the caller.
                return JsonConvert.DeserializeObject<CompanyProfile>(result);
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
        private static readonly Lazy<CompanyProfileClient> _singletonFactory =
            new Lazy<CompanyProfileClient>(() => new CompanyProfileClient());

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
