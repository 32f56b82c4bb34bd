/*
 * Fetches intraday spark-line data for sets of stock codes and returns it as a dictionary keyed by
 * the code each response item reports. Codes are sent ten per GET request in turn, and results
 * build up across those batches. A batch that fails for any reason other than cancellation or
 * disposal is skipped, so the result can be missing codes. Single-code and pooled lookups both
 * rest on this batch method; the pooled path goes through a SparkLineRequestQueue that was given
 * the batch method as its fetch delegate.
 */
using POST.DataSources.ApiResponses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class IntradaySparkLineClient : IDisposable
    {
        public const string URL = "https://data.brokerage.example/mobilex/v1/chart/spark10min";

        private readonly HttpClient _httpClient;
        private static Lazy<IntradaySparkLineClient> _singletonFactory = new Lazy<IntradaySparkLineClient>(() => { return new IntradaySparkLineClient(); });
        private readonly SparkLineRequestQueue<IntradaySparkLineData> _requestQueue;
        #region IDisposable Support
        private bool disposedValue;
        #endregion

        public static IntradaySparkLineClient Default => _singletonFactory.Value;

        public IntradaySparkLineClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
            // The queue receives this instance's batch method, so pooled requests end up calling
            // GetSparkLinesAsync on the same HttpClient.
            _requestQueue = new SparkLineRequestQueue<IntradaySparkLineData>(GetSparkLinesAsync);
        }

        /// <summary>
        /// An empty set sends no request and returns an empty dictionary. Because the input is a
        /// set, no code is requested twice.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, IntradaySparkLineData>> GetSparkLinesAsync(
            ISet<string> stockCodes,
            CancellationToken cancellationToken)
        {
            var sparkLineModelByStockCode = new Dictionary<string, IntradaySparkLineData>();
            var stockCodeQueue = new Queue<string>(stockCodes);

            while (stockCodeQueue.Any())
            {
                var batchStockCodes = new List<string>();

                // Takes up to ten codes per request. For example, 23 codes become batches of 10,
                // 10 and 3, which is three requests in a row.
                while (batchStockCodes.Count < 10 && stockCodeQueue.Any())
                {
                    batchStockCodes.Add(stockCodeQueue.Dequeue());
                }

                // Produces URL + "?code=A,B,C". The codes are joined as given, without URL
                // escaping.
                var url = URL + "?code=" + String.Join(",", batchStockCodes);

                using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    try
                    {
                        using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                        {
                            var content = await httpResponse.Content.ReadAsStringAsync();
                            var resultArr = Newtonsoft.Json.JsonConvert.DeserializeObject<IntradaySparkLineData[]>(content);
                            foreach (var result in resultArr)
                            {
                                // The first item for a stock code wins; later duplicates, in the
                                // same batch or a later one, are ignored.
                                if (!sparkLineModelByStockCode.ContainsKey(result.StockCode)) sparkLineModelByStockCode.Add(result.StockCode, result);
                            }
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
                    catch
                    {

                    }
                }
            }

            return sparkLineModelByStockCode;
        }

        /// <summary>
        /// Returns null when the response has no entry whose StockCode matches the requested string
        /// exactly, using the default case-sensitive comparison, or when that batch failed.
        /// </summary>
        public async Task<IntradaySparkLineData> GetSparkLineAsync(string stockCode, CancellationToken cancellationToken)
        {
            var result = await GetSparkLinesAsync(new HashSet<string> { stockCode }, cancellationToken);
            if (result.TryGetValue(stockCode, out var model))
            {
                return model;
            }
            return null;
        }

        /// <summary>
        /// Delegates entirely to the request queue; how requests are grouped or shared there is
        /// decided by SparkLineRequestQueue.
        /// </summary>
        public Task<IntradaySparkLineData> GetSparkLinePooledAsync(string stockCode, CancellationToken cancellationToken) =>
            _requestQueue.GetSparkLinePooledAsync(stockCode, cancellationToken);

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
