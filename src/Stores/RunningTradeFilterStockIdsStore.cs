/*
 * Manages user-defined running trade filter groups, each a named group holding stock ids, on one
 * RunningTradeFilterStockIds object supplied to the constructor. Every action mutates that object
 * through its own methods, saves it to AppSettings.CustomRunningTradeFilterStockIds and returns
 * the same instance. When a change touches the group selected in
 * Store.RunningTradeFilterGroupSelectedStore, the reducer also clears Store.RunningTrade.
 * ClearGroup clears it every time, and renaming the selected group moves the selection to the new
 * name. These calls dispatch to other stores from inside this reducer, so those stores change
 * while this action is still being reduced.
 */
using Redux;
using POST.Extensions;
using POST.Models;
using System;


namespace POST.Stores
{
    public class RunningTradeFilterStockIdsStore : Store<RunningTradeFilterStockIds>
    {
        /// <summary>
        /// The given object becomes the live state and is mutated by every action, so any other
        /// reference to it sees each change.
        /// </summary>
        public RunningTradeFilterStockIdsStore(RunningTradeFilterStockIds runningTradeFilterStockIds)
            : base(Reduce, runningTradeFilterStockIds)
        {
        }

        static RunningTradeFilterStockIds Reduce(RunningTradeFilterStockIds state, IAction action)
        {
            switch (action)
            {
                case Actions.AddGroup a:
                    // Unlike the other cases, adding a group never clears RunningTrade or reads
                    // the selection.
                    state.AddGroup(a.Key);
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;

                case Actions.RemoveGroup a:
                    state.RemoveGroup(a.Key);
                    // The selected name is compared by string equality. The selection itself still
                    // names the removed group; only the trades are cleared.
                    if (Store.RunningTradeFilterGroupSelectedStore.GetState() == a.Key)
                    {
                        Store.RunningTrade.Clear();
                    }
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;

                case Actions.ClearGroup a:
                    state.ClearGroup();
                    // RunningTrade is cleared here without checking which group is selected.
                    Store.RunningTrade.Clear();
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;

                case Actions.AddStock a:
                    state.AddStock(a.Key, a.StockId);
                    // Example: with group "A" selected, adding a stock to "A" clears the trades,
                    // while adding one to "B" leaves them as they are.
                    if (Store.RunningTradeFilterGroupSelectedStore.GetState() == a.Key)
                    {
                        Store.RunningTrade.Clear();
                    }
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;

                case Actions.RemoveStock a:
                    state.RemoveStock(a.Key, a.StockId);
                    if (Store.RunningTradeFilterGroupSelectedStore.GetState() == a.Key)
                    {
                        Store.RunningTrade.Clear();
                    }
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;

                case Actions.ClearStock a:
                    state.ClearStock(a.Key);
                    // The same selection check as for adding or removing a stock, applied after
                    // the group's stocks are cleared.
                    if (Store.RunningTradeFilterGroupSelectedStore.GetState() == a.Key)
                    {
                        Store.RunningTrade.Clear();
                    }
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;

                case Actions.RenameGroup a:
                    state.RenameGroup(a.OldName, a.NewName);
                    // The check runs after the state rename, against the old name. Set then
                    // dispatches to the selection store, so the selection follows the group to its
                    // new name.
                    if (Store.RunningTradeFilterGroupSelectedStore.GetState() == a.OldName)
                    {
                        Store.RunningTradeFilterGroupSelectedStore.Set(a.NewName);
                    }
                    AppSettings.CustomRunningTradeFilterStockIds = state;
                    return state;
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(RunningTradeFilterStockIdsStore)}.");
        }

        /// <summary>
        /// Each public method dispatches one action. Stock ids here are plain strings, not StockId
        /// values.
        /// </summary>
        public IAction AddStock(string key, string stockId) => Dispatch(new Actions.AddStock(key, stockId));

        public IAction RemoveStock(string key, string stockId) => Dispatch(new Actions.RemoveStock(key, stockId));

        public IAction ClearStock(string key) => Dispatch(new Actions.ClearStock(key));

        public IAction AddGroup(string key) => Dispatch(new Actions.AddGroup(key));

        public IAction RemoveGroup(string key) => Dispatch(new Actions.RemoveGroup(key));

        public IAction ClearGroup() => Dispatch(new Actions.ClearGroup());

        public IAction RenameGroup(string oldName, string newName) => Dispatch(new Actions.RenameGroup(oldName, newName));

        static class Actions
        {
            public class AddStock : IAction
            {
                public string Key { get; }
                public string StockId { get; }

                public AddStock(string key, string stockId)
                {
                    Key = key;
                    StockId = stockId;
                }
            }
            public class RemoveStock : IAction
            {
                public string Key { get; }
                public string StockId { get; }

                public RemoveStock(string key, string stockId)
                {
                    Key = key;
                    StockId = stockId;
                }
            }
            public class ClearStock : IAction
            {
                public string Key { get; }

                public ClearStock(string key)
                {
                    Key = key;
                }
            }
            public class AddGroup : IAction
            {
                public string Key { get; }

                public AddGroup(string key)
                {
                    Key = key;
                }
            }
            public class RemoveGroup : IAction
            {
                public string Key { get; }

                public RemoveGroup(string key)
                {
                    Key = key;
                }
            }
            public class ClearGroup : IAction
            {
                public ClearGroup()
                {

                }
            }
            public class RenameGroup : IAction
            {
                public string OldName { get; }
                public string NewName { get; }

                public RenameGroup(string oldName, string newName)
                {
                    OldName = oldName;
                    NewName = newName;
                }
            }

        }
    }
}
