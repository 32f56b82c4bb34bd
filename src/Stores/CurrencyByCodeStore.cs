/*
 * Keeps currencies keyed by code. They are updated either by a single CurrencyMessage dispatched
 * as an action or by an UpdateQuotes batch. A known code has its Currency object updated in place,
 * and an unknown code gets a new Currency. Dates arrive as text and go through DateTime.Parse,
 * which uses the current culture and throws on text it cannot parse, so one bad date stops the
 * whole dispatch. Any other action throws.
 */
using POST.DataSources.DataFeedMessages;
using POST.Extensions;
using POST.Models;
using POST.Models.Primitives;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using static POST.Stores.CurrencyByCodeStore.Actions;

namespace POST.Stores
{
    public class CurrencyByCodeStore : Redux.Store<IReadOnlyDictionary<string, Currency>>
    {
        public CurrencyByCodeStore() : base(Reduce, new Dictionary<string, Currency>()) { }

        private static IReadOnlyDictionary<string, Currency> Reduce(IReadOnlyDictionary<string, Currency> state, IAction action)
        {
            switch (action)
            {
                case CurrencyMessage a:
                    // The new Currency argument is built, and its date parsed, before the call,
                    // even when the code already exists and only the update lambda is needed.
                    return state.CloneThenAddOrUpdate(
                        a.Code,
                        new Currency(a.Code, a.Type, a.Bid, a.Ask, a.Last, date: DateTime.Parse(a.Date)),
                        existingCurrency => existingCurrency.UpdateWith(a.Bid, a.Ask, a.Last, DateTime.Parse(a.Date)));
                case UpdateQuotes a:
                    // The copy makes the returned dictionary a new instance, but the Currency
                    // values are the same objects as in the old state, so in-place updates show
                    // through both.
                    var mutableClone = state.ToDictionary(kv => kv.Key, kv => kv.Value);
                    foreach (var currencyMessage in a.CurrencyMessages)
                    {
                        // Lookups use the copy, so a code repeated in one batch is added by its
                        // first message and updated by the later ones.
                        if (mutableClone.TryGetValue(currencyMessage.Code, out var existingCurrency))
                        {
                            existingCurrency.UpdateWith(currencyMessage.Bid, currencyMessage.Ask, currencyMessage.Last, DateTime.Parse(currencyMessage.Date));
                        }
                        else
                        {
                            mutableClone.Add(currencyMessage.Code, new Currency(currencyMessage.Code, currencyMessage.Type, currencyMessage.Bid, currencyMessage.Ask, currencyMessage.Last, DateTime.Parse(currencyMessage.Date)));
                        }
                    }
                    return mutableClone;
                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(CurrencyByCodeStore)}.");
            }
        }

        /// <summary>
        /// Only the batch path has a wrapper; a single CurrencyMessage must be dispatched directly.
        /// </summary>
        public IAction UpdateQuotes(IReadOnlyCollection<CurrencyMessage> currencyMessages) => Dispatch(new UpdateQuotes(currencyMessages));

        internal static class Actions
        {
            public class UpdateQuotes : IAction
            {
                public IReadOnlyCollection<CurrencyMessage> CurrencyMessages { get; }

                public UpdateQuotes(IReadOnlyCollection<CurrencyMessage> currencyMessages)
                {
                    CurrencyMessages = currencyMessages ?? throw new ArgumentNullException(nameof(currencyMessages));
                }
            }
        }
    }
}
