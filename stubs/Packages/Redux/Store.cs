// Stand-in for the Redux.NET package (namespace Redux): actions, reducers and an observable store.
using System;

namespace Redux
{
    public interface IAction { }

    public delegate TState Reducer<TState>(TState state, IAction action);

    public interface IStore<TState> : IObservable<TState>
    {
        IAction Dispatch(IAction action);
        TState GetState();
    }

    public class Store<TState> : IStore<TState>
    {
        private readonly object _lock = new object();
        private readonly Reducer<TState> _reducer;
        private TState _state;
        private IObserver<TState>[] _observers = new IObserver<TState>[0];

        public Store(Reducer<TState> reducer, TState initialState = default)
        {
            _reducer = reducer ?? throw new ArgumentNullException(nameof(reducer));
            _state = initialState;
        }

        // The lock is held while subscribers run, so each sees the states in dispatch order.
        // Monitor is re-entrant: a reducer or subscriber may dispatch again, here or into another store.
        public IAction Dispatch(IAction action)
        {
            lock (_lock)
            {
                var state = _state = _reducer(_state, action);
                foreach (var observer in _observers)
                    observer.OnNext(state);
            }
            return action;
        }

        // Read without the lock, so a subscriber of one store can read another that is notifying.
        public TState GetState() => _state;

        public IDisposable Subscribe(IObserver<TState> observer)
        {
            lock (_lock)
            {
                _observers = Append(_observers, observer);
                observer.OnNext(_state);
            }
            return new Subscription(this, observer);
        }

        private static IObserver<TState>[] Append(IObserver<TState>[] observers, IObserver<TState> observer)
        {
            var result = new IObserver<TState>[observers.Length + 1];
            observers.CopyTo(result, 0);
            result[observers.Length] = observer;
            return result;
        }

        private sealed class Subscription : IDisposable
        {
            private Store<TState> _store;
            private readonly IObserver<TState> _observer;

            public Subscription(Store<TState> store, IObserver<TState> observer)
            {
                _store = store;
                _observer = observer;
            }

            public void Dispose()
            {
                var store = _store;
                if (store == null)
                    return;
                _store = null;
                lock (store._lock)
                    store._observers = Array.FindAll(store._observers, o => o != _observer);
            }
        }
    }
}
