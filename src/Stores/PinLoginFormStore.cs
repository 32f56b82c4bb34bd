/*
 * Holds the PIN login form, whose only input here is the broker account id, and keeps that id in
 * step with AppSettings. The initial form is built from the saved AppSettings.BrokerAccountId.
 * SetBrokerAccountId saves the new id and returns a fresh form, while Clear sets the saved id to
 * null and returns a form with a null id. Each action yields a new PinLoginForm instance.
 */
using Redux;
using POST.Models;
using System;

namespace POST.Stores
{
    public class PinLoginFormStore : Store<PinLoginForm>
    {
        public PinLoginFormStore()
            : base(Reduce, new PinLoginForm(AppSettings.BrokerAccountId))
        {
        }

        static PinLoginForm Reduce(PinLoginForm state, IAction action)
        {
            switch (action)
            {
                case Actions.SetBrokerAccountId a:
                    // The id is saved before the form is returned, so a store built later starts
                    // from the same id.
                    AppSettings.BrokerAccountId = a.BrokerAccountId;
                    return new PinLoginForm(a.BrokerAccountId);

                case Actions.Clear a:
                    AppSettings.BrokerAccountId = null;
                    return new PinLoginForm(null);
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(PinLoginFormStore)}.");
        }

        public IAction SetBrokerAccountId(string brokerAccountId) =>
            Dispatch(new Actions.SetBrokerAccountId(brokerAccountId));

        public IAction Clear() =>
            Dispatch(new Actions.Clear());

        static class Actions
        {
            public class SetBrokerAccountId : IAction
            {
                public string BrokerAccountId { get; }

                public SetBrokerAccountId(string brokerAccountId)
                {
                    // Null is refused here; Clear is the only way to reach a null id.
                    BrokerAccountId = brokerAccountId ?? throw new ArgumentNullException(nameof(brokerAccountId));
                }
            }

            public class Clear : IAction
            {
                public Clear()
                {
                }
            }
        }
    }
}
