using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Plugin.Settings;
using POST.Views;
using Store = POST.Data.Store;
using ActionCreator = POST.Data.ActionCreators.OrderDialogActionCreator;
using POST.Models;
using Exception = System.Exception;
using POST.Services;
using POST.Logging;
using POST.Forms;
using POST.Constants;
using System.Runtime.ExceptionServices;
using POST.StringFormatters;
using Rg.Plugins.Popup.Services;
using System.Threading;
using POST.Data.AppState;
using System.Linq;
using Digits.Xamarin.Core;
using POST.ExceptionHandlers;
using LocalizationResources;
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.BrokerMorphMessages;
using POST.Extensions;


namespace POST.Dialogs
{
    public partial class OrderDialog : PopupPage
    {
        /// <summary>
        /// Builds the whole confirmation form as one view tree. The header, the order book with the
        /// order fields, and the Cancel/Confirm row are stacked vertically. translationX is applied
        /// to the outer layout, so a caller can slide the form horizontally. Tapping the price,
        /// volume or total row replaces the page Content with an editor view, so the form is
        /// dropped rather than overlaid.
        /// </summary>
        private View GetFormView(double translationX)
        {
            StackLayout formStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Colors.PageBackgroundDialogColor,
                WidthRequest = 320,
                Spacing = 0,
                TranslationX = translationX,
                Children =
                {
                    new StackLayout()
                    {
                        // The title colour comes from GetTitleBackgroundColor, which the Confirm
                        // button also uses, so the two always match.
                        BackgroundColor = GetTitleBackgroundColor(),
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                        Children =
                        {
                            new StackLayout()
                            {
                                Padding = new Thickness(10),
                                Children =
                                {
                                    new Label()
                                    {
                                        Text = GetTitle(),
                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                        FontSize = 15,
                                        TextColor = Color.White
                                    },
                                    new Label()
                                    {
                                        Text = "Order Confirmation",
                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                        FontSize = 15,
                                        TextColor = Color.White
                                    }
                                }
                            },
                            new Grid()
                            {
                                Margin = new Thickness(10),
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Children =
                                {
                                    new StackLayout()
                                    {
                                        Spacing = 10,
                                        Padding = new Thickness(4),
                                        BackgroundColor = GetPriceBackgroundColor(),
                                        Orientation = StackOrientation.Horizontal,
                                        Children =
                                        {
                                            StockPriceLabel,
                                            new Grid()
                                            {
                                                RowSpacing = 0,
                                                VerticalOptions = LayoutOptions.Center,
                                                RowDefinitions =
                                                {
                                                    new RowDefinition() {
                                                        Height = GridLength.Star
                                                    },
                                                    new RowDefinition() {
                                                        Height = GridLength.Star
                                                    }
                                                },
                                                Children =
                                                {
                                                    new StackLayout()
                                                    {
                                                        Orientation = StackOrientation.Horizontal,
                                                        HorizontalOptions = LayoutOptions.End,
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Children =
                                                        {
                                                            new Grid()
                                                            {
                                                                VerticalOptions = LayoutOptions.Center,
                                                                Children =
                                                                {
                                                                    new Label()
                                                                    {
                                                                        // A sort-style icon is drawn behind
                                                                        // StockChangeGlyphLabel in the same grid cell, so
                                                                        // the two overlap. The code does not show whether
                                                                        // the change label is meant to cover it.
                                                                        Text = "\uF0DC",
                                                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["FontAwesomeProSolid"],
                                                                        FontSize = 13,
                                                                        TextColor = Colors.NetralSortColor_WhiteTheme,
                                                                        HorizontalOptions = LayoutOptions.End,
                                                                        VerticalOptions = LayoutOptions.Center,
                                                                    },
                                                                    StockChangeGlyphLabel
                                                                }
                                                            },
                                                            StockChangePointLabel
                                                        }
                                                    }.Apply(sl => {
                                                        // The change glyph and point change share row 0. The
                                                        // percentage change sits below them in row 1.
                                                        Grid.SetRow(sl, 0);
                                                    }),
                                                    StockChangePercentLabel.Apply(lbl => {
                                                        Grid.SetRow(lbl, 1);
                                                    })
                                                }
                                            },
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 20,
                        Children =
                        {
                            new Grid() {
                                // The order book column is fixed at 120 wide, and the fields
                                // column at 200. Together with the spacing of 20 they fill the
                                // 320-wide dialog.
                                WidthRequest = 120,
                                Children = {
                                    new Grid(){
                                        // This grid shows through the 1-unit right margin of the
                                        // grid above it, forming a thin vertical divider.
                                        BackgroundColor = Colors.PageTitleBackgroundDialogColor_WhiteTheme,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                    },
                                    new Grid(){
                                        BackgroundColor = Colors.PageBackgroundDialogColor,
                                        Margin = new Thickness(0, 0, 1, 0),
                                        RowSpacing = 0,
                                        RowDefinitions = {
                                            new RowDefinition(){ Height = 30 },
                                            new RowDefinition(){ Height = 330 }
                                        },
                                        Children =  {
                                            new Grid() {
                                                BackgroundColor = Colors.PageTitleBackgroundDialogColor_WhiteTheme,
                                                ColumnDefinitions = {
                                                    new ColumnDefinition(){ Width = GridLength.Star},
                                                    new ColumnDefinition(){ Width = GridLength.Star},
                                                },
                                                Children = {
                                                    new Label()
                                                    {
                                                        Text="Price",
                                                        TextColor = Colors.PageTextDialogColor,
                                                        FontSize=13,
                                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Margin=new Thickness(0,0,0,-2),
                                                        HorizontalOptions =LayoutOptions.Center,
                                                    }.Apply(lbl => {
                                                        Grid.SetColumn(lbl, 0);
                                                    }),
                                                    new Label()
                                                    {
                                                        Text="Vol",
                                                        TextColor = Colors.PageTextDialogColor,
                                                        FontSize=13,
                                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Margin=new Thickness(0,0,0,-2),
                                                        HorizontalOptions =LayoutOptions.Center,
                                                    }.Apply(lbl => {
                                                        Grid.SetColumn(lbl, 1);
                                                    })
                                                }
                                            }.Apply(grid => {
                                                Grid.SetRow(grid, 0);
                                            }),
                                            OrderBookListView.Apply(lv => {
                                                Grid.SetRow(lv, 1);

                                                // Scrolls the order book so the row at index 9 sits
                                                // in the middle of the list. This indexing assumes
                                                // the list has at least ten rows. If the list exists
                                                // but is shorter, it throws here while the form is
                                                // being built. If the list is null, no scroll
                                                // happens and the list stays at its default
                                                // position.
                                                if (lstOrderBookLevelTwoColumn != null)
                                                    OrderBookListView.ScrollTo(lstOrderBookLevelTwoColumn[9], ScrollToPosition.Center, false);
                                            }),
                                        }
                                    }
                                }
                            },
                            new StackLayout()
                            {
                                WidthRequest = 200,
                                Orientation = StackOrientation.Vertical,
                                Children =
                                {
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text = "Code",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblStockCode,
                                        }
                                    },
                                    new Grid()
                                    {
                                        HeightRequest = 20,
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Price",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblPrice.Apply(lbl => {
                                                // Formatted with N0, so the price shows with
                                                // thousands separators and no decimals.
                                                lbl.Text = string.Format("{0:N0}", Price);
                                            }),
                                            new Label(){
                                                Text="IDR",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                Margin=new Thickness(0,0,10,0),
                                                HorizontalTextAlignment =TextAlignment.End,
                                            },
                                            new Label(){
                                                Text="›",
                                                TextColor = Colors.PageTextDialogColor,
                                                HorizontalTextAlignment = TextAlignment.End,
                                            }
                                        }
                                    }.Apply(grid => {
                                        // The highlight is set on the row before the Content swap.
                                        // The row is then replaced, so the colour only matters if
                                        // this same grid instance is shown again.
                                        grid.GestureRecognizers.Add(new TapGestureRecognizer(){
                                            Command = new Command(()=>{
                                                // The light grey marks the row as touched. Nothing
                                                // in this method resets it.
                                                grid.BackgroundColor = Color.FromRgb(242,242,242);
                                                Content = GetPriceSelectorView(0);
                                            })
                                        });
                                    }),
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Vol",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblVolume.Apply(lbl =>{
                                                // Shows the lot count, not shares. The share count
                                                // is used only for the total.
                                                lbl.Text = string.Format("{0:N0}", Lot.Value);
                                            }),
                                            new Label(){
                                                Text="Lot",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                Margin=new Thickness(0,0,10,0),
                                                HorizontalTextAlignment =TextAlignment.End,
                                            },
                                            new Label(){
                                                Text="›",
                                                TextColor = Colors.PageTextDialogColor,
                                                HorizontalTextAlignment = TextAlignment.End,
                                            }
                                        }
                                    }.Apply(grid => {
                                        grid.GestureRecognizers.Add(new TapGestureRecognizer(){
                                            Command = new Command(async ()=>{
                                                grid.BackgroundColor = Color.FromRgb(242,242,242);
                                                // Only sells check holdings. Buys go straight to the
                                                // buy editor without a network call.
                                                if (Action == OrderAction.Buy)
                                                {
                                                    Content = GetVolumeEntryView_Buy(0);
                                                }
                                                else
                                                {
                                                    bool isThereStock = false;
                                                    // Any failure in this block leaves isThereStock
                                                    // false, and the user falls through to the generic
                                                    // volume editor instead of seeing an error. That
                                                    // includes the 20-second timeout, a network error,
                                                    // or a null portfStock. A failed lookup and a real
                                                    // "no holding" therefore look identical to the user.
                                                    try
                                                    {
                                                        // The portfolio is fetched fresh on every tap, so
                                                        // the holdings check reflects the server state at
                                                        // that moment. It does not use any cached snapshot.
                                                        // The cancellation token source is created inline
                                                        // and never disposed, so its timer lives until it
                                                        // fires.
                                                        var response = await Store.AthenaSession.GetState().Client.GetPortfolioAI1Async(Store.AthenaSession.GetState().BrokerAccountId, Store.AthenaSession.GetState().UserId, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
                                                        List<PortfolioStock> list = new List<PortfolioStock>();
                                                        foreach (PortfStock portfStock in response.portfStock)
                                                        {
                                                            list.Add(new PortfolioStock(
                                                                portfStock.id,
                                                                portfStock.stockCode,
                                                                portfStock.lastPrice,
                                                                portfStock.volume,
                                                                portfStock.avg,
                                                                portfStock.availVolume,
                                                                portfStock.gainLoss,
                                                                portfStock.haircutVal
                                                                ));
                                                        }

                                                        // A sell counts as covered only if there is a
                                                        // holding of this exact stock code with available
                                                        // lots above zero. A holding whose available volume
                                                        // is zero, because it is fully committed, does not
                                                        // count. The null-conditional operators cannot
                                                        // matter for list, since it was just constructed.
                                                        var filteringResult = list?.Where((PortfolioStock s) => (s.StockCode == StockId.Code
                                                            && s.AvailableVolumeLot > 0))?.ToList();
                                                        if (filteringResult
                                                                ?.Count > 0)
                                                        {
                                                            isThereStock = true;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // Sells with an available holding get the
                                                    // sell-specific volume editor. All other sells get
                                                    // the plain editor, and buys never reach this
                                                    // branch.
                                                    if (isThereStock)
                                                    {
                                                        Content = GetVolumeEntryView_Sell(0);
                                                    }
                                                    else
                                                    {
                                                        Content = GetVolumeEntryView(0);
                                                    }
                                                }
                                            })
                                        });
                                    }),
                                    new Grid()
                                    {
                                        HeightRequest = 20,
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Total",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblTotal.Apply(lbl =>{
                                                // Total is price times the share count, not the lot
                                                // count. For example, with a price of 1,250 and 5
                                                // lots of 100 shares each, the total is 1,250 × 500
                                                // = 625,000. The value is formatted with N0, so any
                                                // fractional part is rounded away for display.
                                                lbl.Text = string.Format("{0:N0}", Price * Lot.Shares.Value);
                                            }),
                                            new Label(){
                                                Text="IDR",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                Margin=new Thickness(0,0,10,0),
                                                HorizontalTextAlignment =TextAlignment.End,
                                            },
                                            new Label(){
                                                Text="›",
                                                TextColor = Colors.PageTextDialogColor,
                                                HorizontalTextAlignment = TextAlignment.End,
                                            }
                                        }
                                    }.Apply(grid => {
                                        grid.GestureRecognizers.Add(new TapGestureRecognizer(){
                                            Command = new Command(async ()=>{
                                                grid.BackgroundColor = Color.FromRgb(242,242,242);
                                                if (Action == OrderAction.Buy)
                                                {
                                                    Content = GetTotalEntryView_Buy(0);
                                                }
                                                else
                                                {
                                                    bool isThereStock = false;
                                                    try
                                                    {
                                                        // Same holdings lookup as in the volume row,
                                                        // repeated for the total editor. Both copies must
                                                        // change together, or volume and total entry will
                                                        // disagree about whether the user can sell.
                                                        var response = await Store.AthenaSession.GetState().Client.GetPortfolioAI1Async(Store.AthenaSession.GetState().BrokerAccountId, Store.AthenaSession.GetState().UserId, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
                                                        List<PortfolioStock> list = new List<PortfolioStock>();
                                                        foreach (PortfStock portfStock in response.portfStock)
                                                        {
                                                            list.Add(new PortfolioStock(
                                                                portfStock.id,
                                                                portfStock.stockCode,
                                                                portfStock.lastPrice,
                                                                portfStock.volume,
                                                                portfStock.avg,
                                                                portfStock.availVolume,
                                                                portfStock.gainLoss,
                                                                portfStock.haircutVal
                                                                ));
                                                        }

                                                        // Same rule as for volume: the holding must have
                                                        // this stock code and more than zero available lots.
                                                        var filteringResult = list?.Where((PortfolioStock s) => (s.StockCode == StockId.Code
                                                            && s.AvailableVolumeLot > 0))?.ToList();
                                                        if (filteringResult
                                                                ?.Count > 0)
                                                        {
                                                            isThereStock = true;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // Chooses the sell total editor only when an
                                                    // available holding was found. Otherwise it uses the
                                                    // plain total editor.
                                                    if (isThereStock)
                                                    {
                                                        Content = GetTotalEntryView_Sell(0);
                                                    }
                                                    else
                                                    {
                                                        Content = GetTotalEntryView(0);
                                                    }
                                                }
                                            })
                                        });
                                    }),
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Board",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            new Grid()
                                            {
                                                HorizontalOptions = LayoutOptions.End,
                                                ColumnSpacing = 6,
                                                ColumnDefinitions =
                                                {
                                                    new ColumnDefinition {},
                                                    new ColumnDefinition {},
                                                },
                                                Children =
                                                {
                                                    lblRG.Apply(label => {
                                                        // The board labels RG and TN take columns 0 and 1 of
                                                        // a right-aligned grid.
                                                        Grid.SetColumn(label, 0);
                                                    }),
                                                    lblTN.Apply(button => {
                                                        Grid.SetColumn(button, 1);
                                                    })
                                                }
                                            }
                                        }
                                    },
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Expiry",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            new Grid()
                                            {
                                                HorizontalOptions = LayoutOptions.End,
                                                ColumnSpacing = 6,
                                                ColumnDefinitions =
                                                {
                                                    new ColumnDefinition {},
                                                    new ColumnDefinition {},
                                                },
                                                Children =
                                                {
                                                    lblDay.Apply(label => {
                                                        // The expiry day and session labels follow the same
                                                        // two-column layout as the board row.
                                                        Grid.SetColumn(label, 0);
                                                    }),
                                                    lblSession.Apply(button => {
                                                        Grid.SetColumn(button, 1);
                                                    })
                                                }
                                            }
                                        }
                                    },
                                    new Grid()
                                    {
                                        RowDefinitions = {
                                            new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition(){ Height = new GridLength(1, GridUnitType.Auto) }
                                        },
                                        Padding = new Thickness(10, 0, 10, 0),
                                        RowSpacing = 0,
                                        Children = {
                                            new Label() {
                                                Text="Notes:",
                                                FontSize = 12,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            }.Apply(label =>{
                                                Grid.SetRow(label, 0);
                                            }),
                                            new Label() {
                                                Text="-",
                                                FontSize = 12,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                VerticalTextAlignment =TextAlignment.Center,
                                                HorizontalTextAlignment = TextAlignment.Start,
                                                LineBreakMode=LineBreakMode.WordWrap
                                            }.Apply(async (label)=>{
                                                // The lambda is marked async but awaits nothing, so
                                                // it runs synchronously.
                                                Grid.SetRow(label, 1);

                                                // The note uses the stock's special notation when
                                                // the stock is in the store at build time. The
                                                // lookup runs once, so later store updates do not
                                                // refresh this label. An unknown stock shows "-",
                                                // the same as the initial text.
                                                if (Store.StockById.GetState().TryGetValue(StockId,out Stock firstStock))
                                                    label.Text = firstStock.SpecialNotation1LongNoNewLine;
                                                else
                                                    label.Text = "-";
                                            }),
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new Grid(){
                        Padding = new Thickness(10, 10, 10, 10),
                        ColumnDefinitions ={
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button()
                            {
                                Text = "Cancel",
                                FontSize = 13,
                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Colors.ButtonBackgroundOnWhiteColor,
                                Command = new Command(async ()=>{
                                    // Pops only when something is on the popup stack. Without this
                                    // check, a second tap after the dialog is already closing
                                    // could call PopAsync on an empty stack.
                                    if(PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0){
                                        await PopupNavigation.Instance.PopAsync();
                                    }
                                })
                            }.Apply(button =>{
                                Grid.SetColumn(button, 0);
                            }),
                            new Button()
                            {
                                Text = "CONFIRM",
                                FontSize = 13,
                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                BackgroundColor = GetTitleBackgroundColor(),
                                Command = new Command(async ()=>{
                                    // Nothing happens unless the order passes validation. When
                                    // CheckOrderValid returns false, the button press is simply
                                    // dropped here.
                                    if(CheckOrderValid()) {
                                        // The setting is compared as the string "1". Any other
                                        // value, including a missing one, submits immediately
                                        // without the second confirmation view.
                                        if (POST.Stores.AppSettings.ShowAddedConfirmationDialog == "1")
                                        {
                                            // Shows the extra confirmation step in place of the
                                            // form. Submission then happens from that view rather
                                            // than here.
                                            Content = GetFormConfirmationView(0);
                                        }
                                        else {
                                            await OnConfirmOrderAsync();
                                        }
                                    }
                                })
                            }.Apply(button =>{
                                Grid.SetColumn(button, 1);
                            }),
                        }
                    }
                }

            };
            // The shared label fields are placed into this tree, so building the form a second
            // time would re-parent them.
            return formStackLayout;
        }

    }
}
