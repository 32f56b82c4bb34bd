/*
 * Tracks which stock is on display, starting at code "AALI" in the RG market. SetStock takes the
 * given StockId but switches it to TN when the code marks a rights-style listing. The three
 * market-type actions keep the current code and build a new StockId with only the market changed.
 * Any other action throws.
 */
using POST.Models;
using System;
using Redux;
using static POST.Stores.CurrentDisplayStockStore.Actions;

namespace POST.Stores
{
    public class CurrentDisplayStockStore : Redux.Store<StockId>
    {
        public CurrentDisplayStockStore() : base(Reduce, new StockId("AALI", MarketType.RG)) { }

        private static StockId Reduce(StockId state, IAction action)
        {
            switch (action)
            {
                case SetStock a:
                    StockId newState = a.StockId;
                    // Lowercasing makes the check case-insensitive: "ABCD-R" becomes "abcd-r",
                    // which contains "-r", so the market becomes TN. Any code containing "-r"
                    // anywhere also matches.
                    if (a.StockId.Code.ToLower().Contains("-r"))
                    {
                        newState.MarketType = MarketType.TN;
                    }
                    return newState;

                case SetMarketTypeRG a:
                    // A new StockId is created instead of changing the current one.
                    return new StockId(state.Code, MarketType.RG);

                case SetMarketTypeTN a:
                    return new StockId(state.Code, MarketType.TN);

                case SetMarketTypeNG a:
                    return new StockId(state.Code, MarketType.NG);

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(RecentStockIdsStore)}.");
            }
        }

        public IAction SetStock(StockId stockId) => Dispatch(new SetStock(stockId));

        public IAction SetMarketTypeRG() => Dispatch(new SetMarketTypeRG());

        public IAction SetMarketTypeTN() => Dispatch(new SetMarketTypeTN());

        public IAction SetMarketTypeNG() => Dispatch(new SetMarketTypeNG());

        internal static class Actions
        {
            public class SetStock : IAction
            {
                public StockId StockId { get; }

                public SetStock(StockId stockId) => StockId = stockId;
            }

            public class SetMarketTypeRG : IAction { }

            public class SetMarketTypeTN : IAction { }

            public class SetMarketTypeNG : IAction { }
        }
    }
}
