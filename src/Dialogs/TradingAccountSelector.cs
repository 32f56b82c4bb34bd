/*
 * Shows a popup that lists the user's trading accounts, lets them log into one with a PIN, or lets
 * them go on without an account. OnAppearing subscribes to three stores: TradingAccounts,
 * PinLoginForm and AthenaSession. Their changes are merged into one snapshot of all three states,
 * and each new snapshot makes UpdateStackAsync rebuild the account list. Until accounts are
 * loaded, a spinner shows while the session client is polled, and the result is written back into
 * the store. Tapping a row selects that account in PinLoginForm, so its row turns into a PIN form,
 * and submitting the PIN runs PinLoginAsync. OnDisappearing disposes the subscriptions and cancels
 * the token shared by the polling and the logins.
 */
namespace POST.Dialogs
{
    using Plugin.Settings;
    using POST.Constants;
    using POST.DataSources.AthenaMessages.Responses;
    using POST.Models;
    using POST.Services;
    using Redux;

    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Enums;
    using Rg.Plugins.Popup.Services;

    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    using static POST.Extensions.KotlinStandard;
    using AnimationBase = Rg.Plugins.Popup.Animations.Base.BaseAnimation;

    /// <summary>
    /// The layout is a fixed-size card with four grid rows: logo, title, a scrolling account list
    /// and a footer to continue without an account. The list is rebuilt in full on every store
    /// change.
    /// </summary>
    public class TradingAccountSelector : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Holds the subscriptions made in OnAppearing. They are disposed and the collection is
        /// cleared in OnDisappearing, so reopening the popup does not stack duplicate handlers.
        /// </summary>
        private readonly System.Collections.Generic.ICollection<IDisposable> _observers;

        /// <summary>
        /// Wraps _stack so a long account list scrolls inside the star-sized grid row instead of
        /// stretching the card.
        /// </summary>
        private readonly ScrollView ScrollView_;

        /// <summary>
        /// Holds one view per account, or a spinner. Every UpdateStackAsync call clears and refills
        /// it.
        /// </summary>
        private readonly StackLayout _stack;

        private readonly Grid Grid_;

        /// <summary>
        /// OnAppearing creates a new source each time, and OnDisappearing cancels it and sets the
        /// field to null. Its token ends the account polling loop and is linked into each PIN
        /// login's timeout token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Kept as a field so SetLogo can swap its source after construction.
        /// </summary>
        private Image imgLogo;


        public TradingAccountSelector()
        { 

            this._observers = new System.Collections.Generic.List<IDisposable>();


            // Tapping outside the card closes the popup.
            CloseWhenBackgroundIsClicked = true;
            // The card grows in from 1.2 scale and shrinks out to 0.8, both centered, with the
            // background animating as well.
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Xamarin.Forms.Easing.SinOut,
                EasingOut = Xamarin.Forms.Easing.SinIn,
                HasBackgroundAnimation = true,
            };

            // Vertical container for the account rows; UpdateStackAsync replaces its children.
            this._stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromRgb(92, 0, 0),
                Padding = new Thickness(5),


            };

            this.ScrollView_ = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill,
                Content = this._stack,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always
            };

            // A fixed 250 by 394 card centered on screen. Its height bounds how much of the list
            // is visible at once.
            this.Grid_ = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 250.0,
                HeightRequest = 394,
                Padding = new Thickness(
                      left: 10.0,
                      top: 20.0,
                      right: 10.0,
                      bottom: 20.0),
                BackgroundColor = Xamarin.Forms.Color.FromRgb(102, 0, 0)
            };
            // Rows 0, 1 and 3 size to their content, and row 2 is star-sized. The scroll view in
            // row 2 therefore gets whatever height the logo, title and footer leave inside the 394
            // card.
            this.Grid_.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.Grid_.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.Grid_.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            this.Grid_.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


            // Starts with the default image; SetLogo may replace it once the page appears.
            this.imgLogo = new Image
            {
                Source = "logo.png",
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 10),
            };

            var lblUserDashBoard = new Label
            {
                Text = "Choose a Trading Account",
                Margin = new Thickness(0, 0, 0, 10),
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                FontSize = 15,
                TextColor = POST.Constants.Colors.FieldValueDefaultColor,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // Both labels sit in one grid cell: the text on the left and a right-aligned chevron
            // overlaid on the right, so the row reads as a link.
            var continueWithoutAccount = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children =
                    {
                        new Label
                        {
                            Text = "Continue without an account",
                            Margin = new Thickness(20, 15, 20, 10),
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                            FontSize = 15,
                        },
                        new Label
                        {
                            Text = "›",
                            Margin = new Thickness(20, 15, 20, 10),
                            HorizontalTextAlignment = TextAlignment.End,
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                            FontSize = 15,
                        },
                    },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // PinLoginAsync sets IsEnabled to false while a login runs, so taps
                            // here are ignored during it. Otherwise the session switches to
                            // account-less use and the popup closes.
                            Command = new Command(async () => {
                                   if (IsEnabled)
                                    {
                                        Store.AthenaSession.UseAppWithoutBrokerAccount();

                                        // The pop is guarded so it only happens when the popup
                                        // stack has at least one page.
                                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                            await PopupNavigation.Instance.PopAsync();
                                    }
                             })
                        },
                    }
            };

            // Each view goes into column 0 of its row, matching the four row definitions above.
            this.Grid_.Children.Add(this.imgLogo, 0, 0);
            this.Grid_.Children.Add(lblUserDashBoard, 0, 1);
            this.Grid_.Children.Add(this.ScrollView_, 0, 2);
            this.Grid_.Children.Add(continueWithoutAccount, 0, 3);

            this.Content = this.Grid_;

        }

        /// <summary>
        /// Picks one of two bundled images from the TradingAccounts store's IsSyariahAcc flag. It
        /// runs on appear and again after accounts are fetched, because the fetch recomputes that
        /// flag.
        /// </summary>
        private void SetLogo()
        {
            if (!Store.TradingAccounts.IsSyariahAcc)
            {
                imgLogo.Source = ImageSource.FromFile("logo.png");
            }
            else
            {
                imgLogo.Source = ImageSource.FromFile("icon_syariah.png");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A new source is needed on each appearance, because OnDisappearing cancels the
            // previous one and drops it.
            this._cancellationTokenSource = new CancellationTokenSource();
            SetLogo();

            // Each store's stream is mapped to a snapshot of all three states. The snapshot takes
            // the emitting store's new value and reads the other two with GetState, and the three
            // streams are then merged. Anonymous types compare member by member, so
            // DistinctUntilChanged drops a snapshot equal to the previous one. Example: tapping an
            // account sets its id in PinLoginForm, so the new snapshot differs only in that form
            // and the list is redrawn with that row's PIN box.
            this._observers.Add(
                    Store.TradingAccounts
                    .Select(
                        (tradingAccounts) =>
                            new { TradingAccounts = tradingAccounts, PinLoginForm = Store.PinLoginForm.GetState(), AthenaSession = Store.AthenaSession.GetState() })
                    .Merge(
                        Store.PinLoginForm
                            .Select(
                                (pinLoginForm) =>
                                    new { TradingAccounts = Store.TradingAccounts.GetState(), PinLoginForm = pinLoginForm, AthenaSession = Store.AthenaSession.GetState() })
                    )
                    .Merge(
                        Store.AthenaSession
                            .Select(
                                (athenaSession) =>
                                    new { TradingAccounts = Store.TradingAccounts.GetState(), PinLoginForm = Store.PinLoginForm.GetState(), AthenaSession = athenaSession })
                    )
                    .DistinctUntilChanged()
                    .Subscribe(
                        async (merged) => await this.UpdateStackAsync(merged.TradingAccounts, merged.PinLoginForm, merged.AthenaSession, this._cancellationTokenSource.Token)
                    )
            );

        }

        /// <summary>
        /// Disposes every subscription and cancels the shared token, which stops a running poll
        /// loop or an in-flight login. The field then stays null until the next OnAppearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            foreach (var observer in this._observers)
            {
                observer.Dispose();
            }

            this._observers.Clear();

            this._cancellationTokenSource.Cancel();
            this._cancellationTokenSource = null;


            base.OnDisappearing();
        }

        /// <summary>
        /// Rebuilds the list from one snapshot. Two comparisons pick each row's form. Selected in
        /// PinLoginForm and also the session's account: a highlighted "Logged in" row that closes
        /// the popup. Selected only: a PIN entry with an OK button. The session's account only: a
        /// "Logged in" row that selects it. Neither: a plain row with a chevron that selects it. A
        /// null list means accounts are not loaded yet, so the method shows a spinner and polls for
        /// them.
        /// </summary>
        private async Task UpdateStackAsync(System.Collections.Generic.IReadOnlyList<TradingAccount> tradingAccounts, PinLoginForm pinLoginForm, AthenaSession athenaSession, CancellationToken cancellationToken)
        {
            // Clearing first makes each call replace the whole list, including a spinner left by
            // an earlier call.
            this._stack.Children.Clear();

            if (tradingAccounts != null)
            {
                foreach (var tradingAccount in tradingAccounts)
                {
                    // The ?. makes a null form yield null on the left side instead of throwing.
                    if (pinLoginForm?.BrokerAccountId == tradingAccount.BrokerAccountId)
                    {
                        // The session state is read without a null check, so it must be present
                        // whenever an account list is drawn.
                        if (athenaSession.BrokerAccountId == tradingAccount.BrokerAccountId)
                        {
                            // The darker background marks the selected account.
                            this._stack.Children.Add(
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    BackgroundColor = Color.FromRgb(136, 0, 0),
                                    Children =
                                    {
                                    new Label
                                    {
                                        Text = tradingAccount.BrokerAccountId + " - " + tradingAccount.CustomerName,
                                        Margin = new Thickness(20, 20, 20, 0),
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                        FontSize = 15,
                                    },
                                    new Label
                                    {
                                        Text = "Logged in",
                                        TextColor = Color.FromRgba(255, 255, 255, 204),
                                        Margin = new Thickness(20, 10, 20, 20),
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                        FontSize = 13,
                                    }
                                    },
                                    GestureRecognizers =
                                    {
                                        new TapGestureRecognizer
                                        {
                                            Command = new Command(async () => {
                                                // Tapping the account that is already active only
                                                // closes the popup and leaves the session unchanged.
                                                if (IsEnabled && PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                                    await PopupNavigation.Instance.PopAsync();
                                            })
                                        },
                                    }
                                }
                            );
                        } 
                        else 
                        {
                            // Both locals are declared before the row is built, so each control's
                            // handler can disable its sibling. The assignment expressions inside
                            // the initializer set both before any handler can run.
                            Entry entryPin = null;
                            Button btnEntryPin = null;
                            this._stack.Children.Add(
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    BackgroundColor = Color.FromRgb(136, 0, 0),
                                    Children =
                                    {
                                        new Label
                                        {
                                            Text = tradingAccount.BrokerAccountId + " - " + tradingAccount.CustomerName,
                                            Margin = new Thickness(20, 20, 20, 0),
                                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                            FontSize = 15,
                                        },
                                        new StackLayout
                                        {
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.Start,
                                            Orientation = StackOrientation.Horizontal,
                                            Margin = new Thickness(20, 10, 12, 20),
                                            Children =
                                            {
                                                (entryPin = new Entry
                                                {
                                                    Placeholder = "PIN",
                                                    IsPassword = true,
                                                    Keyboard = Keyboard.Default,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    FontSize = 13,
                                                    ReturnType = ReturnType.Go,
                                                    ReturnCommand = new Command (async (arg) => {
                                                            // The entry's ReturnCommandParameter is set to the
                                                            // entry itself below, so arg is this Entry when Go
                                                            // is pressed.
                                                            if (IsEnabled && arg is Entry entry)
                                                            {
                                                                // Both controls are disabled so the PIN cannot be
                                                                // submitted twice. They are re-enabled after
                                                                // PinLoginAsync returns, whatever its result.
                                                                entry.IsEnabled = false;

                                                                if (btnEntryPin != null)
                                                                    btnEntryPin.IsEnabled = false;

                                                                // The login token is cancelled after 30 seconds or
                                                                // when the popup disappears, whichever comes first,
                                                                // through a token linked to both sources.
                                                                var timeoutCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                                                                await PinLoginAsync(tradingAccount, entry.Text, CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, timeoutCancellationTokenSource.Token).Token);

                                                                entry.IsEnabled = true;

                                                                if (btnEntryPin != null)
                                                                    btnEntryPin.IsEnabled = true;
                                                            }
                                                        })
                                                }.Apply((it) => {
                                                    // Passing the entry as the command parameter lets
                                                    // ReturnCommand read the typed PIN from arg.
                                                    it.ReturnCommandParameter = it;
                                                })),
                                                (btnEntryPin = new Button
                                                {
                                                    Text = "OK",
                                                    BackgroundColor = Color.Transparent,
                                                    TextColor = Colors.Accent,
                                                    FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                                    FontSize = 15,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    WidthRequest = 20,
                                                    Padding = new Thickness(0),
                                                    Margin = new Thickness(0)

                                                }).Apply((it) => {
                                                    // Same flow as the Go key: disable both controls,
                                                    // log in with a 30 second token linked to the page
                                                    // token, then re-enable.
                                                    it.Clicked += async (object sender, EventArgs args) => {
                                                        if (IsEnabled && sender is Button btnTmp)
                                                        {
                                                            btnTmp.IsEnabled = false;

                                                            if (entryPin != null)
                                                                entryPin.IsEnabled = false;

                                                            var timeoutCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                                                            // The PIN is read from the sibling entry, because
                                                            // the button has no text input of its own.
                                                            await PinLoginAsync(tradingAccount, entryPin.Text, CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, timeoutCancellationTokenSource.Token).Token);

                                                            btnTmp.IsEnabled = true;

                                                            if (entryPin != null)
                                                                entryPin.IsEnabled = true;
                                                        }
                                                    };
                                                })
                                            }
                                        },
                                    },
                                }
                            );
                        }
                    } else if (athenaSession.BrokerAccountId == tradingAccount.BrokerAccountId) {
                        // The faint background marks the session's current account while a
                        // different account, or none, is selected. Tapping it selects it, and the
                        // next rebuild shows its PIN form.
                        this._stack.Children.Add(
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                BackgroundColor = Color.FromRgba(255, 255, 255, 17),
                                Children =
                                    {
                                    new Label
                                    {
                                        Text = tradingAccount.BrokerAccountId + " - " + tradingAccount.CustomerName,
                                        Margin = new Thickness(20, 20, 20, 0),
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                        FontSize = 15,
                                    },
                                    new Label
                                    {
                                        Text = "Logged in",
                                        TextColor = Color.FromRgba(255, 255, 255, 204),
                                        Margin = new Thickness(20, 10, 20, 20),
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                        FontSize = 13,
                                    }
                                    },
                                GestureRecognizers =
                                    {
                                        new TapGestureRecognizer
                                        {
                                            // Only PinLoginForm changes here. That store change
                                            // comes back through the subscription and redraws this
                                            // row as a PIN form.
                                            Command = new Command(() => {
                                                if (IsEnabled)
                                                    Store.PinLoginForm.SetBrokerAccountId(tradingAccount.BrokerAccountId);
                                            })
                                        },
                                    }
                            }
                        );
                    } else {
                        // The grid overlays the account name and a right-aligned chevron in one
                        // cell.
                        this._stack.Children.Add(
                            new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                BackgroundColor = Color.FromRgba(255, 255, 255, 17),
                                Children =
                                {
                                    new Label
                                    {
                                        Text = tradingAccount.BrokerAccountId + " - " + tradingAccount.CustomerName,
                                        Margin = new Thickness(20),
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                        FontSize = 15,
                                    },
                                    new Label
                                    {
                                        Text = "›",
                                        Margin = new Thickness(20),
                                        HorizontalTextAlignment = TextAlignment.End,
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                        FontSize = 15,
                                    },
                                },
                                GestureRecognizers =
                                    {
                                        new TapGestureRecognizer
                                        {
                                            Command = new Command(() => {
                                                if (IsEnabled)
                                                    Store.PinLoginForm.SetBrokerAccountId(tradingAccount.BrokerAccountId);
                                            })
                                        },
                                    }
                            }
                        );
                    }
                }
            }
            else
            {
                // The spinner stays until a later rebuild clears the stack.
                this._stack.Children.Add(
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        Margin = new Thickness(20),
                    }
                );

                // Polls until a fetch returns without throwing or the token is cancelled. Any
                // exception leads to a 5 second wait and another attempt. If cancellation surfaces
                // as an exception, it is caught too, and the check at the top of the next pass
                // ends the loop.
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    try
                    {
                        // Uses the client from the current session state, not from the snapshot
                        // passed in.
                        var newTradingAccounts = await Store.AthenaSession.GetState().Client.GetTradingAccountsAsync(cancellationToken);

                        // A null result skips the store update and still ends the loop below, so
                        // the spinner stays.
                        if (newTradingAccounts != null)
                        {
                            var hasSyariahCustType = false;
                            if (newTradingAccounts != null && newTradingAccounts.Length > 0)
                            {
                                foreach (var tAcc in newTradingAccounts)
                                {
                                    // The flag becomes true as soon as any account's CustomerType
                                    // equals "S" or "K". An empty array leaves it false.
                                    if (tAcc.CustomerType == "S" || tAcc.CustomerType == "K")
                                    {
                                        hasSyariahCustType = true;
                                        break;
                                    }
                                }
                            }

                            // The flag is stored before the list is published, and SetLogo below
                            // reads it.
                            Store.TradingAccounts.IsSyariahAcc = hasSyariahCustType;


                            // This method does not draw the fetched rows itself. They appear when
                            // this store change reaches the subscription and starts another
                            // rebuild.
                            Store.TradingAccounts.SetTradingAccounts(newTradingAccounts.ToList());


                            SetLogo();
                        }

                        // Reached after any call that did not throw, whether its result was null
                        // or not, so the loop does not fetch again once the client answers.
                        break;
                    }
                    catch
                    {
                        // A fixed 5 second pause between failed attempts; this delay does not take
                        // the cancellation token.
                        await Task.Delay(5000);
                    }
                }
            }
        }

        /// <summary>
        /// Logs in with the PIN, then validates it; both must report success before the session
        /// switches to the account. The whole page is disabled while this runs, so every handler's
        /// IsEnabled check ignores taps. The finally block re-enables it on every path.
        /// </summary>
        private async Task PinLoginAsync(TradingAccount tradingAccount, string pin, CancellationToken cancellationToken)
        {
            IsEnabled = false;

            try
            {
                // A null or empty PIN shows a toast and returns without any network call, and the
                // finally block still re-enables the page.
                if (string.IsNullOrEmpty(pin))
                {
                    DependencyService.Get<IToastMessage>().Show("PIN not Provided");
                    return;
                }

                var loginResponse = await Store.AthenaSession.GetState().Client.PinLoginAsync(tradingAccount.BrokerAccountId, pin, cancellationToken);

                // If the login reports failure, validation is skipped and only a toast is shown.
                if (loginResponse.IsSuccessStatusMessage)
                {
                    // Validation takes the same linked token as the login, so the 30 second timeout
                    // and the popup closing end it too.
                    var validatePinResponse = await Store.AthenaSession.GetState().Client.PinValidateAsync(tradingAccount.BrokerAccountId, cancellationToken);

                    if (validatePinResponse.IsSuccessStatusMessage)
                    {
                        // The session switches first; closing the popup and the confirmation toast
                        // follow.
                        Store.AthenaSession.UseBrokerAccount(tradingAccount.BrokerAccountId);

                        // Pops only when the popup stack is non-empty, as in the other close
                        // paths.
                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAsync();

                        DependencyService.Get<IToastMessage>().Show("Using account " + tradingAccount.BrokerAccountId + " - " + tradingAccount.CustomerName);
                    }
                    else
                    {
                        DependencyService.Get<IToastMessage>().Show("Validate Pin Failed");
                    }
                }
                else
                {
                    DependencyService.Get<IToastMessage>().Show("Pin Login Failed");
                }
            }
            catch (Exception)
            {
                // Any exception from either call, including a cancellation from the timeout or
                // from the popup closing if it throws, is shown as this single generic message.
                DependencyService.Get<IToastMessage>().Show("Login Failed");
            }
            finally
            {
                IsEnabled = true;
            }
        }


    }
}
