/*
 * Holds the sort key chosen for the regional indices list. It starts from the value saved in
 * AppSettings.RegionalIndicesSortKey, and SortBy saves each new key there before making it the
 * state, so a new store instance starts from the last choice.
 */
using Redux;
using POST.Models;
using System;

namespace POST.Stores
{
    public class RegionalIndicesSortKeyStore : Store<SortKey>
    {
        public RegionalIndicesSortKeyStore()
            : base(Reduce, AppSettings.RegionalIndicesSortKey)
        {
        }

        static SortKey Reduce(SortKey state, IAction action)
        {
            // SortBy is the only action handled; any other action reaches the exception below.
            switch (action)
            {
                case Actions.SortBy a:
                    var sortKey = a.SortKey;
                    AppSettings.RegionalIndicesSortKey = sortKey;
                    return sortKey;
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(RegionalIndicesSortKeyStore)}.");
        }

        public IAction SortBy(SortKey sortKey) => Dispatch(new Actions.SortBy(sortKey));

        static class Actions
        {
            public class SortBy : IAction
            {
                public SortKey SortKey { get; }

                public SortBy(SortKey sortKey)
                {
                    SortKey = sortKey;
                }
            }
        }
    }
}
