/*
 * Keeps per-broker buy and sell summaries for one stock in a Redux store. Clear starts a fresh
 * StockSummary for a given StockId. Batch updates and single StockSummaryMessage actions both feed
 * level updates into the current summary, but only when their stock code equals its code. Updates
 * change the summary in place and return the same reference, so only Clear produces a new state
 * object.
 */
using System;
using System.Collections.Generic;
using POST.DataSources.DataFeedMessages;
using POST.Models;
using Redux;

// ReSharper disable once CheckNamespace
namespace POST.Stores
{
    public class StockSummaryStore : Store<StockSummary>
    {
        public StockSummaryStore() : base(Reduce,
            new StockSummary(new StockId("", MarketType.RG)))
        {
        }

        private static StockSummary Reduce(StockSummary state, IAction action)
        {
            switch (action)
            {
                case Actions.BatchUpdate batchUpdate:
                    foreach (var message in batchUpdate.Messages)
                    {
                        // Only the code is compared, not the market type. Messages for other
                        // stocks are skipped, so a mixed batch touches only the current stock.
                        if (message.StockCode != state.StockId.Code)
                            continue;
                        // Each message passes its broker code with its D_ and F_ buy and sell
                        // value, volume and frequency figures. UpdateLevel decides how entries for
                        // that broker are created or merged.
                        state.UpdateLevel(message.BrokerCode,
                            d_Buy_Value: message.D_Buy_Value,
                            d_Buy_Volume: message.D_Buy_Volume,
                            d_Buy_Frequency: message.D_Buy_Frequency,
                            d_Sell_Value: message.D_Sell_Value,
                            d_Sell_Volume: message.D_Sell_Volume,
                            d_Sell_Frequency: message.D_Sell_Frequency,
                            f_Buy_Value: message.F_Buy_Value,
                            f_Buy_Volume: message.F_Buy_Volume,
                            f_Buy_Frequency: message.F_Buy_Frequency,
                            f_Sell_Value: message.F_Sell_Value,
                            f_Sell_Volume: message.F_Sell_Volume,
                            f_Sell_Frequency: message.F_Sell_Frequency);
                    }

                    return state;
                case Actions.Clear clear:
                    // Drops the old summary entirely and rekeys the store to the given stock. From
                    // then on, only messages carrying that stock's code are applied.
                    return new StockSummary(clear.StockId);
                // A single StockSummaryMessage is dispatched directly as an action and goes
                // through the same code check as a batch entry.
                case StockSummaryMessage message:
                    if (message.StockCode == state.StockId.Code)
                        state.UpdateLevel(message.BrokerCode,
                            d_Buy_Value: message.D_Buy_Value,
                            d_Buy_Volume: message.D_Buy_Volume,
                            d_Buy_Frequency: message.D_Buy_Frequency,
                            d_Sell_Value: message.D_Sell_Value,
                            d_Sell_Volume: message.D_Sell_Volume,
                            d_Sell_Frequency: message.D_Sell_Frequency,
                            f_Buy_Value: message.F_Buy_Value,
                            f_Buy_Volume: message.F_Buy_Volume,
                            f_Buy_Frequency: message.F_Buy_Frequency,
                            f_Sell_Value: message.F_Sell_Value,
                            f_Sell_Volume: message.F_Sell_Volume,
                            f_Sell_Frequency: message.F_Sell_Frequency);

                    return state;
                default:
                    throw new NotImplementedException(
                        $"Action {action.GetType()} is not supported in {nameof(StockSummaryStore)}.");
            }
        }

        private static class Actions
        {
            public class BatchUpdate : IAction
            {
                public BatchUpdate(IList<StockSummaryMessage> messages)
                {
                    // A null list is refused when the action is built. An empty list passes and
                    // changes nothing.
                    Messages = messages ?? throw new ArgumentNullException(nameof(messages));
                }

                public IList<StockSummaryMessage> Messages { get; }
            }

            public class SetPrevious : IAction
            {
                public SetPrevious(decimal previous)
                {
                    Previous = previous;
                }

                public decimal Previous { get; }
            }

            public class Clear : IAction
            {
                public Clear(StockId stockId)
                {
                    StockId = stockId;
                }

                public StockId StockId { get; }
            }
        }


        /// <summary>
        /// Each public method returns whatever the base store's Dispatch returns for the action it
        /// builds.
        /// </summary>
        public IAction BatchUpdate(IList<StockSummaryMessage> stockSummaryMessage)
        {
            return Dispatch(new Actions.BatchUpdate(stockSummaryMessage));
        }

        public IAction SetPrevious(decimal previous)
        {
            return Dispatch(new Actions.SetPrevious(previous));
        }

        public IAction Clear(StockId stockId)
        {
            return Dispatch(new Actions.Clear(stockId));
        }
    }
}
