/*
 * Holds the sort key. It starts from AppSettings.WatchListSortKey and writes each new key back to
 * that same setting. Any other action throws.
 */
using POST.Models;
using System;
using Redux;
using static POST.Stores.IndicesSortKeyStore.Actions;

namespace POST.Stores
{
    public class IndicesSortKeyStore : Redux.Store<SortKey>
    {
        public IndicesSortKeyStore() : base(Reduce, initialState: AppSettings.WatchListSortKey) { }

        private static SortKey Reduce(SortKey state, IAction action)
        {
            switch (action)
            {
                case SortBy a:
                    var newState = a.SortKey;
                    // Writing the setting before returning keeps the stored preference equal to
                    // the state.
                    AppSettings.WatchListSortKey = newState;
                    return newState;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(IndicesSortKeyStore)}.");
            }
        }

        public IAction SortBy(SortKey sortKey) => Dispatch(new SortBy(sortKey));

        internal static class Actions
        {
            public class SortBy : IAction
            {
                public SortKey SortKey { get; }

                public SortBy(SortKey sortKey) => SortKey = sortKey;
            }
        }
    }
}
