/*
 * Keeps every known broker in a dictionary keyed by BrokerId, which pairs a broker code with a
 * market type. The reducer accepts this store's own Init, UpdateQuotes and Clear actions, and also
 * single BrokerInitMessage and BrokerQuoteMessage objects dispatched directly. Init, Clear and
 * adding a new broker all yield a new dictionary. Quote updates instead change the Broker objects
 * already held and return the same dictionary, so a quote for a broker that was never initialised
 * has no effect. Any other action throws.
 */
using Redux;
using POST.DataSources.ApiResponses;
using POST.DataSources.DataFeedMessages;
using POST.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using POST.Extensions;
using static POST.Stores.BrokerByIdStore.Actions;

namespace POST.Stores
{
    public class BrokerByIdStore : Redux.Store<IReadOnlyDictionary<BrokerId, Broker>>
    {
        public BrokerByIdStore() : base(Reduce, new Dictionary<BrokerId, Broker>()) { }

        private static IReadOnlyDictionary<BrokerId, Broker> Reduce(IReadOnlyDictionary<BrokerId, Broker> state, IAction action)
        {
            switch (action)
            {
                // Replaces the whole state, so brokers missing from the messages are dropped. Each
                // message keeps its own market type here, unlike the single-message case below.
                case Actions.Init a:
                    return a.BrokerInitMessages
                      .TrySelect(brokerInitMessage => new Broker(brokerInitMessage.BrokerCode, brokerInitMessage.MarketType, brokerInitMessage.BrokerName, brokerInitMessage.BrokerType))
                      .GroupBy(broker => broker.Id)
                      .ToDictionary(group => group.Key, brokers => brokers.Last()); // If there are multiple broker init messages for the same ID, take the last one.

                case Actions.UpdateQuotes a:
                    foreach (var brokerQuoteMessage in a.BrokerQuoteMessages)
                    {
                        var id = new BrokerId(brokerQuoteMessage.BrokerCode, brokerQuoteMessage.MarketType);
                        if (state.TryGetValue(id, out Broker broker))
                        {
                            broker.UpdateWithBrokerQuote(brokerQuoteMessage.BuyFreq, brokerQuoteMessage.BuyVol, brokerQuoteMessage.BuyVal, brokerQuoteMessage.SellFreq, brokerQuoteMessage.SellVol, brokerQuoteMessage.SellVal);
                        }
                        else
                        {
                            // Ignore message with unseen broker ID.
                        }
                    }
                    // The same dictionary instance is returned; only Broker objects inside it were
                    // changed.
                    return state;

                // A lone quote message goes through the same lookup-and-mutate path as one item of
                // UpdateQuotes.
                case BrokerQuoteMessage brokerQuoteMessage:
                    {
                        var id = new BrokerId(brokerQuoteMessage.BrokerCode, brokerQuoteMessage.MarketType);
                        if (state.TryGetValue(id, out Broker broker))
                        {
                            broker.UpdateWithBrokerQuote(brokerQuoteMessage.BuyFreq, brokerQuoteMessage.BuyVol, brokerQuoteMessage.BuyVal, brokerQuoteMessage.SellFreq, brokerQuoteMessage.SellVol, brokerQuoteMessage.SellVal);
                        }
                        else
                        {
                            // Ignore message with unseen broker ID.
                        }

                        return state;
                    }
                // Only the RG key decides whether the broker is new, and the message's own market
                // type is not used. For code C with no (C, RG) entry, four entries are added: (C,
                // RG), (C, NG), (C, TN) and (C, ALL), all with the same name and type. If (C, RG)
                // exists, nothing is added even when other market types are absent.
                case BrokerInitMessage brokerInitMessage:
                    {
                        var id = new BrokerId(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.RG);
                        if (!state.TryGetValue(id, out Broker existingBroker))
                        {
                            var brokerRG = new Broker(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.RG, brokerInitMessage.BrokerName, brokerInitMessage.BrokerType);
                            var brokerNG = new Broker(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.NG, brokerInitMessage.BrokerName, brokerInitMessage.BrokerType);
                            var brokerIdNG = new BrokerId(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.NG);
                            var brokerTN = new Broker(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.TN, brokerInitMessage.BrokerName, brokerInitMessage.BrokerType);
                            var brokerIdTN = new BrokerId(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.TN);
                            var brokerALL = new Broker(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.ALL, brokerInitMessage.BrokerName, brokerInitMessage.BrokerType);
                            var brokerIdALL = new BrokerId(brokerInitMessage.BrokerCode, BrokerQuoteMarketType.ALL);
                            // Each result is assigned back to state, so every later add builds on
                            // the earlier ones.
                            state = state.CloneThenAdd(id, brokerRG);
                            state = state.CloneThenAdd(brokerIdNG, brokerNG);
                            state = state.CloneThenAdd(brokerIdTN, brokerTN);
                            state = state.CloneThenAdd(brokerIdALL, brokerALL);
                        }
                        else
                        {
                            // Ignore message with existing broker ID.
                        }

                        return state;
                    }

                case Actions.Clear _:
                    return new Dictionary<BrokerId, Broker>();

                default:
                    // An action this reducer does not list fails loudly instead of leaving the
                    // state silently unchanged.
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(BrokerByIdStore)}.");
            }
        }

        /// <summary>
        /// These wrappers build the matching action and return whatever Dispatch returns.
        /// </summary>
        public IAction Init(IReadOnlyCollection<BrokerInitMessage> brokerInitMessages) => Dispatch(new Actions.Init(brokerInitMessages));

        public IAction UpdateQuotes(IReadOnlyCollection<BrokerQuoteMessage> brokerQuoteMessages) => Dispatch(new Actions.UpdateQuotes(brokerQuoteMessages));

        public IAction Clear() => Dispatch(new Actions.Clear());

        /// <summary>
        /// The constructors reject null collections, so the reducer can enumerate them without
        /// checks.
        /// </summary>
        internal static class Actions
        {
            public class Init : IAction
            {
                public IReadOnlyCollection<BrokerInitMessage> BrokerInitMessages { get; }

                public Init(IReadOnlyCollection<BrokerInitMessage> brokerInitMessages)
                {
                    BrokerInitMessages = brokerInitMessages ?? throw new ArgumentNullException(nameof(brokerInitMessages));
                }
            }

            public class UpdateQuotes : IAction
            {
                public IReadOnlyCollection<BrokerQuoteMessage> BrokerQuoteMessages { get; }

                public UpdateQuotes(IReadOnlyCollection<BrokerQuoteMessage> brokerQuoteMessages)
                {
                    BrokerQuoteMessages = brokerQuoteMessages ?? throw new ArgumentNullException(nameof(brokerQuoteMessages));
                }
            }

            public class Clear : IAction { }
        }
    }
}
