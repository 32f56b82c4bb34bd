/*
 * Shows a modal confirmation card with the withdrawal details entered on a fund withdrawal page
 * and, on Execute, sends the cash withdrawal request through AthenaClient. The constructor stores
 * every value in fields and builds the form once, so the form builder and the submit method read
 * the same captured data. The reply message is split into lines: a first line of "true" shows a
 * toast, closes all popups and returns navigation to the root page. Any other reply, or any
 * exception, swaps this popup's Content for an error card. After that, the originating page's
 * input is cleared.
 */
using POST.Controls;
using POST.DataSources;
using POST.Extensions;
using POST.Pages;
using POST.Services;
using POST.Pages.PortfolioPages;

using System;
using System.Linq;

using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

using Constants = POST.Constants;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using System.Threading;
using POST.DataSources.AthenaMessages.Responses;
using Rg.Plugins.Popup.Services;

namespace POST.Dialogs
{
    public class FundWithdrawalConfirmation : PopupPage
    {
        /// <summary>
        /// Set only by the constructor and never reassigned. The form shows these values and
        /// OnConfirmCreateAsync sends them. The pin is sent but never displayed.
        /// </summary>
        BankAccount bankAccount;
        string brokerAccountId;
        string pin;
        DateTime dateRequested;
        decimal amount;
        string amountWords;

        /// <summary>
        /// Page that opened this popup, used only to clear its input once a submission attempt
        /// finishes.
        /// </summary>
        FundWithdrawalPage fundWithdrawalPage;

        /// <summary>
        /// Title of the confirmation card; the error card uses its own title text.
        /// </summary>
        string GetTitle() => "Fund Withdrawal Confirmation";

        /// <summary>
        /// Both the confirmation card and the error card use this color for their title bar.
        /// </summary>
        Color GetTitleBackgroundColor() => Constants.Colors.FieldNameColor;

        /// <summary>
        /// Builds the whole form right away, so values passed here cannot be changed later without
        /// rebuilding Content.
        /// </summary>
        public FundWithdrawalConfirmation(
            BankAccount bankAccount,
            string brokerAccountId,
            string pin,
            DateTime dateRequested,
            decimal amount,
            string amountWords,
            FundWithdrawalPage fundWithdrawalPage)
        {
            this.bankAccount = bankAccount;
            this.brokerAccountId = brokerAccountId;
            this.pin = pin;
            this.dateRequested = dateRequested;
            this.amount = amount;
            this.amountWords = amountWords;

            this.fundWithdrawalPage = fundWithdrawalPage;

            // Tapping outside the card does not dismiss it, so only the Execute, Cancel or OK
            // paths close the popup.
            CloseWhenBackgroundIsClicked = false;

            // Scales the card in from 1.2 to normal over 400 ms and out toward 0.8 over 300 ms,
            // both anchored at the center.
            Animation = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            // Passes 0 for translationX, so the card sits centered with no horizontal offset.
            Content = GetFormView(0);
        }

        /// <summary>
        /// Stacks a title bar, seven caption/value rows and a two-button row into a 300-wide card
        /// shifted horizontally by translationX. Each detail row is a Grid with no column
        /// definitions, so caption and value share one cell. The caption sits at the start, and the
        /// value is end-aligned with a 10-unit right margin, so they appear at opposite edges.
        /// </summary>
        View GetFormView(double translationX)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                Spacing = 1,
                BackgroundColor = POST.Constants.Colors.PageBackgroundDialogColor,
                TranslationX = translationX,
                Children =
                {
                    new StackLayout {
                        // Title bar: a white label on the shared title color with 10 units of
                        // padding.
                        Children = {
                            new Label {
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                FontSize = 15.0,
                                TextColor = Color.White
                            }
                        },
                        Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor()
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                // Account row shows the broker account id exactly as passed in.
                                Text = "Account",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label
                            {
                                Text = brokerAccountId,
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                // The value is formatted with "N0": group separators and no
                                // decimal places, using the current culture. So 1500000.75
                                // displays as "1,500,001" in an English culture, while the
                                // unrounded decimal is what gets sent.
                                Text = "Amount",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label
                            {
                                Text = amount.ToString("N0"),
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                // Shows the caller-supplied words for the amount as given; nothing
                                // here checks that they match the number.
                                Text = "In Words",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label
                            {
                                Text = amountWords,
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                // The display uses weekday, day, abbreviated month and year, while
                                // the request body sends the same date as dd-MM-yyyy.
                                Text = "Request Date",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label {
                                Text = dateRequested.ToString("ddd, dd MMM yyyy"),
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                // The three bank rows come from the BankAccount object. Its
                                // RdnAccountNumber is sent with the request but not shown.
                                Text = "Bank Name",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label {
                                Text = bankAccount.BankName,
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                Text = "Account No",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label {
                                Text = bankAccount.BankAccountNumber,
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid {
                        Padding = new Thickness(10),
                        Children =
                        {
                            new Label
                            {
                                Text = "Account Name",
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                TextColor = POST.Constants.Colors.PageTextDialogColor
                            },
                            new Label
                            {
                                FontSize = 13.0,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                Text = bankAccount.BankAccountHolderName,
                                TextColor = POST.Constants.Colors.PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End
                            }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                        }
                    },
                    new Grid
                    {
                        Padding = new Thickness(5, 20, 5, 10),
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {},
                            new ColumnDefinition {}
                        },
                        Children =
                        {
                            new Button {
                                // Execute is placed in column 0 and runs the submit method. The
                                // popup is disabled while that call is in flight.
                                Text = "Execute",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                BackgroundColor = Constants.Colors.Accent,
                                TextColor = Color.White,
                                Command = new Command(async () => { await OnConfirmCreateAsync(); })
                            }.Apply(button => { Grid.SetColumn(button, 0); }),
                            new Button {
                                Text = "Cancel",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                BackgroundColor = Color.FromRgb(242, 242, 242),
                                TextColor = Color.Black,
                                Command = new Command(async () => {
                                    // Cancel pops every popup on the stack, not just this one, and
                                    // only when the stack is non-null and non-empty. Unlike the
                                    // error card's OK button, it leaves the underlying navigation
                                    // stack where it is.
                                    if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAllAsync();
                                    }
                                })
                            }.Apply(button => { Grid.SetColumn(button, 1); })
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds the 250-wide status card that replaces the form after a failed submission, with
        /// the message text below a title bar. The grid declares two equal columns but holds only
        /// the OK button in column 1, so the button fills the right half.
        /// </summary>
        View GetErrorView(string errorMessage, double translationX)
        {
            return new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 250,
                BackgroundColor = POST.Constants.Colors.PageBackgroundDialogColor,
                TranslationX = translationX,
                Children =
                {
                    new StackLayout {
                        // Title bar for the status card, in the same color as the form's title
                        // bar.
                        Children = {
                            new Label
                            {
                                Text = "Fund Withdrawal Request Status",
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        },
                        Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor()
                    },
                    new Label {
                        TextColor = POST.Constants.Colors.PageTextDialogColor,
                        FontSize = 13.0,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                        Margin = new Thickness(20, 10, 20, 20),
                        Text = errorMessage
                    },
                    new Grid {
                        Padding = new Thickness(10, 20, 10, 10),
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {},
                            new ColumnDefinition {}
                        },
                        Children =
                        {
                            new Button {
                                // OK is the only way out of the error card, since background taps
                                // are disabled.
                                Text = "OK",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                BackgroundColor = Color.FromRgb(242, 242, 242),
                                TextColor = Color.Black,
                                Command = new Command(async () => {
                                    // Same guarded pop-all as Cancel, so PopAllAsync is not called
                                    // on an empty or null stack.
                                    if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAllAsync();
                                    }

                                    // Runs whether or not any popup was popped, returning the main
                                    // navigation stack to its root page.
                                    await MainPage.NavigationPage.PopToRootAsync();
                                })
                            }.Apply(button => { Grid.SetColumn(button, 1); })
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Submits the withdrawal, then decides from the reply text whether to close everything or
        /// show the error card. Failures never propagate: every exception is caught, and ClearInput
        /// runs after success, a failure reply or a caught exception alike.
        /// </summary>
        async Task OnConfirmCreateAsync()
        {
            try
            {
                // Disabling the popup blocks further taps on Execute while the request is pending,
                // which prevents a duplicate submission. The finally block turns it back on on
                // every path.
                IsEnabled = false;

                // The date is sent as dd-MM-yyyy. The token source cancels 20 seconds after it is
                // created, and any exception raised by this call goes to the catch below.
                OperationResponse response = await AthenaClient.Current.PlaceCashWithdrawAsync(
                    brokerAccountId,
                    pin,
                    dateRequested.ToString("dd-MM-yyyy"),
                    amount,
                    amountWords,
                    bankAccount.BankAccountNumber,
                    bankAccount.RdnAccountNumber,
                    bankAccount.BankAccountHolderName,
                    "1",
                    new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token
                );

                var result = response.Message.Split(new[] { "\n" }, StringSplitOptions.None);
                // Split with StringSplitOptions.None returns at least one element even for an
                // empty message.
                if (result.Count() > 0)
                {
                    // Exact, case-sensitive comparison. Because the split is on "\n" only, a first
                    // line of "True" or one ending in "\r" is treated as a failure.
                    if (result[0] == "true")
                    {
                        // The toast comes from the platform's IToastMessage implementation
                        // resolved through DependencyService.
                        DependencyService.Get<IToastMessage>().Show("Fund Withdrawal Request sent.");
                        // Closes this popup and any others stacked above the page before the
                        // navigation reset.
                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAllAsync();
                        }
                        // Returns to the root page so the withdrawal form is no longer on the
                        // stack after a successful request.
                        await MainPage.NavigationPage.PopToRootAsync();
                    }
                    else
                    {
                        // Replaces the form in place, so the popup stays open showing the reason.
                        // If the reply has no second line, result[1] throws, and the catch shows
                        // the generic message instead.
                        Content = GetErrorView($"Fund Withdrawal Request Failed. {result[1]}!", 0);
                    }
                }
            }
            catch
            {
                // Catches every exception, including a null response or Message, a timeout or a
                // failed call, and shows one generic message without any detail.
                Content = GetErrorView("Fund Withdrawal Request Failed", 0);
            }
            finally
            {
                // Re-enables the popup so the error card's OK button can be tapped.
                IsEnabled = true;
            }
            // Clears the originating page's fields after every attempt, including failed ones, so
            // the user re-enters values before retrying.
            fundWithdrawalPage.ClearInput();
        }
    }
}
