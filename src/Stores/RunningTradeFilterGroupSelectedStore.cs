/*
 * Holds the name of the running trade filter group that is currently selected, loaded from and
 * saved to AppSettings.RunningtradeFilterGroupSelected. RunningTradeFilterStockIdsStore reads this
 * state to decide when to clear running trades, and calls Set when the selected group is renamed.
 */
using Redux;
using POST.Models;
using System;

namespace POST.Stores
{
    public class RunningTradeFilterGroupSelectedStore : Store<string>
    {
        public RunningTradeFilterGroupSelectedStore()
            : base(Reduce, AppSettings.RunningtradeFilterGroupSelected)
        {
        }

        static string Reduce(string state, IAction action)
        {
            switch (action)
            {
                case Actions.Set a:
                    // The value is saved and returned as given; neither the action nor the reducer
                    // checks it, so null or an unknown group name is accepted.
                    var itemSelected = a.ItemSeleted;
                    AppSettings.RunningtradeFilterGroupSelected = itemSelected;
                    return itemSelected;
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(RunningTradeFilterGroupSelectedStore)}.");
        }

        public IAction Set(string itemSeleted) => Dispatch(new Actions.Set(itemSeleted));

        static class Actions
        {
            public class Set : IAction
            {
                public string ItemSeleted { get; }

                public Set(string itemSeleted)
                {
                    ItemSeleted = itemSeleted;
                }
            }
        }
    }
}
