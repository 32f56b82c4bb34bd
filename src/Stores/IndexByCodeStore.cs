/*
 * Keeps indices keyed by index code, updated only by IndexQuoteMessage objects dispatched as
 * actions. The store has no wrapper methods. Each message yields a new dictionary holding the same
 * Index objects, and a known index is changed in place. Any other action throws.
 */
using POST.DataSources.DataFeedMessages;
using POST.Models;
using System;
using System.Collections.Generic;
using Redux;

namespace POST.Stores
{
    public class IndexByCodeStore : Store<IReadOnlyDictionary<string, Index>>
    {
        public IndexByCodeStore() : base(Reduce, new Dictionary<string, Index>()) { }

        private static IReadOnlyDictionary<string, Index> Reduce(IReadOnlyDictionary<string, Index> state, IAction action)
        {
            switch (action)
            {
                case IndexQuoteMessage a:
                    // The copy makes the returned state a new instance, but existing Index values
                    // are shared with the old state.
                    var mutableClone = new Dictionary<string, Index>();

                    foreach (var key in state.Keys)
                    {
                        mutableClone.Add(key, state[key]);
                    }
                    // A known code is updated with all eight fields. An unknown code is added, so
                    // the first quote for an index creates it.
                    if (mutableClone.TryGetValue(a.IndexCode, out var existingIndex))
                    {
                        existingIndex.UpdateWith(a.Previous, a.Open, a.High, a.Low, a.Last, a.Volume, a.Value, a.Frequency);
                    }
                    else
                    {
                        mutableClone.Add(a.IndexCode, new Index(a.IndexCode, a.Previous, a.Open, a.High, a.Low, a.Last, a.Volume, a.Value, a.Frequency));
                    }
                    return mutableClone;
                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(IndexByCodeStore)}.");
            }
        }
    }
}
