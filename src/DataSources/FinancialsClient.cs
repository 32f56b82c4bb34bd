/*
 * Fetches a financial report for one stock code and turns the JSON body into a Financials object.
 * The comparison period becomes a path segment, and the code follows it in the URL. Failures are
 * sorted: cancellation and malformed JSON reach the caller, a disposed client shows up as a
 * cancellation, and any other failure gives null. Like the other clients, it shares one HttpClient
 * per instance, with a lazily built process-wide instance in Default.
 */
using POST.DataSources.ApiResponses;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class FinancialsClient : IDisposable
    {
        public const string URL = "https://data.brokerage.example/api/v1/finance/newFR";

        private readonly HttpClient _httpClient;
        private static Lazy<FinancialsClient> _singletonFactory = new Lazy<FinancialsClient>(() => { return new FinancialsClient(); });
        #region IDisposable Support
        private bool disposedValue;
        #endregion

        public static FinancialsClient Default => _singletonFactory.Value;

        public FinancialsClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        /// <summary>
        /// Takes a stock code, which must not be null, and a comparison. It returns the parsed
        /// report, or null when the request fails in a way that is not cancellation or malformed
        /// JSON.
        /// </summary>
        public async Task<Financials> GetFinancialsAsync(
            string stockCode, 
            FinancialsComparison comparison,
            System.Threading.CancellationToken cancellationToken)
        {
            if (stockCode == null)
            {
                throw new ArgumentNullException(nameof(stockCode));
            }

            string mode;
            // Maps each supported period to its path token, so Q2 gives "6m" and MRQ gives "auto".
            // Any other enum value, including an undefined cast integer, throws before any request
            // is made.
            switch (comparison)
            {
                case FinancialsComparison.Q1:
                    mode = "3m";
                    break;
                case FinancialsComparison.Q2:
                    mode = "6m";
                    break;
                case FinancialsComparison.Q3:
                    mode = "9m";
                    break;
                case FinancialsComparison.Q4:
                    mode = "12m";
                    break;
                case FinancialsComparison.MRQ:
                    mode = "auto";
                    break;
                case FinancialsComparison.Quarterly:
                    mode = "every";
                    break;
                default:
                    throw new ArgumentException($"Unsupported comparison: {comparison}.", nameof(comparison));
            }

            // For example, Quarterly with code "ABC" gives URL + "/every/ABC". The code is
            // inserted as given, without escaping.
            var url = $"{URL}/{mode}/{stockCode}";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            {
                try
                {
                    using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                    {
                        var content = await httpResponse.Content.ReadAsStringAsync();
                        // The status code is not checked, so an error body is parsed the same way.
                        // A body of "null" yields a null result.
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<Financials>(content);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    throw new OperationCanceledException();
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    throw;
                }
                catch (Exception)
                {
                    return null;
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
