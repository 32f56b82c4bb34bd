using POST.Constants;
using POST.Controls;
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.Events;
using POST.Extensions;
using POST.Models;
using POST.Services;
using POST.Stores;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MProgressDialog = Android.App.ProgressDialog;

namespace POST.Pages.PortfolioPages
{
    public partial class PortfolioOverviewPage : ContentPage
    {
        /// <summary>
        /// Holds plain auto-properties with no change notification; the Foreground values are
        /// computed on each read, so bound colours follow the amounts only when the bindings are
        /// evaluated again.
        /// </summary>
        private class ViewModel
        {
            public string BrokerAccountId { get; set; }
            public string AccountName { get; set; }
            public string RDN { get; set; }

            public decimal StockValue { get; set; }
            public decimal TradingLimit { get; set; }
            public decimal PreviousBalance { get; set; }
            public decimal NetToday { get; set; }
            public decimal EndBalance { get; set; }
            public decimal IssuedPoin { get; set; }
            public decimal CallRatio { get; set; }
            public decimal CashOnT0 { get; set; }
            public decimal CashOnT1 { get; set; }
            public decimal CashOnT2 { get; set; }
            public decimal AssetValue { get; set; }
            public decimal GainLossTotal { get; set; }

            /// <summary>
            /// Each Foreground property follows one rule: above zero gives the gain colour, below
            /// zero the loss colour, and exactly zero the unchanged colour. For example, -0.01
            /// shows as loss and 0 as unchanged.
            /// </summary>
            public Color GainLossTotalForeground
            {
                get
                {
                    if (GainLossTotal > 0) return Colors.GainForeground;
                    else if (GainLossTotal < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color TradingLimitForeground
            {
                get
                {
                    if (TradingLimit > 0) return Colors.GainForeground;
                    else if (TradingLimit < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }


            public Color PreviousBalanceForeground
            {
                get
                {
                    if (PreviousBalance > 0) return Colors.GainForeground;
                    else if (PreviousBalance < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color NetTodayForeground
            {
                get
                {
                    if (NetToday > 0) return Colors.GainForeground;
                    else if (NetToday < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color EndBalanceForeground
            {
                get
                {
                    if (EndBalance > 0) return Colors.GainForeground;
                    else if (EndBalance < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            /// <summary>
            /// CallRatio uses the same sign rule as the money fields, so a positive ratio is drawn
            /// in the gain colour.
            /// </summary>
            public Color CallRatioForeground
            {
                get
                {
                    if (CallRatio > 0) return Colors.GainForeground;
                    else if (CallRatio < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CashOnT0Foreground
            {
                get
                {
                    if (CashOnT0 > 0) return Colors.GainForeground;
                    else if (CashOnT0 < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CashOnT1Foreground
            {
                get
                {
                    if (CashOnT1 > 0) return Colors.GainForeground;
                    else if (CashOnT1 < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CashOnT2Foreground
            {
                get
                {
                    if (CashOnT2 > 0) return Colors.GainForeground;
                    else if (CashOnT2 < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color AssetValueForeground
            {
                get
                {
                    if (AssetValue > 0) return Colors.GainForeground;
                    else if (AssetValue < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color StockValueForeground
            {
                get
                {
                    if (StockValue > 0) return Colors.GainForeground;
                    else if (StockValue < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }


            /// <summary>
            /// Rows for the held-shares table; may be null until assigned.
            /// </summary>
            public List<PortfolioStock> StockBalance { get; set; }

        }

        private class CustomGrid : Grid
        {
            /// <summary>
            /// Cell position carried with the grid so a handler can tell which row and column it
            /// belongs to.
            /// </summary>
            public int XRow, YColumn;
        }

        private enum ColumnSort
        {
            ASC, DSC
        }

        private class GridSortSign : Grid
        {
            /// <summary>
            /// Only stored here; none of SetAsc, SetDesc or SetNetral reads or writes it, so
            /// callers must keep it in step with the glyph they set.
            /// </summary>
            public ColumnSort columnSort;
            Label lblSortForeSign, lblSortBackgroundSign;
            public GridSortSign()
            {
                // The glyph codes only render with the font family taken from the
                // "FontAwesomeProSolid" application resource; if that key is absent, the indexer
                // throws when the sign is built.
                lblSortBackgroundSign = new Label
                {
                    Text = "\uF0DC",
                    TextColor = Colors.NetralSortColor,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, -2),
                    FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                    HorizontalOptions = LayoutOptions.Start
                };

                // Starts with empty text, so a new column shows only the neutral background glyph
                // until SetAsc or SetDesc is called.
                lblSortForeSign = new Label
                {
                    Text = "",
                    TextColor = Colors.AscDescSortColor,
                    FontSize = 11,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, -2),
                    FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                    HorizontalOptions = LayoutOptions.Start
                };

                // Both labels go into cell 0,0 so the arrow glyph is drawn over the neutral
                // double-arrow; the one added later sits on top, so this order keeps the arrow
                // visible.
                Children.Add(lblSortBackgroundSign, 0, 0);
                Children.Add(lblSortForeSign, 0, 0);

            }
            public void SetAsc()
            {
                lblSortForeSign.Text = "\uF0DE";
            }

            public void SetDesc()
            {
                lblSortForeSign.Text = "\uF0DD";
            }

            /// <summary>
            /// Clears only the overlay arrow; the background glyph stays, which marks the column as
            /// sortable but unsorted.
            /// </summary>
            public void SetNetral()
            {
                lblSortForeSign.Text = "";
            }
        }
    }
}
