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
        private readonly List<RequestPool> _requestQueue = new List<RequestPool>();
        #region IDisposable Support
        private bool disposedValue;
        #endregion

        public static SparkLineClient Default => _singletonFactory.Value;

        public SparkLineClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<IReadOnlyDictionary<string, SparkLineData>> GetSparkLinesAsync(
            ISet<string> stockCodes,
            CancellationToken cancellationToken)
        {
            var sparkLineModelByStockCode = new Dictionary<string, SparkLineData>();
            var stockCodeQueue = new Queue<string>(stockCodes);

            while (stockCodeQueue.Any())
            {
                var batchStockCodes = new List<string>();

                while (batchStockCodes.Count < 10 && stockCodeQueue.Any())
                {
                    batchStockCodes.Add(stockCodeQueue.Dequeue());
                }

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

        public async Task<SparkLineData> GetSparkLineAsync(string stockCode, CancellationToken cancellationToken)
        {
            var result = await GetSparkLinesAsync(new HashSet<string> { stockCode }, cancellationToken);
            if (result.TryGetValue(stockCode, out var model))
            {
                return model;
            }
            return null;
        }

        public async Task<SparkLineData> GetSparkLinePooledAsync(string stockCode, CancellationToken cancellationToken)
        {
            RequestPool requestPool;
            Task<SparkLineData> request;

            // The pool is picked and joined under the lock that its commencement takes, so it
            // cannot commence in between.
            lock (_requestQueue)
            {
                if (_requestQueue.Count == 0 || _requestQueue.Last().Commenced)
                {
                    requestPool = new RequestPool(this, stockCode);
                    _requestQueue.Add(requestPool);
                }
                else
                {
                    requestPool = _requestQueue.Last();
                }

                request = requestPool.GetSparkLineAsync(stockCode, cancellationToken);
            }

            return await request;
        }

        private class RequestPool
        {
            private readonly SparkLineClient _client;
            private readonly ISet<string> _stockCodes;
            private readonly CancellationTokenSource _commencementTrigger;
            private readonly TaskCompletionSource<ISet<string>> _commencementSource;
            private TaskCompletionSource<IReadOnlyDictionary<string, SparkLineData>> _completionSource;
            public bool Commenced { get; private set; }

            public RequestPool(SparkLineClient client, string stockCode)
            {
                _client = client ?? throw new ArgumentNullException(nameof(client));

                if (stockCode == null) throw new ArgumentNullException(nameof(stockCode));
                _stockCodes = new HashSet<string>
                    {
                        stockCode
                    };

                _commencementSource = new TaskCompletionSource<ISet<string>>();

                Commenced = false;
                _commencementTrigger = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
                _commencementTrigger.Token.Register(Commence);
            }

            public async Task<SparkLineData> GetSparkLineAsync(string stockCode, CancellationToken cancellationToken)
            {
                lock (_client._requestQueue)
                {
                    if (Commenced)
                    {
                        throw new InvalidOperationException("This RequestPool is already locked.");
                    }

                    bool added = _stockCodes.Add(stockCode);

                    if (added && _stockCodes.Count >= 10)
                    {
                        Commence();
                    }
                }

                var stockCodes = await _commencementSource.Task;

                // Only the first caller to get here sends the pool's request. It is not tied to that
                // caller's token, so one caller cancelling does not cancel the others.
                if (Interlocked.CompareExchange(ref _completionSource, new TaskCompletionSource<IReadOnlyDictionary<string, SparkLineData>>(), null) == null)
                {
                    try
                    {
                        _completionSource.SetResult(await _client.GetSparkLinesAsync(stockCodes, CancellationToken.None));
                    }
                    catch (Exception ex)
                    {
                        _completionSource.SetException(ex);
                    }
                }

                var completion = await _completionSource.Task;
                cancellationToken.ThrowIfCancellationRequested();
                if (completion.TryGetValue(stockCode, out var model))
                {
                    return model;
                }

                return null;
            }

            private void Commence()
            {
                lock (_client._requestQueue)
                {
                    if (!Commenced)
                    {
                        Commenced = true;
                        _client._requestQueue.Remove(this);
                        _commencementTrigger.Dispose();
                        _commencementSource.SetResult(_stockCodes);
                    }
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
