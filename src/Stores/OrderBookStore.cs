/*
 * Keeps the order book for one stock at a time, fed by batches of data feed messages. Clear swaps
 * in a fresh OrderBook for a given StockId. After that, BatchUpdate applies only messages whose
 * stock code and market type match that id, sending bids and offers to the matching level update.
 * SetPrevious and SetLastPrice write prices onto the current book. Every action except Clear
 * mutates and returns the same OrderBook instance, so a reference comparison shows no new object
 * after those updates.
 */
using Redux;
using POST.DataSources.DataFeedMessages;
using POST.Models;
using System;
using System.Collections.Generic;

namespace POST.Stores
{
    public class OrderBookStore : Store<OrderBook>
    {
        /// <summary>
        /// The initial book has an empty code and market type RG. Until Clear sets a real stock,
        /// only messages with an empty stock code and market type RG are applied.
        /// </summary>
        public OrderBookStore()
            : base(Reduce, new OrderBook(new StockId("", MarketType.RG)))
        {
        }

        static OrderBook Reduce(OrderBook state, IAction action)
        {
            switch (action)
            {
                case Actions.BatchUpdate a:
                    {
                        foreach (var orderBookMessage in a.OrderBookMessages)
                        {
                            // Messages for another stock are skipped, and so is a message with the
                            // book's code but a different market type.
                            if (orderBookMessage.StockCode != state.StockId.Code) continue;
                            if (orderBookMessage.MarketType != state.StockId.MarketType) continue;

                            // Order types other than Bid and Offer match no case and are skipped
                            // without error.
                            switch (orderBookMessage.OrderBookType)
                            {
                                case OrderType.Bid:
                                    state.UpdateBidLevel(orderBookMessage.Price, orderBookMessage.Volume, orderBookMessage.Frequency, orderBookMessage.BrokerCode);
                                    break;

                                case OrderType.Offer:
                                    state.UpdateAskLevel(orderBookMessage.Price, orderBookMessage.Volume, orderBookMessage.Frequency, orderBookMessage.BrokerCode);
                                    break;
                            }
                        }

                        // This is the same instance that was updated in place, not a copy.
                        return state;
                    }

                case Actions.SetPrevious a:
                    state.Previous = a.Previous;
                    return state;

                case Actions.SetLastPrice a:
                    state.LastPrice = a.LastPrice;
                    return state;

                // Clear is the only action that builds a new OrderBook, which drops every level
                // and price held for the previous stock.
                case Actions.Clear a:
                    return new OrderBook(a.StockId);
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(OrderBookStore)}.");
        }

        public IAction BatchUpdate(IList<OrderBookMessage> orderBookMessages) =>
            Dispatch(new Actions.BatchUpdate(orderBookMessages));

        public IAction SetPrevious(decimal previous) =>
            Dispatch(new Actions.SetPrevious(previous));

        public IAction SetLastPrice(decimal lastPrice) =>
            Dispatch(new Actions.SetLastPrice(lastPrice));

        public IAction Clear(StockId stockId) =>
            Dispatch(new Actions.Clear(stockId));

        static class Actions
        {
            public class BatchUpdate : IAction
            {
                public IList<OrderBookMessage> OrderBookMessages { get; }

                /// <summary>
                /// The list is kept by reference, not copied; the reducer reads it when the action
                /// is reduced.
                /// </summary>
                public BatchUpdate(IList<OrderBookMessage> messages)
                {
                    OrderBookMessages = messages;
                }
            }

            public class SetLastPrice : IAction
            {
                public decimal LastPrice { get; }

                public SetLastPrice(decimal lastPrice)
                {
                    LastPrice = lastPrice;
                }
            }

            public class SetPrevious : IAction
            {
                public decimal Previous { get; }

                public SetPrevious(decimal previous)
                {
                    Previous = previous;
                }
            }

            public class Clear : IAction
            {
                public StockId StockId { get; }

                public Clear(StockId stockId)
                {
                    StockId = stockId;
                }
            }
        }
    }
}
