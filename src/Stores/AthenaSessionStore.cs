/*
 * Holds the current session as a Redux store whose state starts as null. Login sets the given
 * session and Logout clears it. The two account actions rebuild the session with the same user id
 * and client: one sets the chosen account id and false, the other sets no account and true. Each
 * public method dispatches its action and returns what Dispatch returns.
 */
using System;
using POST.Models;
using Redux;

namespace POST.Stores
{
    /// <summary>
    /// The signed-in session: null until login and after logout; choosing a broker account, or none,
    /// keeps the user and the session's client.
    /// </summary>
    public class AthenaSessionStore : Store<AthenaSession>
    {
        /// <summary>
        /// The initial state is null, meaning nobody is signed in.
        /// </summary>
        public AthenaSessionStore() : base(Reduce, null) { }

        static AthenaSession Reduce(AthenaSession state, IAction action)
        {
            switch (action)
            {
                case Actions.Login a:
                    return a.Session;
                case Actions.Logout _:
                    return null;
                case Actions.UseBrokerAccount a:
                    // Both account actions read state.UserId, so they expect a signed-in state.
                    return new AthenaSession(state.UserId, a.BrokerAccountId, false, state.Client);
                case Actions.UseAppWithoutBrokerAccount _:
                    return new AthenaSession(state.UserId, null, true, state.Client);
            }

            // Action types not listed above throw instead of leaving the state unchanged.
            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(AthenaSessionStore)}.");
        }

        public IAction Login(AthenaSession session) => Dispatch(new Actions.Login(session));

        public IAction Logout() => Dispatch(new Actions.Logout());

        public IAction UseBrokerAccount(string brokerAccountId) => Dispatch(new Actions.UseBrokerAccount(brokerAccountId));

        public IAction UseAppWithoutBrokerAccount() => Dispatch(new Actions.UseAppWithoutBrokerAccount());

        static class Actions
        {
            public class Login : IAction
            {
                public AthenaSession Session { get; }

                /// <summary>
                /// A null session is rejected here, so only Logout can leave the state null.
                /// </summary>
                public Login(AthenaSession session) => Session = session ?? throw new ArgumentNullException(nameof(session));
            }

            public class Logout : IAction { }

            public class UseBrokerAccount : IAction
            {
                public string BrokerAccountId { get; }

                /// <summary>
                /// The id is not checked, so a null passes through to the session.
                /// </summary>
                public UseBrokerAccount(string brokerAccountId) => BrokerAccountId = brokerAccountId;
            }

            public class UseAppWithoutBrokerAccount : IAction { }
        }
    }
}
