using System;
using Xamarin.Forms;
using POST.Extensions;
using POST.Constants;
using POST.Services;
using POST.DataSources;
using System.Threading;

namespace POST.Dialogs
{
    public partial class OrderDialog
    {
        /// <summary>
        /// Builds the buy-side volume step: a title bar, free-text entry with OK, All Limit and All
        /// Cash sizing buttons, and six quick-add buttons. translationX offsets the whole view
        /// horizontally.
        /// </summary>
        View GetVolumeEntryView_Buy(double translationX = 0) { return new StackLayout
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 250,
            BackgroundColor = Colors.PageBackgroundDialogColor,
            TranslationX = translationX,                    
            Children =
            {
                new StackLayout
                {
                    Padding = 10,
                    BackgroundColor = GetTitleBackgroundColor(),
                    Children =
                    {
                        new Label
                        {
                            Text = GetTitle(),
                            FontFamily = (string)Application.Current.Resources["DINProRegular"],
                            FontSize = 15,
                            TextColor = Color.White
                        },
                        new Label
                        {
                            Text = "Set Volume (Lot)",
                            FontFamily = (string)Application.Current.Resources["DINProRegular"],
                            FontSize = 15,
                            TextColor = Color.White
                        }
                    }
                },
                new Grid
                {
                    Padding = 10,
                    Margin = 0,
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = (double)60 },
                    },
                    Children =
                    {
                        entryVolume.Apply(entryVolume =>
                        {
                            // The shared entry is cleared each time this step is built so an
                            // earlier volume is not carried over.
                            entryVolume.Text = "";
                            Grid.SetColumn(entryVolume, 0);
                            // Focus is posted to the main thread queue so it runs after the entry
                            // has been placed in the layout; calling it directly here may happen
                            // before the view is attached.
                            Device.BeginInvokeOnMainThread(() => entryVolume.Focus());
                        }),
                        new Button
                        {
                            Text = "OK",
                            FontSize = 13,
                            FontFamily = (string)Application.Current.Resources["DINProMedium"],
                            Margin = 0,
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Colors.ButtonBackgroundOnWhiteColor,
                            Command = new Command(() =>
                            {
                                // Empty or whitespace input is treated as one lot rather than
                                // rejected.
                                if (string.IsNullOrWhiteSpace(entryVolume.Text)) {
                                    Lot = new Models.Primitives.Lot(1, SharesPerLot);
                                    // Setting Lot before replacing Content lets the form view be
                                    // built with the chosen volume.
                                    Content = GetFormView();
                                }
                                else if (decimal.TryParse(entryVolume.Text, out decimal Volume))
                                {
                                    // Only whole numbers of at least 1 pass; 2.5, 0 and negatives
                                    // all show the toast. Parsing goes through decimal so large
                                    // inputs are not rounded before the whole-number check.
                                    if (Volume >= 1 && decimal.Remainder(Volume, 1) == 0)
                                    {
                                        Lot = new Models.Primitives.Lot(Volume, SharesPerLot);
                                        Content = GetFormView();
                                    }
                                    else
                                    {
                                        DependencyService.Get<IToastMessage>().Show("Invalid volume.");
                                    }
                                }
                                else
                                {
                                    // Text that does not parse as a decimal, such as letters, gets
                                    // the same message as an out-of-range number.
                                    DependencyService.Get<IToastMessage>().Show("Invalid volume.");
                                }
                            })
                        }.Apply(button =>
                            {
                                Grid.SetColumn(button, 1);
                            })
                    }
                },
                new Grid
                {
                    Padding = 10,
                    Margin = 0,
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                    },
                    Children =
                    {
                        new Button
                        {
                            Text = "All Limit",
                            FontSize = 13,
                            FontFamily = (string)Application.Current.Resources["DINProMedium"],
                            Margin = 0,
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Colors.AllLimitButtonBackgroundColor,
                            Command = new Command(async () => 
                            {
                                // Any failure, including timeout, a missing session state or a bad
                                // division, ends in the same toast and leaves Lot and Content
                                // unchanged.
                                try
                                {
                                    // Lookup is scoped to this stock's code, so the returned limit
                                    // is specific to it. The 20-second token cancels a stalled
                                    // request, and that cancellation surfaces through the catch
                                    // below.
                                    var tradingLimit = await AthenaClient.Current.GetTradingLimitAsync
                                    (
                                        accountID: Store.AthenaSession.GetState().BrokerAccountId,
                                        cancellationToken: new CancellationTokenSource(TimeSpan.FromSeconds(20f)).Token,
                                        stockCode: StockId.Code
                                    );

                                    // A null result gives the same toast as an exception, so the
                                    // user cannot tell the two apart.
                                    if (tradingLimit != null)
                                    {
                                        // The lot formula runs only when CashT1 is a whole amount
                                        // of at least 1. A fractional or below-one balance falls
                                        // to the zero-lot branch instead of an error, so the form
                                        // still opens.
                                        if (tradingLimit.CashT1 >= 1 && decimal.Remainder(tradingLimit.CashT1, 1) == 0)
                                        {
                                            // Largest whole lot count whose cost plus buy fee fits
                                            // in T+1 cash. Each lot costs Price * SharesPerLot *
                                            // (1 + FeeBuy); for example CashT1 10,000,000, Price
                                            // 1,000, SharesPerLot 100 and FeeBuy 0.0015 give
                                            // 10,000,000 / 100,150 = 99.85, floored to 99 lots. A
                                            // zero Price or SharesPerLot makes this divide by
                                            // zero; that exception is caught below and shown as
                                            // the lookup toast.
                                            Lot = new Models.Primitives.Lot(Math.Floor(tradingLimit.CashT1 / (Price * SharesPerLot * (1 + tradingLimit.FeeBuy))), SharesPerLot);
                                            Content = GetFormView();
                                        }
                                        else
                                        {
                                            // Zero lots is still committed and the form shown, so
                                            // the user sees an empty order rather than a stale
                                            // volume.
                                            Lot = new Models.Primitives.Lot(0, SharesPerLot);
                                            Content = GetFormView();
                                        }
                                    }
                                    else
                                    {
                                        DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                    }
                                }
                                catch
                                {
                                    DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                }
                            })
                        }.Apply(button =>
                        {
                            Grid.SetColumn(button, 0);
                        }),
                        new Button
                        {
                            Text = "All Cash",
                            FontSize = 13,
                            FontFamily = (string)Application.Current.Resources["DINProMedium"],
                            Margin = 0,
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Colors.AllCashButtonBackgroundColor,
                            Command = new Command(async () =>
                            {
                                try
                                {
                                    // Passing default for stockCode asks for the account-wide
                                    // figures rather than one stock's.
                                    var tradingLimit = await AthenaClient.Current.GetTradingLimitAsync
                                    (
                                        accountID: Store.AthenaSession.GetState().BrokerAccountId,
                                        cancellationToken: new CancellationTokenSource(TimeSpan.FromSeconds(20f)).Token,
                                        stockCode: default
                                    );

                                    if (tradingLimit != null)
                                    {
                                        // Same gate for CashT3: anything fractional or below 1
                                        // yields zero lots rather than a toast.
                                        if (tradingLimit.CashT3 >= 1 && decimal.Remainder(tradingLimit.CashT3, 1) == 0)
                                        {
                                            // Same sizing as All Limit but against T+3 cash:
                                            // floor(CashT3 / (Price * SharesPerLot * (1 +
                                            // FeeBuy))) lots, so the fee is always covered and
                                            // partial lots are dropped.
                                            Lot = new Models.Primitives.Lot(Math.Floor(tradingLimit.CashT3 / (Price * SharesPerLot * (1 + tradingLimit.FeeBuy))), SharesPerLot);
                                            Content = GetFormView();
                                        }
                                        else
                                        {
                                            // Same zero-lot fallback as All Limit when T+3 cash is
                                            // fractional or below 1.
                                            Lot = new Models.Primitives.Lot(0, SharesPerLot);
                                            Content = GetFormView();
                                        }
                                    }
                                    else
                                    {
                                        DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                    }
                                }
                                catch
                                {
                                    DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                }
                            })
                        }.Apply(button =>
                        {
                            Grid.SetColumn(button, 1);
                        })
                    }
                },
                new Grid
                {
                    Padding = 10,
                    Margin = 0,
                    ColumnSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto }.Apply(gridRow =>
                        {
                            gridRow.Height = GridLength.Auto;
                        }),
                        new RowDefinition{ Height = GridLength.Auto }.Apply(gridRow =>
                        {
                            gridRow.Height = GridLength.Auto;
                        })
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                    },
                    Children =
                    {
                        BtnPlus5Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 0);
                            Grid.SetRow(button, 0);
                        }),
                        BtnPlus10Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 1);
                            Grid.SetRow(button, 0);
                        }),
                        BtnPlus25Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 2);
                            Grid.SetRow(button, 0);
                        }),
                        BtnPlus50Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 0);
                            Grid.SetRow(button, 1);
                        }),
                        BtnPlus100Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 1);
                            Grid.SetRow(button, 1);
                        }),
                        BtnPlus500Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 2);
                            Grid.SetRow(button, 1);
                        }),
                    }
                }
            }
        }; }
    }
}
