/*
 * Renders one stock row of a list as a cell whose whole layout is built in code, then fills it
 * from the bound Stock each time the cell appears. OnAppearing switches each field between a
 * placeholder label and a data label, refreshes or retargets the intraday spark line, and compares
 * the new price with the one already shown. A rise or fall starts a 500 ms flash of the price box,
 * which rewrites the price, change percent and change point labels through
 * SetPriceLabelForeground. The shown price text itself serves as the memory of the last price, and
 * isBlinking keeps flashes from overlapping. Single taps and long presses are raised as events
 * that carry the bound Stock.
 */
using POST.Constants;
using POST.Controls;
using POST.Converters;
using POST.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Behaviors;
using XLabs.Forms.Controls;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCell : ViewCell
    {
        /// <summary>
        /// Both events are raised only from the gesture handler, and only while the binding context
        /// is a Stock.
        /// </summary>
        public event StockCellEventHandler StockCellSingleTap;
        public event StockCellEventHandler StockCellLongPress;

        /// <summary>
        /// True while a flash is running; blinkPriceBackgroundAsync drops any call made while it is
        /// set.
        /// </summary>
        private bool isBlinking;
        /// <summary>
        /// A 2-unit-wide strip at the left edge spanning all three rows, whose background takes the
        /// stock's change color.
        /// </summary>
        private Grid gridChangeForeground;
        private Label lblStockCode, lblVolNull, lblVolData, lblValNull, lblValData, lblSparkLine, lblOpenNull, lblOpenData,
            lblHighNull, lblHighData, lblLowNull, lblLowData, lblPrev, lblBidNull, lblBidData, lblAskNull, lblAskData,
            lblLastOrPrevious, lblChangePercent, lblChangePoint;
        /// <summary>
        /// The spark line keeps its own StockCode, and OnAppearing compares against it to choose
        /// between a refresh and a retarget.
        /// </summary>
        private IntradaySparkLine ChartIntradaySparkLine;
        /// <summary>
        /// A rounded frame behind the price column that is shown only during a flash.
        /// </summary>
        private Frame frameHighlight;

        /// <summary>
        /// With no handlers attached, taps and long presses are ignored until a caller subscribes
        /// to the events.
        /// </summary>
        public StockCell()
        {
            InitializeComponent();
        }

        public StockCell(StockCellEventHandler StockCellSingleTap, StockCellEventHandler StockCellLongPress)
        {
            InitializeComponent();
            this.StockCellSingleTap += StockCellSingleTap;
            this.StockCellLongPress += StockCellLongPress;
        }

        async void GesturesContentView_GestureRecognized(object sender, GestureResult e)
        {
            // A null or non-Stock binding context makes every gesture a no-op.
            var StockItem = BindingContext as Stock;
            if (StockItem != null)
            {
                switch (e.GestureType)
                {
                    case XLabs.Forms.Controls.GestureType.SingleTap:
                        StockCellSingleTap?.Invoke(this, new StockCellEventArgs(StockItem));
                        break;
                    case XLabs.Forms.Controls.GestureType.LongPress:
                        StockCellLongPress?.Invoke(this, new StockCellEventArgs(StockItem));
                        break;
                }
            }
        }

        /// <summary>
        /// Each appearance reapplies every field from the current Stock, so a reused cell shows no
        /// stale values. Each placeholder/data pair gets exactly one visible label.
        /// </summary>
        protected override void OnAppearing()
        {
            var StockItem = BindingContext as Stock;
            if (StockItem != null)
            {
                try
                {
                    gridChangeForeground.BackgroundColor = StockItem.ChangeForeground;
                    lblStockCode.TextColor = StockItem.StockCodeForeground;

                    // HasMagnitudes is taken to mean that Volume has a value; the Vol line below
                    // reads .Value without checking it.
                    if (StockItem.HasMagnitudes)
                    {
                        lblVolNull.IsVisible = false;
                        lblValNull.IsVisible = false;
                        lblVolData.IsVisible = true;
                        lblValData.IsVisible = true;

                        OrderOfMagnitudeConverter orderOfMagnitudeConverter = new OrderOfMagnitudeConverter();
                        lblVolData.Text = $"Vol: {(orderOfMagnitudeConverter.Convert(StockItem.Magnitudes.Volume.Value, typeof(string), null, CultureInfo.CurrentCulture)).ToString()}";
                        lblValData.Text = $"Val: {(orderOfMagnitudeConverter.Convert(StockItem.Magnitudes.Value, typeof(string), null, CultureInfo.CurrentCulture)).ToString()}";
                    }
                    else
                    {
                        lblVolNull.IsVisible = true;
                        lblValNull.IsVisible = true;
                        lblVolData.IsVisible = false;
                        lblValData.IsVisible = false;
                    }

                    // When the code is unchanged, the chart only refreshes. A new code retargets
                    // it and hides any highlight left over from the stock the cell showed before.
                    if (ChartIntradaySparkLine.StockCode == StockItem.Id.Code)
                    {
                        ChartIntradaySparkLine.Refresh();
                    }
                    else
                    {
                        ChartIntradaySparkLine.StockCode = StockItem.Id.Code;
                        frameHighlight.IsVisible = false;
                    }

                    // The "Prev" span takes a default-colored caption and an unchanged-colored
                    // number, formatted "N0" like the other prices.
                    if (StockItem.IsInitialized)
                    {
                        lblPrev.IsVisible = true;
                        var previousIntradayFormattedText = new FormattedString();
                        previousIntradayFormattedText.Spans.Add(new Span
                        {
                            Text = "Prev: ",
                            ForegroundColor = Colors.FieldValueDefaultColor
                        });
                        previousIntradayFormattedText.Spans.Add(new Span
                        {
                            Text = StockItem.Previous.Value.ToString("N0"),
                            ForegroundColor = Colors.UnchangedForeground
                        });
                        lblPrev.FormattedText = previousIntradayFormattedText;
                    }
                    else
                    {
                        lblPrev.IsVisible = false;
                    }                
                    
                    // OHLC is a nullable value, so once it is non-null its open, high and low are
                    // read through .Value and each is drawn in its own foreground color.
                    if (StockItem.OHLC != null)
                    {
                        lblOpenNull.IsVisible = false;
                        lblOpenData.IsVisible = true;
                        lblHighNull.IsVisible = false;
                        lblHighData.IsVisible = true;
                        lblLowNull.IsVisible = false;
                        lblLowData.IsVisible = true;

                        var OpenFormattedText = new FormattedString();
                        OpenFormattedText.Spans.Add(new Span
                        {
                            Text = "Open: ",
                            ForegroundColor = Colors.FieldValueDefaultColor
                        });
                        OpenFormattedText.Spans.Add(new Span
                        {
                            Text = StockItem.OHLC.Value.Open.ToString("N0"),
                            ForegroundColor = StockItem.OpenPriceForeground
                        });
                        lblOpenData.FormattedText = OpenFormattedText;

                        var HighFormattedText = new FormattedString();
                        HighFormattedText.Spans.Add(new Span
                        {
                            Text = "High: ",
                            ForegroundColor = Colors.FieldValueDefaultColor
                        });
                        HighFormattedText.Spans.Add(new Span
                        {
                            Text = StockItem.OHLC.Value.High.ToString("N0"),
                            ForegroundColor = StockItem.HighPriceForeground
                        });
                        lblHighData.FormattedText = HighFormattedText;

                        var LowFormattedText = new FormattedString();
                        LowFormattedText.Spans.Add(new Span
                        {
                            Text = "Low: ",
                            ForegroundColor = Colors.FieldValueDefaultColor
                        });
                        LowFormattedText.Spans.Add(new Span
                        {
                            Text = StockItem.OHLC.Value.Low.ToString("N0"),
                            ForegroundColor = StockItem.LowPriceForeground
                        });
                        lblLowData.FormattedText = LowFormattedText;
                    }
                    else
                    {
                        lblOpenNull.IsVisible = true;
                        lblOpenData.IsVisible = false;
                        lblHighNull.IsVisible = true;
                        lblHighData.IsVisible = false;
                        lblLowNull.IsVisible = true;
                        lblLowData.IsVisible = false;
                    }

                    // Bid and ask each toggle their own placeholder independently, so a stock can
                    // show a bid with "Ask: -".
                    if (StockItem.HasBestBidPrice)
                    {
                        lblBidNull.IsVisible = false;
                        lblBidData.IsVisible = true;

                        var BidFormattedText = new FormattedString();
                        BidFormattedText.Spans.Add(new Span
                        {
                            Text = "Bid: ",
                            ForegroundColor = Colors.FieldValueDefaultColor
                        });
                        BidFormattedText.Spans.Add(new Span
                        {
                            Text = StockItem.BestBidPrice.Value.ToString("N0"),
                            ForegroundColor = StockItem.BestBidPriceForeground
                        });
                        lblBidData.FormattedText = BidFormattedText;
                    }
                    else
                    {
                        lblBidNull.IsVisible = true;
                        lblBidData.IsVisible = false;
                    }

                    if (StockItem.HasBestOfferPrice)
                    {
                        lblAskNull.IsVisible = false;
                        lblAskData.IsVisible = true;

                        var AskFormattedText = new FormattedString();
                        AskFormattedText.Spans.Add(new Span
                        {
                            Text = "Ask: ",
                            ForegroundColor = Colors.FieldValueDefaultColor
                        });
                        AskFormattedText.Spans.Add(new Span
                        {
                            Text = StockItem.BestOfferPrice.Value.ToString("N0"),
                            ForegroundColor = StockItem.BestOfferPriceForeground
                        });
                        lblAskData.FormattedText = AskFormattedText;
                    }
                    else
                    {
                        lblAskNull.IsVisible = true;
                        lblAskData.IsVisible = false;
                    }

                    // The code label matches only when this cell already showed this stock. On a
                    // first bind, or when the cell is reused for another stock, the else branch
                    // writes the code and the price labels directly with no flash.
                    if (lblStockCode.Text == StockItem.Id.Code)
                    {
                        // The previous price is read back from the label text rather than kept in
                        // a field, so it only holds the value last written by
                        // SetPriceLabelForeground. The text is formatted with "N0" under the
                        // current culture and parsed the same way, so group separators survive the
                        // round trip; any decimals were already dropped by "N0", so the new price
                        // is rounded the same way before the two are compared.
                        if (decimal.TryParse(lblLastOrPrevious.Text, out decimal shownPrice))
                        {
                            // Example: a shown "1,235" parses to 1235, and a new price of 1235.4
                            // rounds to 1235, so the prices are equal and no flash runs. In that
                            // case the price, change percent and change point labels keep their
                            // earlier text.
                            var newPrice = Math.Round(StockItem.LastOrPrevious.Value, MidpointRounding.AwayFromZero);
                            if (newPrice > shownPrice)
                            {
                                blinkPriceBackgroundAsync(Colors.GainBackground);
                            }
                            else if (newPrice < shownPrice)
                            {
                                blinkPriceBackgroundAsync(Colors.LoseBackground);
                            }
                        }
                        else //Initial Load. Fields are empty and fail TryParse
                        {

                            // This compares the price itself with zero, not a change, so any
                            // positive price flashes the gain background.
                            if (StockItem.LastOrPrevious.Value > 0)
                            {
                                blinkPriceBackgroundAsync(Colors.GainBackground);
                            }
                            else if (StockItem.LastOrPrevious.Value < 0)
                            {
                                blinkPriceBackgroundAsync(Colors.LoseBackground);
                            }
                        }
                    }
                    else
                    {
                        lblStockCode.Text = StockItem.Id.Code;
                        SetPriceLabelForeground();
                    }


                    // This still runs inside the try, so an exception thrown earlier in the block
                    // skips it along with every step after the throw.
                    lblStockCode.TextDecorations = StockItem.TextDecoration;
                }
                catch (Exception)
                {
                }
            }

            base.OnAppearing();
        }

        /// <summary>
        /// This writes all three price labels from the binding context. It is called after a code
        /// change and twice per flash.
        /// </summary>
        void SetPriceLabelForeground()
        {
            var StockItem = (Stock)BindingContext;

            if (StockItem.LastOrPrevious.HasValue)
            {
                lblLastOrPrevious.Text = StockItem.LastOrPrevious.Value.ToString("N0");
                lblLastOrPrevious.TextColor = StockItem.ChangeForeground;
            }
            else
            {
                // A missing value clears the text but leaves the earlier text color in place.
                lblLastOrPrevious.Text = "";
            }

            if (StockItem.ChangePercent.HasValue)
            {
                // The percent sign is escaped, so it is a literal and the value is not multiplied
                // by 100: 1.234 gives "+1.23%", -0.5 gives "-0.50%", and 0 gives "0.00%".
                lblChangePercent.Text = StockItem.ChangePercent.Value.ToString("+0.00\\%;-0.00\\%;0.00\\%");
                lblChangePercent.TextColor = StockItem.ChangeForeground;
            }
            else
            {
                lblChangePercent.Text = "";
            }

            if (StockItem.Change.HasValue)
            {
                // 1500 gives "+1,500", -20 gives "-20", and zero gives "+0" through the third
                // section.
                lblChangePoint.Text = StockItem.Change.Value.ToString("+#,##0;-#,##0;+0");
                lblChangePoint.TextColor = StockItem.ChangeForeground;
            }
            else
            {
                lblChangePoint.Text = "";
            }
        }

        /// <summary>
        /// During a flash the change colors are replaced by the default color, so the numbers stay
        /// readable on the highlight background.
        /// </summary>
        void SetPriceLabelForegroundToWhite()
        {
            lblLastOrPrevious.TextColor = Colors.FieldValueDefaultColor;
            lblChangePercent.TextColor = Colors.FieldValueDefaultColor;
            lblChangePoint.TextColor = Colors.FieldValueDefaultColor;
        }

        /// <summary>
        /// Fire-and-forget flash of about 500 ms. While one flash runs, later calls are dropped
        /// rather than queued, so a second price change inside that window shows no flash; the
        /// labels still end up on the latest values because the SetPriceLabelForeground call
        /// after the delay reads the binding context again.
        /// </summary>
        async void blinkPriceBackgroundAsync(Color colorBackground)
        {
            if (isBlinking)
            {
                return;
            }

            isBlinking = true;

            // The new values are written first and then recolored, so the flash already shows the
            // updated numbers in the default color.
            SetPriceLabelForeground();
            SetPriceLabelForegroundToWhite();

            frameHighlight.BackgroundColor = colorBackground;
            frameHighlight.IsVisible = true;

            // The continuation resumes on the captured UI context, so the label updates that
            // follow run on the UI thread.
            await Task.Delay(500);

            frameHighlight.IsVisible = false;
            // The binding context is read again here, so a price that arrived while isBlinking
            // blocked its flash is still displayed.
            SetPriceLabelForeground();

            isBlinking = false;
        }

        /// <summary>
        /// Builds the view in code from application resources looked up by key. The grid has three
        /// auto rows and five columns: four star columns and a 48-unit price column. Each
        /// placeholder and data label shares one grid cell, and OnAppearing toggles which one is
        /// visible. The highlight grid is added before the price labels so they draw above the
        /// frame. The spark-line caption binds its text and color to the chart's LabelText and
        /// LabelTextColor. The gesture view registers single-tap and long-press interests and
        /// routes them to GesturesContentView_GestureRecognized.
        /// </summary>
        private void InitializeComponent()
        {
            var boldFont = (string)(OnPlatform<string>)Application.Current.Resources["DINProBold"];
            var mediumFont = (string)(OnPlatform<string>)Application.Current.Resources["DINProMedium"];
            var regularFont = (string)(OnPlatform<string>)Application.Current.Resources["DINProRegular"];
            var defaultColor = (Color)Application.Current.Resources["FieldValueDefaultColor"];
            var semiTransparentColor = (Color)Application.Current.Resources["FieldValueDefaultSemiTransparantColor"];

            var gesturesView = new GesturesContentView();
            gesturesView.SetValue(GesturesContentView.ExcludeChildrenProperty, false);
            gesturesView.GestureRecognized += GesturesContentView_GestureRecognized;

            var interests = new GestureCollection();
            var tapInterest = new GestureInterest();
            tapInterest.SetValue(GestureInterest.GestureTypeProperty, GestureType.SingleTap);
            interests.Add(tapInterest);
            var longPressInterest = new GestureInterest();
            longPressInterest.SetValue(GestureInterest.GestureTypeProperty, GestureType.LongPress);
            interests.Add(longPressInterest);
            gesturesView.SetValue(Gestures.InterestsProperty, interests);

            var mainGrid = new Grid
            {
                Margin = new Thickness(13, 4, 4, 4)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

            gridChangeForeground = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(-13, -2, 0, -2),
                WidthRequest = 2
            };
            Grid.SetRow(gridChangeForeground, 0);
            Grid.SetRowSpan(gridChangeForeground, 3);
            Grid.SetColumn(gridChangeForeground, 0);
            mainGrid.Children.Add(gridChangeForeground);

            lblStockCode = new Label
            {
                FontSize = 13,
                FontFamily = boldFont,
                TextColor = defaultColor
            };
            Grid.SetRow(lblStockCode, 0);
            Grid.SetColumn(lblStockCode, 0);
            mainGrid.Children.Add(lblStockCode);

            lblVolNull = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                Text = "Vol: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor
            };
            Grid.SetRow(lblVolNull, 1);
            Grid.SetColumn(lblVolNull, 0);
            mainGrid.Children.Add(lblVolNull);

            lblVolData = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                FontFamily = regularFont
            };
            Grid.SetRow(lblVolData, 1);
            Grid.SetColumn(lblVolData, 0);
            mainGrid.Children.Add(lblVolData);

            lblValNull = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                Text = "Val: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor
            };
            Grid.SetRow(lblValNull, 2);
            Grid.SetColumn(lblValNull, 0);
            mainGrid.Children.Add(lblValNull);

            lblValData = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                FontFamily = regularFont
            };
            Grid.SetRow(lblValData, 2);
            Grid.SetColumn(lblValData, 0);
            mainGrid.Children.Add(lblValData);

            ChartIntradaySparkLine = new IntradaySparkLine
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                HeightRequest = 24
            };

            lblSparkLine = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            lblSparkLine.SetBinding(Label.TextProperty, new Binding("LabelText", source: ChartIntradaySparkLine));
            lblSparkLine.SetBinding(Label.TextColorProperty, new Binding("LabelTextColor", source: ChartIntradaySparkLine));
            Grid.SetRow(lblSparkLine, 0);
            Grid.SetColumn(lblSparkLine, 1);
            mainGrid.Children.Add(lblSparkLine);

            Grid.SetRow(ChartIntradaySparkLine, 1);
            Grid.SetRowSpan(ChartIntradaySparkLine, 2);
            Grid.SetColumn(ChartIntradaySparkLine, 1);
            mainGrid.Children.Add(ChartIntradaySparkLine);

            lblOpenNull = new Label
            {
                FontSize = 10,
                Text = "Open: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblOpenNull, 0);
            Grid.SetColumn(lblOpenNull, 2);
            mainGrid.Children.Add(lblOpenNull);

            lblOpenData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblOpenData, 0);
            Grid.SetColumn(lblOpenData, 2);
            mainGrid.Children.Add(lblOpenData);

            lblHighNull = new Label
            {
                FontSize = 10,
                Text = "High: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblHighNull, 1);
            Grid.SetColumn(lblHighNull, 2);
            mainGrid.Children.Add(lblHighNull);

            lblHighData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblHighData, 1);
            Grid.SetColumn(lblHighData, 2);
            mainGrid.Children.Add(lblHighData);

            lblLowNull = new Label
            {
                FontSize = 10,
                Text = "Low: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblLowNull, 2);
            Grid.SetColumn(lblLowNull, 2);
            mainGrid.Children.Add(lblLowNull);

            lblLowData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblLowData, 2);
            Grid.SetColumn(lblLowData, 2);
            mainGrid.Children.Add(lblLowData);

            lblPrev = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(lblPrev, 0);
            Grid.SetColumn(lblPrev, 3);
            mainGrid.Children.Add(lblPrev);

            lblBidNull = new Label
            {
                FontSize = 10,
                Text = "Bid: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblBidNull, 1);
            Grid.SetColumn(lblBidNull, 3);
            mainGrid.Children.Add(lblBidNull);

            lblBidData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblBidData, 1);
            Grid.SetColumn(lblBidData, 3);
            mainGrid.Children.Add(lblBidData);

            lblAskNull = new Label
            {
                FontSize = 10,
                Text = "Ask: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblAskNull, 2);
            Grid.SetColumn(lblAskNull, 3);
            mainGrid.Children.Add(lblAskNull);

            lblAskData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblAskData, 2);
            Grid.SetColumn(lblAskData, 3);
            mainGrid.Children.Add(lblAskData);

            var highlightGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(highlightGrid, 3);
            Grid.SetColumn(highlightGrid, 4);

            frameHighlight = new Frame
            {
                IsVisible = false,
                CornerRadius = 3,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            highlightGrid.Children.Add(frameHighlight);
            mainGrid.Children.Add(highlightGrid);

            lblLastOrPrevious = new Label
            {
                FontSize = 13,
                Margin = new Thickness(3, 3, 3, 0),
                FontFamily = boldFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblLastOrPrevious, 0);
            Grid.SetColumn(lblLastOrPrevious, 4);
            mainGrid.Children.Add(lblLastOrPrevious);

            lblChangePercent = new Label
            {
                FontSize = 10,
                Margin = new Thickness(3, 0, 3, 0),
                FontFamily = mediumFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblChangePercent, 1);
            Grid.SetColumn(lblChangePercent, 4);
            mainGrid.Children.Add(lblChangePercent);

            lblChangePoint = new Label
            {
                FontSize = 10,
                Margin = new Thickness(3, 0, 3, 3),
                FontFamily = mediumFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblChangePoint, 2);
            Grid.SetColumn(lblChangePoint, 4);
            mainGrid.Children.Add(lblChangePoint);

            gesturesView.Content = mainGrid;
            View = gesturesView;
        }
    }
}
