using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using POST.Commons;
using POST.CustomControls.SegmentedControl;
using POST.ViewCells;
using Redux;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Views.StockViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderBookViewType2 : ContentView, IContentView_Stock
    {
        /// <summary>
        /// This holds the only finder view placed in grdMarketMover, and it is null before the
        /// first tap.
        /// </summary>
        FinderPointView findingPointView = null;

        Grid grdMarketMover;
        ListView OrderBookListViewType2;
        Label lblBidVolSum;
        Label lblBidFreqSum;
        Label lblAskFreqSum;
        Label lblAskVolSum;
        RelativeLayout layoutHelp;
        Frame FrameBidPriceHelp;
        Image imgPointFinger;
        Image imgTapToBuySell;
        Image imgTapAnywhereToDismiss;
        Image imgTopOverlay;
        Switch switchNeverShowAgain;
        Image imgNeverShowAgain;

        public OrderBookViewType2()
        {
            InitializeComponent();
            // With RecycleElement, cells created by this template are reused across rows. Per-row
            // state must come from the binding context.
            OrderBookListViewType2.ItemTemplate = new DataTemplate(() =>
            {
                return new OrderBookCellType2();
            });

            OrderBookListViewType2.IsPullToRefreshEnabled = false;

            switchNeverShowAgain.Toggled += SwithNeverShowAgain_Toggled;
        }

        private void InitializeComponent()
        {
            BackgroundColor = (Color)AppResource("PageBackgroundColor");

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("AccentColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = AppResource("DINProMedium") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("HeaderLabelStyle", headerLabelStyle);

            var sumLabelStyle = new Style(typeof(Label));
            sumLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("FieldValueDefaultColor") });
            sumLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = AppResource("DINProMedium") });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("SumLabelStyle", sumLabelStyle);

            grdMarketMover = new Grid();

            var orderBookGrid = new Grid();
            orderBookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            orderBookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            orderBookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

            var headerGrid = new Grid { Padding = new Thickness(0) };
            Grid.SetRow(headerGrid, 0);
            AddOrderBookColumns(headerGrid);
            headerGrid.Children.Add(CreateLabel(0, headerLabelStyle, "VOL"));
            headerGrid.Children.Add(CreateLabel(1, headerLabelStyle, "FRQ"));
            headerGrid.Children.Add(CreateLabel(2, headerLabelStyle, "BID"));
            headerGrid.Children.Add(CreateLabel(3, headerLabelStyle, "ASK"));
            headerGrid.Children.Add(CreateLabel(4, headerLabelStyle, "FRQ"));
            headerGrid.Children.Add(CreateLabel(5, headerLabelStyle, "VOL"));
            orderBookGrid.Children.Add(headerGrid);

            var listGrid = new Grid();
            Grid.SetRow(listGrid, 1);
            OrderBookListViewType2 = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 22,
                BackgroundColor = (Color)AppResource("PageBackgroundColor"),
                SeparatorColor = (Color)AppResource("ListViewSeparatorColor")
            };
            listGrid.Children.Add(OrderBookListViewType2);
            orderBookGrid.Children.Add(listGrid);

            var summaryGrid = new Grid { Padding = new Thickness(0) };
            Grid.SetRow(summaryGrid, 2);
            AddOrderBookColumns(summaryGrid);
            lblBidVolSum = CreateLabel(0, sumLabelStyle);
            summaryGrid.Children.Add(lblBidVolSum);
            lblBidFreqSum = CreateLabel(1, sumLabelStyle);
            summaryGrid.Children.Add(lblBidFreqSum);
            summaryGrid.Children.Add(CreateLabel(2, headerLabelStyle, "SUM"));
            summaryGrid.Children.Add(CreateLabel(3, headerLabelStyle, "SUM"));
            lblAskFreqSum = CreateLabel(4, sumLabelStyle);
            summaryGrid.Children.Add(lblAskFreqSum);
            lblAskVolSum = CreateLabel(5, sumLabelStyle);
            summaryGrid.Children.Add(lblAskVolSum);
            orderBookGrid.Children.Add(summaryGrid);

            grdMarketMover.Children.Add(orderBookGrid);

            layoutHelp = new RelativeLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0.8)
            };

            var helpGrid = new Grid();
            helpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            helpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });
            helpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });

            var helpPriceGrid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
            Grid.SetRow(helpPriceGrid, 1);
            AddOrderBookColumns(helpPriceGrid);

            FrameBidPriceHelp = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BorderColor = (Color)AppResource("AccentColor"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(FrameBidPriceHelp, 2);
            helpPriceGrid.Children.Add(FrameBidPriceHelp);

            var askPriceHelpFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BorderColor = (Color)AppResource("AccentColor"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(askPriceHelpFrame, 3);
            helpPriceGrid.Children.Add(askPriceHelpFrame);

            helpGrid.Children.Add(helpPriceGrid);
            layoutHelp.Children.Add(helpGrid,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width));

            imgPointFinger = new Image
            {
                Source = "@drawable/pointfinger",
                Aspect = Aspect.AspectFit,
                WidthRequest = 40,
                HeightRequest = 40
            };
            layoutHelp.Children.Add(imgPointFinger);

            imgTapToBuySell = new Image
            {
                Source = "@drawable/taptobuysell",
                Aspect = Aspect.AspectFit,
                WidthRequest = 150,
                HeightRequest = 50
            };
            layoutHelp.Children.Add(imgTapToBuySell);

            imgTapAnywhereToDismiss = new Image
            {
                Source = "@drawable/tapanywheretodismiss.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = 150,
                HeightRequest = 50
            };
            layoutHelp.Children.Add(imgTapAnywhereToDismiss,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width - 155),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height - 40));

            imgTopOverlay = new Image
            {
                Source = "@drawable/instructional_background"
            };
            layoutHelp.Children.Add(imgTopOverlay,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

            switchNeverShowAgain = new Switch
            {
                Margin = new Thickness(0)
            };
            layoutHelp.Children.Add(switchNeverShowAgain,
                yConstraint: Constraint.RelativeToParent(parent => parent.Height - 30));

            imgNeverShowAgain = new Image
            {
                Source = "@drawable/nevershowagain.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = 100,
                HeightRequest = 50
            };
            layoutHelp.Children.Add(imgNeverShowAgain,
                xConstraint: Constraint.RelativeToView(switchNeverShowAgain, (parent, view) => view.X + 45),
                yConstraint: Constraint.RelativeToView(switchNeverShowAgain, (parent, view) => view.Y - 10));

            grdMarketMover.Children.Add(layoutHelp);

            Content = grdMarketMover;
        }

        /// <summary>
        /// The resource indexer throws KeyNotFoundException if the key is absent from the
        /// application resources.
        /// </summary>
        private static object AppResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Header, summary and help grids all use these weights, so their columns line up with the
        /// cells. The weights 1, 0.75, 1, 1, 0.75, 1 sum to 5.5. On a 330-wide grid one star is 60,
        /// giving columns of 60, 45, 60, 60, 45 and 60.
        /// </summary>
        private static void AddOrderBookColumns(Grid grid)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// When text is null the label starts empty. The sum labels are filled later by
        /// UpdateOrderBookInfo.
        /// </summary>
        private static Label CreateLabel(int column, Style style, string text = null)
        {
            var label = new Label { Style = style };
            if (text != null)
                label.Text = text;
            Grid.SetColumn(label, column);
            return label;
        }

        async void SwithNeverShowAgain_Toggled(object sender, ToggledEventArgs e)
        {
            // Toggling the switch in either direction closes the overlay and removes the finder
            // view. The handler does not read the switch state.
            if (findingPointView != null)
                grdMarketMover.Children.Remove(findingPointView);

            layoutHelp.IsVisible = false;
            imgPointFinger.IsVisible = false;
            imgTapToBuySell.IsVisible = false;
            imgTapAnywhereToDismiss.IsVisible = false;
            switchNeverShowAgain.IsVisible = false;
            imgNeverShowAgain.IsVisible = false;
            imgTopOverlay.IsVisible = false;
        }

        public event EventHandler<StockItem> OrderBookItemTapAction;

        public event EventHandler<PercentageSlider> PercentageSliderTapAction;

        public event EventHandler<StockItem> OrderBookVolumeUpSummaryTapAction;

        public event EventHandler<StockItem> OrderBookFrequencyUpSummaryTapAction;

        public event EventHandler<StockItem> OrderBookVolumeDownSummaryTapAction;

        public event EventHandler<StockItem> OrderBookFrequencyDownSummaryTapAction;

        public event EventHandler<string> OrderBookBidVolumeTapAction;

        public event EventHandler<string> OrderBookBidFrequencyTapAction;

        public event EventHandler<string> OrderBookOfferVolumeTapAction;

        public event EventHandler<string> OrderBookOfferFrequencyTapAction;

        public StockItemSummary StockSummary;

        public async void UpdateOrderBookInfo(StockItemSummary StockSummary)
        {
            if (this.StockSummary != null && StockSummary != null)
            {
                // Only the four sum strings are compared. Frequency sums are trimmed first, so a
                // change in surrounding whitespace alone does not trigger a redraw.
                if (this.StockSummary.StockBidSummary == StockSummary.StockBidSummary && this.StockSummary.StockOfferSummary == StockSummary.StockOfferSummary
                    && this.StockSummary.StockBidFreqSum?.Trim() == StockSummary.StockBidFreqSum?.Trim() && this.StockSummary.StockOfferFreqSum?.Trim() == StockSummary.StockOfferFreqSum?.Trim())
                    return;
            }
            this.StockSummary = StockSummary;
            // The early return and the field assignment run on the caller's thread. Only the UI
            // writes are marshalled to the main thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // The list is unfrozen before the source swap and frozen again only after it. Keep
                // the new source between these two calls.
                OrderBookListViewType2.UnFreeze();
                // Clearing ItemsSource first makes the ListView rebind even when the new
                // StockViewModel is the same collection instance as before.
                OrderBookListViewType2.ItemsSource = null;
                OrderBookListViewType2.ItemsSource = StockSummary.StockViewModel;
                OrderBookListViewType2.Freeze();
                lblBidVolSum.Text = StockSummary.StockBidSummary;
                lblAskVolSum.Text = StockSummary.StockOfferSummary;
                lblBidFreqSum.Text = StockSummary.StockBidFreqSum;
                lblAskFreqSum.Text = StockSummary.StockOfferFreqSum;
            });
        }

        private BidOffer getFreezedCell(View sender)
        {
            // This walks a fixed template shape: the tapped view sits in a StackLayout, inside a
            // Grid, inside a StackLayout, whose parent is the BidOffer cell. Each cast throws
            // InvalidCastException if the cell layout changes.
            StackLayout stackL = (StackLayout)sender.Parent;
            stackL.Freeze();
            stackL.BatchCommit();
            Grid gridL = (Grid)stackL.Parent;
            gridL.Freeze();
            gridL.BatchCommit();
            StackLayout stackLL = (StackLayout)gridL.Parent;
            stackLL.Freeze();
            stackLL.BatchCommit();
            BidOffer cellFreezed = (BidOffer)stackLL.Parent;

            return cellFreezed;
        }

        private async void ShowFindingPoint(BidOffer cellFreezed, string bidOfferIndicator)
        {
            // The help overlay is awaited first, so the finder view is added only after the Buy
            // animation (about 4 s) has finished.
            await OverlayFunction(bidOfferIndicator);
            // Only one finder view is kept: any earlier one is removed before a new one is added.
            if (findingPointView != null)
                grdMarketMover.Children.Remove(findingPointView);

            // The handlers receive the slider through the event and set its value before it is
            // read below.
            PercentageSlider percentageSlider = new PercentageSlider(1000);
            PercentageSliderTapAction?.Invoke(cellFreezed, percentageSlider);

            // RowSpan and ColumnSpan are set larger than the grid's definitions, so the view spans
            // the whole area. It is added after layoutHelp and therefore drawn above it.
            findingPointView = new FinderPointView((percentageSlider.GetPercentageSlider / 100), 3)
            {
                RowSpan = 20,
                ColumnSpan = 10,
                Margin = new Thickness(0, (Device.RuntimePlatform == Device.Android) ? 0 : 30, 0, 0)
            };
            grdMarketMover.Children.Add(findingPointView);
        }

        private async Task<bool> OverlayFunction(string bidOfferIndicator)
        {

            // On the first tap the overlay is built and animated. While it is still visible, later
            // taps only bring back the dismiss hint, the switch and the background.
            if (!layoutHelp.IsVisible)
            {
                switch (bidOfferIndicator)
                {
                    case "Buy":
                        layoutHelp.IsVisible = true;
                        FrameBidPriceHelp.BorderColor = ((Style)this.Resources["HelpBudgetColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.TextColor = ((Style)this.Resources["HelpBudgetColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferPrice.TextColor = ((Style)this.Resources["HelpBudgetColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.Text = "Just tap on “Bid” Price to Buy.";
                        imgPointFinger.IsVisible = true;
                        // The finger shows for 2 s, then the tap-to-buy/sell caption for 2 s. The
                        // dismiss hint appears about 4 s after the tap.
                        await Task.Delay(2000);
                        imgPointFinger.IsVisible = false;
                        imgTapToBuySell.IsVisible = true;
                        await Task.Delay(2000);
                        imgTapToBuySell.IsVisible = false;
                        imgTapAnywhereToDismiss.IsVisible = true;
                        // The dismiss hint takes the width left beside the two help labels. For
                        // example, 360 - 200 - 60 = 100.
                        imgTapAnywhereToDismiss.WidthRequest = layoutHelp.Width - lblHelpBidOfferMap.Width - lblHelpBidOfferPrice.Width;
                        imgTapAnywhereToDismiss.HeightRequest = layoutHelp.Height - 30;

                        switchNeverShowAgain.IsVisible = true;
                        imgNeverShowAgain.IsVisible = true;
                        imgTopOverlay.IsVisible = true;
                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        // A missing or empty preference counts as false.
                        var iWantHelpOrderBook = App.GetPreference(App.keyIsOrderBookTappedByUser);
                        if (string.IsNullOrEmpty(iWantHelpOrderBook))
                            iWantHelpOrderBook = false.ToString();

                        // On the first run the flag is stored as true and the never-show switch
                        // stays hidden. The switch can only appear on later showings.
                        if (!Convert.ToBoolean(iWantHelpOrderBook))
                        {
                            await App.savePreference(App.keyIsOrderBookTappedByUser, true);
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;

                    case "Sell":
                        layoutHelp.IsVisible = true;
                        FrameBidPriceHelp.BorderColor = ((Style)this.Resources["HelpOfferColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.TextColor = ((Style)this.Resources["HelpOfferColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferPrice.TextColor = ((Style)this.Resources["HelpOfferColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.Text = "Just tap on “Ask” Price to Sell.";
                        imgTapAnywhereToDismiss.IsVisible = true;
                        imgTapAnywhereToDismiss.HeightRequest = layoutHelp.Height - 30;

                        switchNeverShowAgain.IsVisible = true;
                        imgNeverShowAgain.IsVisible = true;
                        imgTopOverlay.IsVisible = true;
                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        var iWantHelpOrderBook2 = App.GetPreference(App.keyIsOrderBookTappedByUser);
                        if (string.IsNullOrEmpty(iWantHelpOrderBook2))
                            iWantHelpOrderBook2 = false.ToString();

                        if (!Convert.ToBoolean(iWantHelpOrderBook2))
                        {
                            await App.savePreference(App.keyIsOrderBookTappedByUser, true);
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;
                }
            }
            else
            {
                imgTapAnywhereToDismiss.IsVisible = true;
                imgTapAnywhereToDismiss.WidthRequest = layoutHelp.Width - lblHelpBidOfferMap.Width - lblHelpBidOfferPrice.Width;
                imgTapAnywhereToDismiss.HeightRequest = layoutHelp.Height - 30;

                switchNeverShowAgain.IsVisible = true;
                imgNeverShowAgain.IsVisible = true;
                imgTopOverlay.IsVisible = true;

                switch (bidOfferIndicator)
                {
                    case "Buy":
                        var iWantHelpOrderBook = App.GetPreference(App.keyIsOrderBookTappedByUser);
                        if (string.IsNullOrEmpty(iWantHelpOrderBook))
                            iWantHelpOrderBook = false.ToString();

                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        if (!Convert.ToBoolean(iWantHelpOrderBook))
                        {
                            await App.savePreference(App.keyIsOrderBookTappedByUser, true);
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;

                    case "Sell":
                        var iWantHelpOrderBook2 = App.GetPreference(App.keyIsOrderBookTappedByUser);
                        if (string.IsNullOrEmpty(iWantHelpOrderBook2))
                            iWantHelpOrderBook2 = false.ToString();

                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        if (!Convert.ToBoolean(iWantHelpOrderBook2))
                        {
                            await App.savePreference(App.keyIsOrderBookTappedByUser, true);
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;
                }

            }

            return true;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var cellFreezed = getFreezedCell((View)sender);
            // The item event fires before the help and finder sequence starts. ShowFindingPoint is
            // not awaited, so the handler returns immediately.
            OrderBookItemTapAction?.Invoke(cellFreezed, cellFreezed.StockItem);

            ShowFindingPoint(cellFreezed, cellFreezed.StockItem.LocalBidOfferIndicator);
        }

        /// <summary>
        /// StockSummary is null until UpdateOrderBookInfo has run. A tap before then throws
        /// NullReferenceException.
        /// </summary>
        private void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
        {
            // The "Up" summary events carry the offer summary item and the "Down" events carry the
            // bid summary item.
            OrderBookVolumeUpSummaryTapAction?.Invoke(sender, StockSummary.StockOfferSummaryItem);
        }

        private void TapGestureRecognizer3_Tapped(object sender, EventArgs e)
        {
            OrderBookFrequencyUpSummaryTapAction?.Invoke(sender, StockSummary.StockOfferSummaryItem);
        }

        private void TapGestureRecognizer4_Tapped(object sender, EventArgs e)
        {
            OrderBookVolumeDownSummaryTapAction?.Invoke(sender, StockSummary.StockBidSummaryItem);
        }

        private void TapGestureRecognizer5_Tapped(object sender, EventArgs e)
        {
            OrderBookFrequencyDownSummaryTapAction?.Invoke(sender, StockSummary.StockBidSummaryItem);
        }

        /// <summary>
        /// The bid volume and bid frequency taps both pass StockBidFreqSum. Both offer taps pass
        /// StockOfferFreqSum.
        /// </summary>
        private void TapGestureRecognizer6_Tapped(object sender, EventArgs e)
        {
            OrderBookBidVolumeTapAction?.Invoke(sender, StockSummary.StockBidFreqSum);
        }

        private void TapGestureRecognizer8_Tapped(object sender, EventArgs e)
        {
            OrderBookBidFrequencyTapAction?.Invoke(sender, StockSummary.StockBidFreqSum);
        }

        private void TapGestureRecognizer9_Tapped(object sender, EventArgs e)
        {
            OrderBookOfferVolumeTapAction?.Invoke(sender, StockSummary.StockOfferFreqSum);
        }

        private void TapGestureRecognizer7_Tapped(object sender, EventArgs e)
        {
            OrderBookOfferFrequencyTapAction?.Invoke(sender, StockSummary.StockOfferFreqSum);
        }

        private void lbl_SizeChanged(object sender, EventArgs e)
        {
            // The dummy labels copy the rendered size of the bid sum labels, so they follow those
            // labels whenever the size changes.
            lblDummy.WidthRequest = lblBidVolSum.Bounds.Width;
            lblDummy.HeightRequest = lblBidVolSum.Bounds.Height;
            lblDummy.BatchCommit();


            lblDummy2.WidthRequest = lblBidFreqSum.Bounds.Width;
            lblDummy2.HeightRequest = lblBidFreqSum.Bounds.Height;
            lblDummy2.BatchCommit();
        }
    }

}
