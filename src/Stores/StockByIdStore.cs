/*
 * Indexes stocks by StockId in a Redux store. Init or Init2 builds the whole dictionary from one
 * of two init message formats and replaces whatever was there before. UpdateQuotes then applies
 * quote messages to the Stock objects already stored. Quote updates change those objects in place
 * and return the same dictionary, so only an init produces a new state reference. A quote can only
 * reach a stock that an earlier init created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POST.DataSources.DataFeedMessages;
using POST.Extensions;
using POST.Models;
using Redux;

// ReSharper disable once CheckNamespace
namespace POST.Stores
{
    public class StockByIdStore : Store<IReadOnlyDictionary<StockId, Stock>>
    {
        public StockByIdStore() : base(Reduce, new Dictionary<StockId, Stock>())
        {
        }

        private static IReadOnlyDictionary<StockId, Stock> Reduce(IReadOnlyDictionary<StockId, Stock> state,
            IAction action)
        {
            switch (action)
            {
                case Actions.Init init:
                    // Builds one Stock per message through TrySelect, groups the results by
                    // StockId and keeps the last of each group, so a duplicate id resolves to the
                    // later message. For example, two messages with the same code and market type
                    // give a single entry built from the second one.
                    return init.StockInitMessages
                        .TrySelect(stockInitMessage => new Stock(stockInitMessage.StockCode, stockInitMessage.MarketType,
                            stockInitMessage.StockName, stockInitMessage.SharesPerLot, stockInitMessage.TotalShare,
                            stockInitMessage.Remarks, stockInitMessage.PrevPrice))
                        .GroupBy(stock => stock.Id)
                        .ToDictionary(group => group.Key, stocks => stocks.Last());
                case Actions.Init2 init2:
                    // Works the same way as Init, but reads StockInitMessage2's fields, using
                    // remarks2 as the remarks. The keying and the last-wins handling of duplicates
                    // are identical.
                    return init2.StockInitMessages
                        .TrySelect(stockInitMessage => new Stock(stockInitMessage.code, stockInitMessage.MarketType,
                            stockInitMessage.name, stockInitMessage.sharesPerLot, stockInitMessage.totalShares,
                            stockInitMessage.remarks2, stockInitMessage.PrevPrice))
                        .GroupBy(stock => stock.Id)
                        .ToDictionary(group => group.Key, stocks => stocks.Last());
                case Actions.UpdateQuotes updateQuotes:
                    foreach (var stockQuoteMessage in updateQuotes.StockQuoteMessages)
                    {
                        // The key combines code and market type. A quote with a matching code but
                        // a different market type therefore finds no entry.
                        var stockId = new StockId(stockQuoteMessage.StockCode, stockQuoteMessage.MarketType);
                        // Quotes for stocks not in the dictionary are skipped, and no entry is
                        // added for them.
                        if (state.TryGetValue(stockId, out var stock))
                        {
                            stock.UpdateWithStockQuote(stockQuoteMessage.Previous, stockQuoteMessage.Open, stockQuoteMessage.High,
                                stockQuoteMessage.Low,
                                stockQuoteMessage.Last, stockQuoteMessage.Volume, stockQuoteMessage.Value,
                                stockQuoteMessage.Frequency,
                                stockQuoteMessage.BestBidPrice, stockQuoteMessage.BestBidVolume,
                                stockQuoteMessage.BestOfferPrice,
                                stockQuoteMessage.BestOfferVolume, stockQuoteMessage.LastTradeVolume,
                                stockQuoteMessage.TotalForeignSellVolume,
                                stockQuoteMessage.TotalForeignSellValue, stockQuoteMessage.TotalForeignSellFrequency,
                                stockQuoteMessage.TotalForeignBuyVolume,
                                stockQuoteMessage.TotalForeignBuyValue, stockQuoteMessage.TotalForeignBuyFrequency,
                                stockQuoteMessage.TotalDomesticSellVolume,
                                stockQuoteMessage.TotalDomesticSellValue, stockQuoteMessage.TotalDomesticSellFrequency,
                                stockQuoteMessage.TotalDomesticBuyVolume,
                                stockQuoteMessage.TotalDomesticBuyValue, stockQuoteMessage.TotalDomesticBuyFrequency);
                        }
                    }

                    // The same dictionary instance is returned, because only the Stock objects
                    // inside it changed.
                    return state;
                default:
                    // Any action type without a case here fails the dispatch with
                    // NotImplementedException.
                    throw new NotImplementedException(
                        $"Action {action.GetType()} is not supported in {nameof(StockByIdStore)}.");
            }
        }

        private static class Actions
        {
            public class Init : IAction
            {
                public Init(IReadOnlyCollection<StockInitMessage> stockInitMessages)
                {
                    // A null collection is refused when the action is built. An empty one is
                    // accepted, and Init with it yields an empty dictionary.
                    StockInitMessages = stockInitMessages ?? throw new ArgumentNullException(nameof(stockInitMessages));
                }

                public IReadOnlyCollection<StockInitMessage> StockInitMessages { get; }
            }

            public class Init2 : IAction
            {
                public Init2(IReadOnlyCollection<StockInitMessage2> stockInitMessages)
                {
                    StockInitMessages = stockInitMessages ?? throw new ArgumentNullException(nameof(stockInitMessages));
                }

                public IReadOnlyCollection<StockInitMessage2> StockInitMessages { get; }
            }

            public class UpdateQuotes : IAction
            {
                public UpdateQuotes(IReadOnlyCollection<StockQuoteMessage> stockQuoteMessages)
                {
                    // An empty quote collection is allowed and leaves every stock as it was.
                    StockQuoteMessages =
                        stockQuoteMessages ?? throw new ArgumentNullException(nameof(stockQuoteMessages));
                }

                public IReadOnlyCollection<StockQuoteMessage> StockQuoteMessages { get; }
            }
        }

        public IAction Init(IReadOnlyCollection<StockInitMessage> stockInitMessages)
        {
            return Dispatch(new Actions.Init(stockInitMessages));
        }

        public IAction Init2(IReadOnlyCollection<StockInitMessage2> stockInitMessages)
        {
            return Dispatch(new Actions.Init2(stockInitMessages));
        }

        public IAction UpdateQuotes(IReadOnlyCollection<StockQuoteMessage> stockQuoteMessages)
        {
            return Dispatch(new Actions.UpdateQuotes(stockQuoteMessages));
        }
    }
}
