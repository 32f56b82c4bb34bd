/*
 * Holds the list of trading accounts as store state, starting at null. SetTradingAccounts makes
 * the given list the state, and Clear both resets IsSyariahAcc to false and sets the state back to
 * null.
 */
using System;
using System.Collections.Generic;
using POST.DataSources.AthenaMessages.Responses;
using Redux;

namespace POST.Stores
{
    /// <summary>
    /// The signed-in user's trading accounts; IsSyariahAcc is set by whoever loads them.
    /// </summary>
    public class TradingAccountsStore : Store<IReadOnlyList<TradingAccount>>
    {
        public TradingAccountsStore() : base(Reduce, null) { }

        /// <summary>
        /// A plain property outside the reduced state, so setting it dispatches nothing; only Clear
        /// resets it.
        /// </summary>
        public bool IsSyariahAcc { get; set; }

        static IReadOnlyList<TradingAccount> Reduce(IReadOnlyList<TradingAccount> state, IAction action)
        {
            switch (action)
            {
                case Actions.SetTradingAccounts a:
                    // The list carried by the action becomes the state as it is, and a null list
                    // reads the same as a cleared store.
                    return a.TradingAccounts;
                case Actions.Clear _:
                    return null;
            }

            // Every action other than the two nested below throws here.
            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(TradingAccountsStore)}.");
        }

        public IAction SetTradingAccounts(List<TradingAccount> tradingAccounts) => Dispatch(new Actions.SetTradingAccounts(tradingAccounts));

        public IAction Clear()
        {
            IsSyariahAcc = false;
            return Dispatch(new Actions.Clear());
        }

        static class Actions
        {
            public class SetTradingAccounts : IAction
            {
                public IReadOnlyList<TradingAccount> TradingAccounts { get; }

                public SetTradingAccounts(IReadOnlyList<TradingAccount> tradingAccounts) => TradingAccounts = tradingAccounts;
            }

            public class Clear : IAction { }
        }
    }
}
