/*
 * Holds the running trade list in a Redux store. The public methods wrap their arguments in
 * private action objects and dispatch them, and the static reducer applies each action to a single
 * RunningTrade. Adding trades changes that object in place and returns the same reference, while
 * clearing builds a new one. Subscribers that compare references therefore see a new state only on
 * clear.
 */
using System;
using POST.DataSources.DataFeedMessages;
using POST.Models;
using POST.Models.Collections;
using Redux;

// ReSharper disable once CheckNamespace
namespace POST.Stores
{
    public class RunningTradeStore : Store<RunningTrade>
    {
        public RunningTradeStore() : base(Reduce, new RunningTrade())
        {
        }

        /// <summary>
        /// Reducer for every action of this store. An action type with no case here throws
        /// NotImplementedException rather than being ignored, so each new action class needs its
        /// own case.
        /// </summary>
        private static RunningTrade Reduce(RunningTrade state, IAction action)
        {
            switch (action)
            {
                case Actions.AddTrade addTrade:
                    state.AddTrade(addTrade.Trade);
                    return state;
                case Actions.AddRunningTradeMessage addRunningTradeMessage:
                    // Builds a Trade from a raw feed message field by field. Time is parsed with
                    // DateTime.Parse under the current culture, so text it cannot read raises
                    // FormatException out of the dispatch and no trade is added.
                    state.AddTrade(new Trade(addRunningTradeMessage.RunningTradeMessage.StockCode,
                        addRunningTradeMessage.RunningTradeMessage.StockType,
                        DateTime.Parse(addRunningTradeMessage.RunningTradeMessage.Time),
                        addRunningTradeMessage.RunningTradeMessage.MarketType,
                        addRunningTradeMessage.RunningTradeMessage.Previous,
                        addRunningTradeMessage.RunningTradeMessage.Price,
                        addRunningTradeMessage.RunningTradeMessage.VolumeLot,
                        addRunningTradeMessage.RunningTradeMessage.BuyerCode, addRunningTradeMessage.RunningTradeMessage.BuyerType,
                        addRunningTradeMessage.RunningTradeMessage.SellerCode, addRunningTradeMessage.RunningTradeMessage.SellerType,
                        addRunningTradeMessage.RunningTradeMessage.TradeType));
                    return state;
                case Actions.Clear _:
                    // Starts an empty RunningTrade but carries the page size over, so a clear
                    // keeps whatever size SetPageSize last chose.
                    return new RunningTrade {PageSize = state.PageSize};
                case Actions.SetPageSize setPageSize:
                    state.PageSize = setPageSize.PageSize;
                    return state;
                default:
                    throw new NotImplementedException(
                        $"Action {action.GetType()} is not supported in {nameof(RunningTradeStore)}.");
            }
        }

        /// <summary>
        /// These action types are private, so the public methods at the end of the class are the
        /// only way to send them.
        /// </summary>
        private static class Actions
        {
            public class AddTrade : IAction
            {
                public AddTrade(Trade trade)
                {
                    // A null trade is rejected when the action is built, before it can reach the
                    // reducer.
                    Trade = trade ?? throw new ArgumentNullException(nameof(trade));
                }

                public Trade Trade { get; }
            }

            public class AddRunningTradeMessage : IAction
            {
                public AddRunningTradeMessage(RunningTradeMessage runningTradeMessage)
                {
                    RunningTradeMessage = runningTradeMessage ?? throw new ArgumentNullException(nameof(runningTradeMessage));
                }

                public RunningTradeMessage RunningTradeMessage { get; }
            }

            public class Clear : IAction
            {
            }

            public class SetPageSize : IAction
            {
                public SetPageSize(int pageSize)
                {
                    PageSize = pageSize;
                }

                public int PageSize { get; }
            }
        }

        /// <summary>
        /// Each public method returns whatever the base store's Dispatch returns for the action it
        /// builds.
        /// </summary>
        public IAction AddTrade(Trade trade)
        {
            return Dispatch(new Actions.AddTrade(trade));
        }

        public IAction AddTrade(RunningTradeMessage runningTradeMessage)
        {
            return Dispatch(new Actions.AddRunningTradeMessage(runningTradeMessage));
        }

        public IAction Clear()
        {
            return Dispatch(new Actions.Clear());
        }

        public IAction SetPageSize(int pageSize)
        {
            return Dispatch(new Actions.SetPageSize(pageSize));
        }
    }
}
