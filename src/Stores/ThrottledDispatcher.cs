/*
 * Gathers actions of one type into a buffer and passes them as one list to a delegate, which must
 * return a non-null action. The first action of a batch starts a timer. Later ones arriving within
 * the coalesce interval are only appended. A gap of at least the coalesce interval since the last
 * append, or the flush interval since the last flush, sends the batch at once. The buffer and both
 * timestamps are shared between calls and guarded by a lock on the buffer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using POST.DataSources.DataFeedMessages;
using Redux;

namespace POST.Stores
{
    public class ThrottledDispatcher<TState, TAction> where TAction : IAction
    {
        public ThrottledDispatcher(IStore<TState> store, Func<IList<TAction>, IAction> actionDispatcher, TimeSpan coalesceInterval, TimeSpan flushInterval)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
            _actionDispatcher = actionDispatcher ?? throw new ArgumentNullException(nameof(actionDispatcher));
            CoalesceInterval = coalesceInterval;
            FlushInterval = flushInterval;
            // The tolerance is half the coalesce interval; for example, 200 ms gives 100 ms.
            _coalesceTolerance = new TimeSpan(coalesceInterval.Ticks / 2);
        }
        public IStore<TState> Store { get; }
        public TimeSpan CoalesceInterval { get; }
        public TimeSpan FlushInterval { get; }
        private readonly IList<TAction> _buffer = new List<TAction>();
        private readonly Func<IList<TAction>, IAction> _actionDispatcher;
        private DateTime? _lastFlush;
        private DateTime? _lastAppend;
        private readonly TimeSpan _coalesceTolerance;

        public async void Dispatch(TAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            
            var now = DateTime.Now;

            lock (_buffer)
            {
                // First action since a flush or discard: both timestamps start now, and control
                // falls through to start the timed wait below.
                if (!_lastAppend.HasValue)
                {
                    _buffer.Add(action);
                    _lastAppend = now;
                    _lastFlush = now;
                }
                else if (now.Subtract(_lastAppend.Value) >= CoalesceInterval || now.Subtract(_lastFlush.Value) >= FlushInterval)
                {
                    _buffer.Add(action);
                    Flush(now);
                }
                else
                {
                    _buffer.Add(action);
                    _lastAppend = now;
                    return;
                }
            }

            if (DelayTask == null && _lastAppend.HasValue)
            {
                // A flush leaves _lastAppend null, so this wait is started after the first-action
                // branch. DelayTask keeps a second wait from starting while one is pending.
                if (now == _lastAppend.Value || now.Subtract(_lastAppend.Value) >= _coalesceTolerance)
                {
                    DelayTask = Task.Delay(FlushInterval);
                    await DelayTask;
                    // After the wait, the buffer is sent once input has been quiet for about the
                    // coalesce interval, allowing the tolerance, so a burst's tail is not held back.
                    while (_lastAppend.HasValue && DateTime.Now.Subtract(_lastAppend.Value).Add(_coalesceTolerance) < CoalesceInterval)
                        await Task.Delay(CoalesceInterval);
                    // The wait is over, so the next batch may start its own timer.
                    DelayTask = null;
                    lock (_buffer)
                    {
                        // Nothing is sent if a discard or an immediate flush emptied the batch in
                        // the meantime.
                        if (_lastAppend.HasValue)
                            Flush(DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Drops what arrived since the last flush, so none of it is handed on.
        /// </summary>
        public void Discard()
        {
            // _lastFlush is left as it was, so the flush interval keeps counting from the previous
            // flush.
            lock (_buffer)
            {
                _buffer.Clear();
                _lastAppend = null;
            }
        }

        /// <summary>
        /// Hands on a copy of what arrived since the last flush and empties the buffer.
        /// </summary>
        private void Flush(DateTime now)
        {
            // Callers hold the lock on _buffer. The delegate gets its own list, so clearing the
            // buffer afterwards does not change what it received.
            var dispatchedAction = _actionDispatcher(new List<TAction>(_buffer));
            _buffer.Clear();
            // A null result raises an exception after the buffer has already been emptied, so
            // those actions are not kept.
            if (dispatchedAction == null)
                throw new ArgumentNullException(nameof(dispatchedAction));
            _lastAppend = null;
            _lastFlush = now;
        }

        private Task DelayTask;
    }
}
