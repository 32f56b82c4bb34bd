/*
 * Holds the login form and mirrors each change into AppSettings.LoginForm, where it also starts.
 * Set stores a given form, ClearPassword keeps only the user id, and Clear removes the form
 * entirely. Any other action throws.
 */
using POST.Models;
using System;
using Redux;
using static POST.Stores.LoginFormStore.Actions;

namespace POST.Stores
{
    public class LoginFormStore : Redux.Store<LoginForm>
    {
        public LoginFormStore() : base(Reduce, initialState: AppSettings.LoginForm) { }

        private static LoginForm Reduce(LoginForm state, IAction action)
        {
            switch (action)
            {
                case Set a:
                    // The form object is stored as given, with the same reference in the state and
                    // the setting.
                    var newState = a.Form;
                    AppSettings.LoginForm = newState;
                    return newState;

                case ClearPassword _:
                    // Keeps only UserId and nulls the other two fields, and this is also
                    // persisted. A null state here, after Clear or an empty setting, keeps no user.
                    var newStateWithoutPassword = new LoginForm(state?.UserId, null, null);
                    AppSettings.LoginForm = newStateWithoutPassword;
                    return newStateWithoutPassword;

                case Clear _:
                    // The setting is nulled too, so the form is not restored from settings
                    // afterwards.
                    AppSettings.LoginForm = null;
                    return null;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(LoginFormStore)}.");
            }
        }

        public IAction Set(LoginForm loginForm) => Dispatch(new Set(loginForm));

        public IAction ClearPassword() => Dispatch(new ClearPassword());

        public IAction Clear() => Dispatch(new Clear());

        internal static class Actions
        {
            public class Set : IAction
            {
                public LoginForm Form { get; }

                public Set(LoginForm form)
                {
                    // Refusing null keeps Clear as the only way to store a null form.
                    Form = form ?? throw new ArgumentNullException(nameof(form));
                }
            }

            public class ClearPassword : IAction { }

            public class Clear : IAction { }
        }
    }
}
