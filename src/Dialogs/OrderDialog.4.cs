using System;
using POST.Extensions;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using static POST.Constants.Colors;
using POST.Services;
using POST.Models;
using POST.Pages;

namespace POST.Dialogs
{
    public partial class OrderDialog : PopupPage
    {
        /// <summary>
        /// Builds the summary of the order as it was sent. The translationX offset is applied to
        /// the whole card, and status is the text shown in bold in the Status row.
        /// </summary>
        View GetFormResultView(double translationX, string status)
        {
            // Built outside the layout tree so that its text decoration can be set from the store
            // before it is placed in the Code row.
            var code = new Label
            {
                Text = StockId.Code,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = PageTextDialogColor,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(
                    0, 0,
                    10, 0
                )
            };

            // The strike-through or underline from the stock entry is applied only when the stock
            // is in the store. Otherwise the code label keeps its default decoration.
            if (Store.StockById.GetState().TryGetValue(StockId, out var stock))
            {
                code.TextDecorations = stock.TextDecoration;
            }

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children = {
                    new StackLayout
                    {
                       Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children = {
                            new Label {
                                // The title and its background come from the same helpers in all
                                // three cards, so the result, rejection and unknown-status views
                                // share a header style.
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            },
                            new Label {
                                Text = "Order Status",
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10
                            , 10
                        ),
                        Children = {
                            new Label {
                                Text= "Code",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            code
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10
                            , 10
                        ),
                        Children = {
                            new Label {
                                Text= "Price",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label{
                                Text= $"{Price:N0}",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0
                                    , 50, 0
                                )
                            },
                            new Label{
                                Text= "IDR",
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0
                                    , 10, 0
                                )
                            }
                        }
                    },
                    new Grid
                    {
                        Padding = new Thickness(
                            10
                            , 10
                        ),
                        Children = {
                            new Label{
                                Text= "Vol",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label{
                                Text= $"{Lot.Value:N0}",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0,
                                    50, 0
                                )
                            },
                            new Label{
                                Text= "Lot",
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness(
                                    0, 0
                                    , 10, 0
                                )
                            }
                        }
                    } ,
                    new Grid {
                        Padding = new Thickness (
                            10
                            , 10
                        ),
                        Children = {
                            new Label {
                                Text = "Total",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label {
                                Text= $"{Price * Lot.Shares.Value:N0}",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0,
                                    0,
                                    50,
                                    0
                                )
                            },
                            new Label{
                                Text= "IDR",
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0,
                                    10, 0
                                )
                            }
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10, 10
                        ),
                        Children = {
                            new Label{
                                Text= "Status",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label{
                                Text = status,
                                FontSize = 13,
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0,
                                    10, 0
                                ),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProBold"]
                            }
                        }
                    },
                    new Grid {
                        IsEnabled = false,
                        Padding = new Thickness (
                            10, 10
                        ),
                        Children = {
                            new Label {
                                Text = "Board",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Grid {
                                HorizontalOptions = LayoutOptions.End
                            }.Apply(
                                    grid => {
                                        // Any market type other than RG falls through to the TN
                                        // label, so a new market type would show as TN here.
                                        if (marketType == MarketType.RG) grid.Children.Add(lblRG);
                                        else grid.Children.Add(lblTN);
                                    }
                            )
                        }
                    },
                    new Grid {
                        IsEnabled = false,
                        Padding = new Thickness (
                            10, 10
                        ),
                        Children = {
                            new Label {
                                Text = "Expiry",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Grid {
                                HorizontalOptions = LayoutOptions.End
                            }.Apply(
                                    grid => {
                                        // Any expiry other than DAY falls through to the session
                                        // label.
                                        if (orderExpiry == OrderExpiry.DAY) grid.Children.Add(lblDay);
                                        else grid.Children.Add(lblSession);
                                    }
                            )
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10, 20, 10
                            , 10
                        ),
                        ColumnDefinitions = {
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button {
                                Text = "Close",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Color.FromRgb( 242, 242, 242 ),
                                Command = new Command( async () => {
                                    // The stack check makes a second tap, or a tap after the popup
                                    // was already dismissed, do nothing instead of popping an
                                    // empty stack.
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                })
                            }.Apply(
                                button => {
                                    // Close is declared first but placed in the right-hand column.
                                    // See Order List takes column 0, so its visual order is the
                                    // reverse of its declaration order.
                                    Grid.SetColumn(button, 1) ;
                                }
                            ),
                            new Button {
                                Text = "See Order List",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                BackgroundColor = GetTitleBackgroundColor(),
                                Command = new Command(async () => {
                                    OrdersPage page = new OrdersPage { Title = "Orders" };
                                    // The popup is popped before the orders page is pushed. If the
                                    // order were reversed, the new page would open underneath the
                                    // still-visible popup.
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                    // The orders page goes onto the main navigation stack, not the
                                    // popup stack, so back navigation from it returns to the main
                                    // app pages.
                                    await MainPage.NavigationPage.PushAsync(page);
                                })
                            }.Apply(
                                button => Grid.SetColumn(button, 0)
                            )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds a rejection card with the given message. It is narrower than the result card, 250
        /// versus 300.
        /// </summary>
        View GetErrorView(string errorMessage, double translationX)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 250,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children = {
                    new StackLayout
                    {
                       Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children = {
                            new Label {
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            },
                            new Label {
                                Text = "Error",
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        }
                    },
                    new Label{
                        Margin = new Thickness(
                            20,
                            10,
                            20,
                            20
                        ),
                        Text = errorMessage,
                        TextColor = PageTextDialogColor,
                        FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                        FontSize = 13
                    } ,
                    new Grid {
                        Padding = new Thickness (
                            10, 20, 10
                            , 10
                        ),
                        ColumnDefinitions = {
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button {
                                Text = "OK",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Color.FromRgb( 242, 242, 242 ),
                                Command = new Command(() => {
                                    // OK does not close the popup. It replaces Content with the
                                    // form view at zero offset so the user can correct the order
                                    // and submit it again.
                                    Content = GetFormView(0);
                                })
                            }.Apply(
                                button => {
                                    Grid.SetColumn(button, 1) ;
                                }
                            )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds the card used when the outcome of the order could not be determined. Its OK
        /// button closes the popup instead of going back to the form.
        /// </summary>
        View GetExceptionalErrorView(string errorMessage, double translationX)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 250,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children = {
                    new StackLayout
                    {
                       Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children = {
                            new Label {
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            },
                            new Label {
                                Text = "Order Status Unknown",
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        }
                    },
                    new Label{
                        Margin = new Thickness(
                            20,
                            10,
                            20,
                            20
                        ),
                        Text = errorMessage,
                        TextColor = PageTextDialogColor,
                        FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                        FontSize = 13
                    } ,
                    new Grid {
                        Padding = new Thickness (
                            10, 20, 10
                            , 10
                        ),
                        ColumnDefinitions = {
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button {
                                Text = "OK",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Color.FromRgb( 242, 242, 242 ),
                                Command = new Command( async () => {
                                    // Once the order status is unknown, the popup is closed rather
                                    // than returned to the form. This is the opposite of the
                                    // rejection view's OK. The stack check keeps PopAsync from
                                    // being called when no popup is open.
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                })
                            }.Apply(
                                button => {
                                    Grid.SetColumn(button, 1) ;
                                }
                            )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Maps the response code to a view. Only "8", "9" and "10" count as rejections and each
        /// has its own message. Any other value, including null or an empty string, is treated as
        /// success and shows the result form with status "ORDER SENT".
        /// </summary>
        void DisplayResponseMessage(string errorMessage) {
            if (errorMessage == "8") {
                Content = GetErrorView("Not enough volume.", 0);
            }
            else if (errorMessage == "9") {
                Content = GetErrorView("Not enough trading limit.", 0);
            }
            else if (errorMessage == "10") {
                Content = GetErrorView("No share.", 0);
            }
            else
            {
                Content = GetFormResultView(0, "ORDER SENT");
            }
        }

        /// <summary>
        /// Returns false when the order must not be sent, after telling the user why.
        /// </summary>
        bool CheckOrderValid() {
            // The flag is set before the volume is checked, so it stays true even when this method
            // returns false.
            hasOrdered = true;

            // Zero and negative volumes are both rejected. The user sees only a toast, and the
            // dialog content stays as it was.
            if (Lot.Value <= 0) {
                DependencyService.Get<IToastMessage>().Show("Volume can not null.");
                return false;
            }

            return true;
        }
    }
}
