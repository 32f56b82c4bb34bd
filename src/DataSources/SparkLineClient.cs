/*
 * Fetches spark-line data for sets of stock codes from the chart service and returns it as a
 * dictionary keyed by the code each response item reports. Codes go out ten per GET request, one
 * batch after another, and every batch adds to the same dictionary. Batches that fail for reasons
 * other than cancellation or disposal are dropped without notice, so results may be partial.
 * Single-code lookups and the pooled path through SparkLineRequestQueue both depend on the batch
 * method.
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
    public class SparkLineClient : IDisposable
    {
        public const string URL = "http://203.0.113.20:8080/chart/sparkline";

        private readonly HttpClient _httpClient;
        private static Lazy<SparkLineClient> _singletonFactory = new Lazy<SparkLineClient>(() => { return new SparkLineClient(); });
        private readonly SparkLineRequestQueue<SparkLineData> _requestQueue;
        #region IDisposable Support
        private bool disposedValue;
        #endregion

        public static SparkLineClient Default => _singletonFactory.Value;

        public SparkLineClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
            // The queue holds this instance's batch method as its fetch delegate, so pooled
            // requests share this HttpClient.
            _requestQueue = new SparkLineRequestQueue<SparkLineData>(GetSparkLinesAsync);
        }

        /// <summary>
        /// An empty set makes no request and returns an empty dictionary; a null set throws from
        /// the Queue constructor.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, SparkLineData>> GetSparkLinesAsync(
            ISet<string> stockCodes,
            CancellationToken cancellationToken)
        {
            var sparkLineModelByStockCode = new Dictionary<string, SparkLineData>();
            var stockCodeQueue = new Queue<string>(stockCodes);

            while (stockCodeQueue.Any())
            {
                var batchStockCodes = new List<string>();

                // Batches hold at most ten codes. For example, 12 codes produce two requests, one
                // with 10 codes and one with 2.
                while (batchStockCodes.Count < 10 && stockCodeQueue.Any())
                {
                    batchStockCodes.Add(stockCodeQueue.Dequeue());
                }

                // The query is the comma-joined batch, for example "?code=A,B"; codes are not
                // escaped.
                var url = URL + "?code=" + String.Join(",", batchStockCodes);

                using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    try
                    {
                        using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                        {
                            var content = await httpResponse.Content.ReadAsStringAsync();
                            var resultEnumerable = Newtonsoft.Json.JsonConvert.DeserializeObject<SparkLineData[]>(content);
                            foreach (var result in resultEnumerable)
                            {
                                try
                                {
                                    // Add throws ArgumentException on a duplicate key and
                                    // ArgumentNullException, a subclass, on a null StockCode. Both
                                    // are caught, so the first item for a code is kept and items
                                    // without a code are skipped.
                                    sparkLineModelByStockCode.Add(result.StockCode, result);
                                }
                                catch (ArgumentException)
                                {

                                }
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
        /// Returns null when the batch failed or when no response item's StockCode exactly matches
        /// the requested code.
        /// </summary>
        public async Task<SparkLineData> GetSparkLineAsync(string stockCode, CancellationToken cancellationToken)
        {
            var result = await GetSparkLinesAsync(new HashSet<string> { stockCode }, cancellationToken);
            if (result.TryGetValue(stockCode, out var model))
            {
                return model;
            }
            return null;
        }

        /// <summary>
        /// Only forwards the call; grouping and sharing of pooled requests is up to
        /// SparkLineRequestQueue.
        /// </summary>
        public Task<SparkLineData> GetSparkLinePooledAsync(string stockCode, CancellationToken cancellationToken) =>
            _requestQueue.GetSparkLinePooledAsync(stockCode, cancellationToken);

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Pending sends are cancelled before disposal, so callers awaiting them get
                // OperationCanceledException instead of waiting on a released client.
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
