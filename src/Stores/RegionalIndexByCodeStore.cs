/*
 * Keeps regional index quotes keyed by index code, built from RegionalIndexMessage data. A single
 * message dispatched as an action goes through CloneThenAddOrUpdate: an unknown code gets a new
 * RegionalIndex, and a known one has its prices and volume updated. UpdateQuotes applies a whole
 * batch the same way into a copied dictionary and returns that copy. In both paths an existing
 * RegionalIndex object is updated in place rather than replaced.
 */
using POST.DataSources.DataFeedMessages;
using POST.Extensions;
using POST.Models;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POST.Stores
{
    public class RegionalIndexByCodeStore : Store<IReadOnlyDictionary<string, RegionalIndex>>
    {
        public RegionalIndexByCodeStore()
            : base(Reduce, new Dictionary<string, RegionalIndex>())
        {
        }

        static IReadOnlyDictionary<string, RegionalIndex> Reduce(IReadOnlyDictionary<string, RegionalIndex> state, IAction action)
        {
            switch (action)
            {
                case RegionalIndexMessage a:
                    // TypeOrRegion is used only when an entry is created. The update lambda passes
                    // prices and volume only, so an existing entry keeps its type or region.
                    return state.CloneThenAddOrUpdate(a.Code, new RegionalIndex(a.Code, a.TypeOrRegion, a.Previous, a.Open, a.High, a.Low, a.Last, a.Volume),
                        existingRegionalIndex =>
                        {
                            existingRegionalIndex.UpdateWith(a.Previous, a.Open, a.High, a.Low, a.Last, a.Volume);
                        });

                case Actions.UpdateQuotes a:
                    // ToDictionary builds a new dictionary holding the same RegionalIndex
                    // references. The returned state is therefore a new object, but its entries
                    // are shared with the old state.
                    var updateResult = state.ToDictionary(kv => kv.Key, kv => kv.Value);
                    foreach (var regionalIndexMessage in a.RegionalIndexMessages)
                    {
                        // When a batch repeats a code, the first message creates the entry and
                        // each later one goes through UpdateWith on that same entry, in batch
                        // order.
                        if (updateResult.TryGetValue(regionalIndexMessage.Code, out var existingRegionalIndex))
                        {
                            existingRegionalIndex.UpdateWith(
                                regionalIndexMessage.Previous,
                                regionalIndexMessage.Open,
                                regionalIndexMessage.High,
                                regionalIndexMessage.Low,
                                regionalIndexMessage.Last,
                                regionalIndexMessage.Volume);
                        }
                        else
                        {
                            updateResult.Add(regionalIndexMessage.Code, new RegionalIndex(regionalIndexMessage.Code, regionalIndexMessage.TypeOrRegion,
                                regionalIndexMessage.Previous, regionalIndexMessage.Open, regionalIndexMessage.High, regionalIndexMessage.Low,
                                regionalIndexMessage.Last, regionalIndexMessage.Volume));
                        }
                    }
                    return updateResult;
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(RegionalIndexByCodeStore)}.");
        }

        public IAction UpdateQuotes(IReadOnlyCollection<RegionalIndexMessage> regionalIndexMessages) =>
            Dispatch(new Actions.UpdateQuotes(regionalIndexMessages));

        public static class Actions
        {
            public class UpdateQuotes : IAction
            {
                public IReadOnlyCollection<RegionalIndexMessage> RegionalIndexMessages { get; }

                public UpdateQuotes(IReadOnlyCollection<RegionalIndexMessage> regionalIndexMessages)
                {
                    RegionalIndexMessages = regionalIndexMessages;
                }
            }
        }
    }
}
