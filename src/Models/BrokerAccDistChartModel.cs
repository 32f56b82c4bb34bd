/*
 * Builds OxyPlot column charts that rank brokers from a list of BrokerAccDist records by buy
 * volume, sell volume, positive net volume and negative net volume, showing at most ten brokers
 * per chart. Each public static method makes a category axis of broker codes along the bottom and
 * a linear value axis on the left with a K/M/B label formatter. It adds one or two column series
 * and wraps them in a styled PlotModel, padding every chart to exactly ten category slots. The
 * _Null variants take no data and build the same charts with ten blank slots and zero values. The
 * nested ColumnSeries, ColumnItem and PlotModel types shadow the OxyPlot names inside this class,
 * so every method here builds and returns those nested types.
 */
using POST.DataSources.ApiResponses;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Legends;

namespace POST.Models
{
    /// <summary>
    /// Holds only static chart factories and nested adapter types. It keeps no state of its own, so
    /// the methods can be called in any order and each call returns a new, independent model.
    /// </summary>
    class BrokerAccDistChartModel
    {
        #region Top Buyer

        /// <summary>
        /// Keeps brokers with BuyTVol above zero, ranks them by BuyTVol from highest down, takes
        /// the first ten and draws both their buy and sell volumes. A null list throws
        /// ArgumentNullException from Where. An empty list, or one with no positive buy volume,
        /// yields ten blank slots of zero columns. OrderByDescending is stable, so brokers with
        /// equal BuyTVol keep their input order.
        /// </summary>
        public static PlotModel CreateTopBuyers(List<BrokerAccDist> lstBrokerAccDist)
        {
            // Despite its name this is the category axis, laid along the bottom. Pan and zoom are
            // off so the ten slots stay fixed in view.
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };

            // Take(10) caps the count, so the padding loop below only ever adds entries and the
            // chart always ends with ten categories. Example: volumes 500, 0 and 900 give brokers
            // ordered 900 then 500, and the zero one is dropped.
            List<BrokerAccDist> lstBrokerAccDistTopBuyer = lstBrokerAccDist.Where(br => br.BuyTVol > 0).OrderByDescending(br => br.BuyTVol).Take(10).ToList();
            foreach (BrokerAccDist broker in lstBrokerAccDistTopBuyer)
            {
                // Labels are added in ranking order, and each series' items are added in the same
                // order below. Items take the category at their position, so this list and every
                // series' Items must stay index-aligned.
                _yaxis.Labels.Add(broker.BrokerCode);
            }

            // The value axis sits on the left, so columns rise from it vertically. MinimumPadding
            // 0 with AbsoluteMinimum 0 puts zero at the bottom edge and stops the view going below
            // it. MaximumPadding 0.06 leaves 6% headroom above the tallest column, and
            // IntervalLength 40 is the target screen length of one major tick interval.
            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    // Picks a suffix by magnitude and scales with trailing commas in the custom
                    // format, each of which divides by 1,000. Example: 1,234,567 is above 999,999,
                    // so "0,,.##M" divides by a million and rounds to two places, giving "1.23M".
                    // Likewise 2,500 gives "2.5K", 1,500,000,000 gives "1.5B", and 800 falls
                    // through to plain "800". InvariantCulture keeps the point as decimal
                    // separator whatever the machine locale.
                    return (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                }
            };

            // Green series of buy volumes. With IsStacked false, this and the sell series share
            // the category axis and sit side by side within each broker's slot. Buy comes first
            // because it is added to the model first.
            var _columnSeriesBuy = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(27, 226, 140),
                Title = "Buy Vol (Shares)",
                IsStacked = false,
            };

            // Second pass over the same ranked list, so each buy item lines up with the label
            // added for that broker.
            foreach (BrokerAccDist broker in lstBrokerAccDistTopBuyer)
            {
                // The volume is converted to double because ColumnItem takes a double value.
                _columnSeriesBuy.Items.Add(new ColumnItem((double)broker.BuyTVol));
            }

            // Red sell series. A top buyer may have a SellTVol of zero, which simply draws no
            // visible column.
            var _columnSeriesSell = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(255, 65, 58),
                Title = "Sell Vol (Shares)",
                IsStacked = false,
            };

            foreach (BrokerAccDist broker in lstBrokerAccDistTopBuyer)
            {
                _columnSeriesSell.Items.Add(new ColumnItem((double)broker.SellTVol));
            }

            // k is at most 10 because of Take(10). Example: 3 qualifying brokers give k = 3, so
            // seven blank labels and seven zero items are appended to each series. This keeps the
            // slot count and column width the same whatever the data.
            int k = lstBrokerAccDistTopBuyer.Count;
            for (int i = k; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesBuy.Items.Add(new ColumnItem(0));
                _columnSeriesSell.Items.Add(new ColumnItem(0));
            }

            // The object initializer sets the legend values through the nested PlotModel's
            // forwarding setters. Those run after its constructor has added the Legend, so they
            // can sit alongside the base properties. The legend is placed outside the plot, below
            // it, laid out horizontally.
            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Buyers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            // The model must hold a CategoryAxis and a value axis when it updates, because the
            // nested ColumnSeries keys every axis in PlotModel.Axes by its type at that point.
            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            // Series order sets the legend order and the side-by-side order within each slot: buy,
            // then sell.
            plotModel.Series.Add(_columnSeriesBuy);
            plotModel.Series.Add(_columnSeriesSell);

            return plotModel;
        }

        /// <summary>
        /// Placeholder version of the top buyers chart with the same styling, ten blank labels and
        /// zero columns. It takes no list, so it needs no data at all.
        /// </summary>
        public static PlotModel CreateTopBuyers_Null()
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };

            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    // Differs from the data chart's formatter only in its first test: any tick
                    // strictly between 0 and 1 prints as "0", so 0.2 becomes "0". Zero itself and
                    // every other value go through the same K/M/B chain.
                    return (val>0 && val<1 ? "0" : (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture)))));
                }
            };

            var _columnSeriesBuy = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(27, 226, 140),
                Title = "Buy Vol (Shares)",
                IsStacked = false,
            };

            var _columnSeriesSell = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(255, 65, 58),
                Title = "Sell Vol (Shares)",
                IsStacked = false,
            };

            // Fills all ten slots directly, each blank label matched to the zero item at the same
            // index in both series.
            for (int i = 0; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesBuy.Items.Add(new ColumnItem(0));
                _columnSeriesSell.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Buyers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesBuy);
            plotModel.Series.Add(_columnSeriesSell);

            return plotModel;
        }

        #endregion

        #region Top Seller

        /// <summary>
        /// Same layout as the top buyers chart, but brokers are chosen and ranked by SellTVol above
        /// zero, highest first, up to ten. Both buy and sell volumes are still drawn for each
        /// chosen broker. Null input throws from Where, and an empty result gives ten blank slots.
        /// </summary>
        public static PlotModel CreateTopSellers(List<BrokerAccDist> lstBrokerAccDist)
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };
            
            // Example: SellTVol values of 300, 1,200 and 0 rank the 1,200 broker first and drop
            // the zero one. Ties keep input order, since OrderByDescending is stable.
            List<BrokerAccDist> lstBrokerAccDistTopSeller = lstBrokerAccDist.Where(br => br.SellTVol > 0).OrderByDescending(br => br.SellTVol).Take(10).ToList();
            foreach (BrokerAccDist broker in lstBrokerAccDistTopSeller)
            {
                _yaxis.Labels.Add(broker.BrokerCode);
            }

            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    return (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                }
            };

            // The buy series stays first even here, so within each slot the green column comes
            // before the red one and the legend order matches the other charts.
            var _columnSeriesBuy = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(27, 226, 140),
                Title = "Buy Vol (Shares)",
                IsStacked = false,
            };

            // Iterates the same ranked list as the labels, keeping buy items index-aligned with
            // broker codes.
            foreach (BrokerAccDist broker in lstBrokerAccDistTopSeller)
            {
                _columnSeriesBuy.Items.Add(new ColumnItem((double)broker.BuyTVol));
            }

            var _columnSeriesSell = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(255, 65, 58),
                Title = "Sell Vol (Shares)",
                IsStacked = false,
            };

            foreach (BrokerAccDist broker in lstBrokerAccDistTopSeller)
            {
                _columnSeriesSell.Items.Add(new ColumnItem((double)broker.SellTVol));
            }

            // Pads to ten slots exactly as the buyers chart does. Labels, buy items and sell items
            // each grow by 10 minus k.
            int k = lstBrokerAccDistTopSeller.Count;
            for (int i = k; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesBuy.Items.Add(new ColumnItem(0));
                _columnSeriesSell.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Sellers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesBuy);
            plotModel.Series.Add(_columnSeriesSell);

            return plotModel;
        }

        /// <summary>
        /// Placeholder for the top sellers chart: ten blank slots and zero buy and sell columns. It
        /// uses the formatter that prints ticks between 0 and 1 as "0".
        /// </summary>
        public static PlotModel CreateTopSellers_Null()
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };
            
            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    return (val > 0 && val < 1 ? "0" : (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture)))));
                }
            };

            var _columnSeriesBuy = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(27, 226, 140),
                Title = "Buy Vol (Shares)",
                IsStacked = false,
            };

            var _columnSeriesSell = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(255, 65, 58),
                Title = "Sell Vol (Shares)",
                IsStacked = false,
            };

            for (int i = 0; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesBuy.Items.Add(new ColumnItem(0));
                _columnSeriesSell.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Sellers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesBuy);
            plotModel.Series.Add(_columnSeriesSell);

            return plotModel;
        }
        #endregion

        #region Top Net Buyer

        /// <summary>
        /// Ranks brokers with positive NetTVol from highest down, up to ten, and draws a single
        /// green series of those net values. Brokers with zero or negative net volume never appear.
        /// Null input throws from Where, and an empty result gives ten blank slots.
        /// </summary>
        public static PlotModel CreateTopNetBuyers(List<BrokerAccDist> lstBrokerAccDist)
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };

            // Example: NetTVol values of 4,000, -2,000 and 7,500 give 7,500 then 4,000, and the
            // negative one is excluded.
            List<BrokerAccDist> lstBrokerAccDistTopBuyer = lstBrokerAccDist.Where(br => br.NetTVol > 0).OrderByDescending(br => br.NetTVol).Take(10).ToList();
            foreach (BrokerAccDist broker in lstBrokerAccDistTopBuyer)
            {
                _yaxis.Labels.Add(broker.BrokerCode);
            }

            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    return (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                }
            };

            // There is only one series here, so each column fills its slot alone rather than
            // sharing it with a second series.
            var _columnSeriesNetBuy = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(27, 226, 140),
                Title = "Net Buy Vol (Shares)",
                IsStacked = false
            };

            foreach (BrokerAccDist broker in lstBrokerAccDistTopBuyer)
            {
                _columnSeriesNetBuy.Items.Add(new ColumnItem((double)broker.NetTVol));
            }
            
            // Padding touches just the labels and the one series, keeping both index-aligned at
            // ten entries.
            int k = lstBrokerAccDistTopBuyer.Count;
            for (int i = k; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesNetBuy.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Net Buyers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesNetBuy);
            
            return plotModel;
        }

        /// <summary>
        /// Placeholder for the net buyers chart: one zero-valued series over ten blank slots.
        /// </summary>
        public static PlotModel CreateTopNetBuyers_Null()
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };

            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    return (val > 0 && val < 1 ? "0" : (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture)))));
                }
            };

            var _columnSeriesNetBuy = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(27, 226, 140),
                Title = "Net Buy Vol (Shares)",
                IsStacked = false
            };

            for (int i = 0; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesNetBuy.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Net Buyers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesNetBuy);

            return plotModel;
        }

        #endregion

        #region Top Net Seller

        /// <summary>
        /// Ranks brokers with negative NetTVol from most negative up, up to ten. It plots their
        /// magnitudes as a single red series so the columns rise above zero like the other charts.
        /// Null input throws from Where, and an empty result gives ten blank slots.
        /// </summary>
        public static PlotModel CreateTopNetSellers(List<BrokerAccDist> lstBrokerAccDist)
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };
           
            // Ascending OrderBy puts the heaviest net selling first because the values are
            // negative. Example: -500, -9,000 and 200 give -9,000 then -500, and the positive one
            // is excluded.
            List<BrokerAccDist> lstBrokerAccDistTopSeller = lstBrokerAccDist.Where(br => br.NetTVol < 0).OrderBy(br => br.NetTVol).Take(10).ToList();
            foreach (BrokerAccDist broker in lstBrokerAccDistTopSeller)
            {
                _yaxis.Labels.Add(broker.BrokerCode);
            }

            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    return (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                }
            };

            var _columnSeriesNetSell = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(255, 65, 58),
                Title = "Net Sell Vol (Shares)",
                IsStacked = false
            };

            foreach (BrokerAccDist broker in lstBrokerAccDistTopSeller)
            {
                // Negating turns each net sell into a positive height that fits the value axis,
                // whose AbsoluteMinimum is 0. For example, -9,000 becomes a 9,000 column, read
                // against tick labels such as "9K".
                _columnSeriesNetSell.Items.Add(new ColumnItem((double)(- broker.NetTVol)));
            }
            
            // Same ten-slot padding as the other charts, applied to the labels and the single net
            // sell series.
            int k = lstBrokerAccDistTopSeller.Count;
            for (int i = k; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesNetSell.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Net Sellers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesNetSell);

            return plotModel;
        }

        /// <summary>
        /// Placeholder for the net sellers chart: ten blank slots over one zero-valued red series.
        /// </summary>
        public static PlotModel CreateTopNetSellers_Null()
        {
            var _yaxis = new CategoryAxis
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                MinorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                FontSize = 13
            };
            
            var _xaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                MaximumPadding = 0.06,
                AbsoluteMinimum = 0,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(23, 23, 23),
                TextColor = OxyColors.GhostWhite,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IntervalLength = 40,
                FontSize = 13,
                LabelFormatter = val =>
                {
                    return (val > 0 && val < 1 ? "0" : (val > 999999999 || val < -999999999 ? val.ToString("0,,,.###B", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999999 || val < -999999 ? val.ToString("0,,.##M", System.Globalization.CultureInfo.InvariantCulture) :
                        (val > 999 || val < -999 ? val.ToString("0,.#K", System.Globalization.CultureInfo.InvariantCulture) : val.ToString(System.Globalization.CultureInfo.InvariantCulture)))));
                }
            };

            var _columnSeriesNetSell = new ColumnSeries
            {
                FillColor = OxyColor.FromRgb(255, 65, 58),
                Title = "Net Sell Vol (Shares)",
                IsStacked = false
            };

            for (int i = 0; i < 10; i++)
            {
                _yaxis.Labels.Add("");
                _columnSeriesNetSell.Items.Add(new ColumnItem(0));
            }

            var plotModel = new PlotModel
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendBorderThickness = 0,
                LegendTextColor = OxyColors.GhostWhite,
                Title = "Top Net Sellers",
                PlotAreaBorderColor = OxyColors.GhostWhite,
                TitleColor = OxyColors.GhostWhite,
                TitleFontSize = 13,
            };

            plotModel.Axes.Add(_yaxis);
            plotModel.Axes.Add(_xaxis);
            plotModel.Series.Add(_columnSeriesNetSell);

            return plotModel;
        }
        #endregion

        #region OxyPlot 2.2

        // OxyPlot 2.2 has no ColumnSeries or ColumnItem and keeps the legend settings on a Legend;
        // these give the old names the same look on the served API.
        class ColumnSeries : BarSeries
        {
            // A BarSeries draws columns when its value (X) axis is the left one and its category
            // (Y) axis the bottom one.
            protected override void EnsureAxes()
            {
                // Each call rewrites Key on every axis in the owning model, not only the ones this
                // series uses. A CategoryAxis gets "Category" and any other axis gets "Value".
                // With two series in one model, both write the same keys, so the result does not
                // depend on which runs first.
                foreach (var axis in PlotModel.Axes)
                    axis.Key = axis is CategoryAxis ? "Category" : "Value";
                // Points the series' X (value) axis at the left LinearAxis and its Y (category)
                // axis at the bottom CategoryAxis, through the keys just assigned.
                XAxisKey = "Value";
                YAxisKey = "Category";
                // Runs after the keys are set, so the base lookup finds the axes by the names
                // assigned above.
                base.EnsureAxes();
            }
        }

        /// <summary>
        /// Lets the chart methods create items under the name ColumnItem while storing ordinary
        /// BarItem values.
        /// </summary>
        class ColumnItem : BarItem
        {
            /// <summary>
            /// Passes the value straight to BarItem with no category index, so the item takes the
            /// category at its position in Items.
            /// </summary>
            public ColumnItem(double value) : base(value) { }
        }

        /// <summary>
        /// Public because the static methods return it. Its legend properties are write-only, so
        /// they can appear in an object initializer but cannot be read back.
        /// </summary>
        public class PlotModel : OxyPlot.PlotModel
        {
            /// <summary>
            /// One Legend per model, created with the instance so it exists before any initializer
            /// setter runs.
            /// </summary>
            private readonly Legend _legend = new Legend();

            /// <summary>
            /// Registers the legend at construction, and every setter below writes to this same
            /// Legend.
            /// </summary>
            public PlotModel() => Legends.Add(_legend);

            /// <summary>
            /// Each of these setters forwards its value unchanged to the matching property on
            /// _legend.
            /// </summary>
            public LegendPlacement LegendPlacement { set => _legend.LegendPlacement = value; }
            public LegendPosition LegendPosition { set => _legend.LegendPosition = value; }
            public LegendOrientation LegendOrientation { set => _legend.LegendOrientation = value; }
            public double LegendBorderThickness { set => _legend.LegendBorderThickness = value; }
            public OxyColor LegendTextColor { set => _legend.LegendTextColor = value; }
        }

        #endregion
    }
}
