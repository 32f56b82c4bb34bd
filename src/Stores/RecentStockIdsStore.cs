/*
 * Keeps up to five recently viewed stock ids, oldest first and newest last, mirrored into
 * AppSettings.RecentStockIds on every add. AddStock moves an id that is already present to the
 * end, or appends a new one, then drops the oldest once the list goes past five. ClearStock
 * empties the saved list but leaves the store holding one id: the last saved one, or a fixed
 * default when nothing was saved. The string overload of AddStock always uses market type RG.
 */
using Redux;
using POST.Extensions;
using POST.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POST.Stores
{
    public class RecentStockIdsStore : Store<IReadOnlyList<StockId>>
    {
        public RecentStockIdsStore()
            : base(Reduce, AppSettings.RecentStockIdsForStoreInitalState)
        {
        }

        static IReadOnlyList<StockId> Reduce(IReadOnlyList<StockId> state, IAction action)
        {
            switch (action)
            {
                case Actions.AddStock a:
                    // When the saved list is empty, for example just after ClearStock, the single
                    // id left in the state is discarded so it doesn't become part of the new
                    // history.
                    if(AppSettings.RecentStockIds.Count == 0)
                    {
                        state = new List<StockId>();
                    }
                    
                    
                    // Example: with state [A,B,C,D,E], adding C gives [A,B,D,E,C]. The count stays
                    // at five, so nothing is dropped.
                    if (state.Contains(a.StockId))
                    {
                        var newState = new List<StockId>(state);
                        newState.Remove(a.StockId);
                        newState.Add(a.StockId);

                        if (newState.Count > 5) {
                            newState.RemoveAt(0);
                        }

                        AppSettings.RecentStockIds = newState;

                        return newState;
                    }

                    var stateWithStock = new List<StockId>(state);
                    stateWithStock.Add(a.StockId);

                    // Example: [A,B,C,D,E] plus F has six items, so A at index 0 is removed,
                    // leaving [B,C,D,E,F].
                    if (stateWithStock.Count > 5) {
                        stateWithStock.RemoveAt(0);
                    }

                    AppSettings.RecentStockIds = stateWithStock;

                    return stateWithStock;

                case Actions.ClearStock a:
                    
               
                    
                    StockId stockId;
                    // The id to keep is taken from the saved list, not from the current store
                    // state.
                    if (AppSettings.RecentStockIds.Count != 0)
                    {
                        stockId = AppSettings.RecentStockIds.Last();
                    }
                    else
                    {
                        stockId = new StockId("AALI", MarketType.RG);
                    }

                    // The saved history is emptied while the returned state still holds one id.
                    // The next AddStock sees the empty saved list and starts a fresh history
                    // without that id.
                    AppSettings.RecentStockIds = new List<StockId>();

                    return new List<StockId>() { stockId };
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(RecentStockIdsStore)}.");
        }

        public IAction AddStock(StockId stockId) =>
            Dispatch(new Actions.AddStock(stockId));

        public IAction AddStock(string stockCode) =>
            Dispatch(new Actions.AddStock(new StockId(stockCode, MarketType.RG)));

        public IAction ClearStock() =>
            Dispatch(new Actions.ClearStock());

        static class Actions
        {
            public class AddStock : IAction
            {
                public StockId StockId { get; }

                public AddStock(StockId stockId)
                {
                    StockId = stockId;
                }
            }

            public class ClearStock : IAction
            {
                public ClearStock()
                {
                    
                }
            }
        }
    }
}
