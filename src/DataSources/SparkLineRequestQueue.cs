/*
 * Batches spark line lookups. Each caller joins the newest open pool, which gathers distinct codes
 * until 500 ms pass or ten codes are in. The pool is then removed from the queue and sends one
 * fetch for its whole set. Every caller of that pool awaits the same result and picks out its own
 * code. All pool state is guarded by a lock on the queue's list, which both the callers and the
 * pool's timer take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    /// <summary>
    /// The pooled requests of a spark line client: the codes asked for within 500 ms, up to ten, go in one request.
    /// </summary>
    internal class SparkLineRequestQueue<TSparkLineData> where TSparkLineData : class
    {
        private readonly Func<ISet<string>, CancellationToken, Task<IReadOnlyDictionary<string, TSparkLineData>>> _getSparkLinesAsync;
        /// <summary>
        /// Holds pools not yet commenced; Commence removes a pool, so normally only the last entry
        /// is open. It is also the lock for all pool state.
        /// </summary>
        private readonly List<RequestPool> _requestQueue = new List<RequestPool>();

        public SparkLineRequestQueue(Func<ISet<string>, CancellationToken, Task<IReadOnlyDictionary<string, TSparkLineData>>> getSparkLinesAsync)
        {
            _getSparkLinesAsync = getSparkLinesAsync;
        }

        public async Task<TSparkLineData> GetSparkLinePooledAsync(string stockCode, CancellationToken cancellationToken)
        {
            RequestPool requestPool;
            Task<TSparkLineData> request;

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

                // Joining under the lock works because Monitor locks are reentrant:
                // GetSparkLineAsync and Commence take the same lock again on this thread before
                // the first await.
                request = requestPool.GetSparkLineAsync(stockCode, cancellationToken);
            }

            return await request;
        }

        private class RequestPool
        {
            private readonly SparkLineRequestQueue<TSparkLineData> _queue;
            private readonly ISet<string> _stockCodes;
            private readonly CancellationTokenSource _commencementTrigger;
            private readonly TaskCompletionSource<ISet<string>> _commencementSource;
            private TaskCompletionSource<IReadOnlyDictionary<string, TSparkLineData>> _completionSource;
            public bool Commenced { get; private set; }

            public RequestPool(SparkLineRequestQueue<TSparkLineData> queue, string stockCode)
            {
                _queue = queue ?? throw new ArgumentNullException(nameof(queue));

                if (stockCode == null) throw new ArgumentNullException(nameof(stockCode));
                _stockCodes = new HashSet<string>
                    {
                        stockCode
                    };

                _commencementSource = new TaskCompletionSource<ISet<string>>();

                Commenced = false;
                _commencementTrigger = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
                // When 500 ms pass, the token fires and runs Commence on a timer thread, unless
                // ten codes have already commenced the pool.
                _commencementTrigger.Token.Register(Commence);
            }

            public async Task<TSparkLineData> GetSparkLineAsync(string stockCode, CancellationToken cancellationToken)
            {
                lock (_queue._requestQueue)
                {
                    if (Commenced)
                    {
                        throw new InvalidOperationException("This RequestPool is already locked.");
                    }

                    bool added = _stockCodes.Add(stockCode);

                    // Only a newly added code counts: with nine distinct codes in, a tenth
                    // commences the pool at once, while a repeat of one of the nine does not.
                    if (added && _stockCodes.Count >= 10)
                    {
                        Commence();
                    }
                }

                var stockCodes = await _commencementSource.Task;

                // Only the first caller to get here sends the pool's request. It is not tied to that
                // caller's token, so one caller cancelling does not cancel the others.
                if (Interlocked.CompareExchange(ref _completionSource, new TaskCompletionSource<IReadOnlyDictionary<string, TSparkLineData>>(), null) == null)
                {
                    try
                    {
                        _completionSource.SetResult(await _queue._getSparkLinesAsync(stockCodes, CancellationToken.None));
                    }
                    catch (Exception ex)
                    {
                        // A failed fetch is stored, so every caller of the pool rethrows the same
                        // exception at the await below.
                        _completionSource.SetException(ex);
                    }
                }

                var completion = await _completionSource.Task;
                // Cancellation is checked only after the batch ends, so a cancelled caller still
                // waits for the shared result before throwing.
                cancellationToken.ThrowIfCancellationRequested();
                if (completion.TryGetValue(stockCode, out var model))
                {
                    return model;
                }

                // A code that the fetch result lacks yields null rather than an exception.
                return null;
            }

            private void Commence()
            {
                lock (_queue._requestQueue)
                {
                    // The flag makes Commence run once even when both the timer and the tenth code
                    // trigger it; removing the pool sends later callers to a new one.
                    if (!Commenced)
                    {
                        Commenced = true;
                        _queue._requestQueue.Remove(this);
                        _commencementTrigger.Dispose();
                        _commencementSource.SetResult(_stockCodes);
                    }
                }
            }
        }
    }
}
