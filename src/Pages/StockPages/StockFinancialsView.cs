/*
 * Shows a stock's quarterly financial figures as a table with one 80-unit column per report and a
 * fixed 140-unit row-header strip on the left. A static list of field definitions describes every
 * row: its label, how to read its value from a report, how to format it, and whether it applies to
 * finance companies, other companies or both. LoadDataAsync fetches the figures for the chosen
 * comparison and rebuilds the whole view through CreateView. CreateView lays out row headers,
 * quarter headers and value columns from the same filtered definitions, and wires scroll handlers
 * so headers follow the content. A hidden picker, opened from the page's toolbar item, chooses the
 * comparison. SetStock and OnAppearing decide when cached data must be discarded or reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using POST.Constants;
using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Models;

namespace POST.Pages.StockPages
{
    public partial class StockFinancialsView : ContentView, POST.Views.IContentView_Stock
    {
        #region Stock ID
        /// <summary>
        /// Bindable backing store for StockId; it defaults to null and binds one way. SetStock
        /// writes it through the StockId property.
        /// </summary>
        public static BindableProperty StockIdProperty = BindableProperty.Create(
            propertyName: "StockId",
            returnType: typeof(StockId?),
            declaringType: typeof(StockFinancialsView),
            defaultValue: default(StockId?),
            defaultBindingMode: BindingMode.OneWay);

        public StockId? StockId
        {
            get => (StockId?)GetValue(StockIdProperty);
            set => SetValue(StockIdProperty, value);
        }
        #endregion

        /// <summary>
        /// Shared state for LoadDataAsync, SetStock and OnAppearing. The pair records which
        /// comparison produced the view on screen, and CurrentFinancials being non-null means that
        /// data is loaded.
        /// </summary>
        private FinancialsComparison CurrentFinancialsComparison;
        private Financials CurrentFinancials;

        public StockFinancialsView()
        {
            // The picker is created once and reused by every CreateView call, so its event handler
            // and selection carry over when the content is rebuilt.
            QuarterPicker = CreateQuarterPicker();
            // Starts with an empty table: only the layout and the hidden picker, no rows or
            // columns.
            Content = CreateView(QuarterPicker, null);
        }

        /// <summary>
        /// StockPage's quarter toolbar item opens the hidden picker.
        /// </summary>
        public void QuarterSelectorItem_Clicked(object sender, EventArgs e)
        {
            QuarterPicker.Focus();
        }

        /// <summary>
        /// Another stock drops the loaded figures, so the next load fetches its own.
        /// </summary>
        public void SetStock(StockId? stockId)
        {
            // The comparison runs before the new id is stored. Reloading the same stock keeps
            // CurrentFinancials, so LoadDataAsync can skip the fetch.
            if (StockId != stockId)
            {
                CurrentFinancials = null;
                // Clearing CurrentFinancials makes LoadDataAsync fetch again even when the
                // requested comparison matches CurrentFinancialsComparison.
                Content = CreateView(QuarterPicker, null);
            }
            StockId = stockId;
        }

        #region View
        /// <summary>
        /// Replaced on every CreateView call. SetupRowHeaders and the horizontal scroll handler
        /// both work on whichever grid is currently stored here.
        /// </summary>
        private Grid RowHeaders;
        private Picker QuarterPicker;

        /// <summary>
        /// Builds the quarter caption for one report column in the sticky header row. Only the
        /// first field definition (the quarter entry) is rendered, using the same font, margin and
        /// alignment that ToColumn gives that row, so the caption lines up with the column below.
        /// </summary>
        private Grid ToHeader(QuarterlyFinancialReport report)
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 3, 0, 0)
            };

            // Relies on the first definition being the quarter entry. As a section header it gets
            // the bold font, the accent colour from GetTextColor and the shifted margin.
            FieldDefinition fieldDefinition = FieldDefinitions.First();
            grid.Children.Add(new Label
            {
                Text = fieldDefinition.GetText(report),
                TextColor = fieldDefinition.GetTextColor(report),
                FontFamily = (OnPlatform<string>)Application.Current.Resources[fieldDefinition.IsSectionHeader ? "DINProBold" : "DINProMedium"],
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = fieldDefinition.IsSectionHeader ? new Thickness(0, 3, 5, -3) : new Thickness(0, 0, 5, 0)
            });

            return grid;
        }

        /// <summary>
        /// Builds one report's values as a single-column grid, one label per visible field. Row
        /// heights and filtering must match SetupRowHeaders exactly, or values drift out of line
        /// with their labels.
        /// </summary>
        private Grid ToColumn(QuarterlyFinancialReport report, FieldRestriction? fieldRestriction)
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 3, 0, 0)
            };

            foreach (FieldDefinition fieldDefinition in FieldDefinitions)
            {
                // Same filter as SetupRowHeaders. Finance companies see neutral and finance-only
                // rows, other companies see neutral and non-finance rows, and an unknown company
                // type (null) sees only neutral rows.
                if (fieldRestriction == FieldRestriction.FinanceOnly && !fieldDefinition.IsForFinanceCompany ||
                    fieldRestriction == FieldRestriction.NonFinanceOnly && !fieldDefinition.IsForNonFinanceCompany ||
                    fieldRestriction == null && !fieldDefinition.IsCompanyNeutral)
                {
                    continue;
                }

                // Section headers are 27 high and other rows 22. SetupRowHeaders uses the same
                // heights for the matching row.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = fieldDefinition.IsSectionHeader ? 27 : 22
                });

                grid.Children.Add(new Label
                {
                    Text = fieldDefinition.GetText(report),
                    TextColor = fieldDefinition == FieldDefinitions.First() ? Color.Transparent : fieldDefinition.GetTextColor(report),
                    FontFamily = (OnPlatform<string>)Application.Current.Resources[fieldDefinition.IsSectionHeader ? "DINProBold" : "DINProMedium"],
                    FontSize = 11,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = fieldDefinition.IsSectionHeader ? new Thickness(0, 3, 5, -3) : new Thickness(0, 0, 5, 0)
                }, 0, grid.Children.Count);
            }

            return grid;
        }

        /// <summary>
        /// Fills the left label strip with one row per visible field, in list order. It uses the
        /// same heights as ToColumn and the same restriction choice. Section headers get bold
        /// accent text; other rows get light white text.
        /// </summary>
        private void SetupRowHeaders(FieldRestriction? fieldRestriction)
        {
            IEnumerable<FieldDefinition> fieldDefinitions;

            if (fieldRestriction == FieldRestriction.FinanceOnly)
            {
                fieldDefinitions = FieldDefinitions.Where(f => f.IsForFinanceCompany);
            }
            else
            {
                if (fieldRestriction == FieldRestriction.NonFinanceOnly)
                {
                    fieldDefinitions = FieldDefinitions.Where(f => f.IsForNonFinanceCompany);
                }
                else
                {
                    fieldDefinitions = FieldDefinitions.Where(f => f.IsCompanyNeutral);
                }
            }

            foreach (FieldDefinition fieldDefinition in fieldDefinitions)
            {
                RowHeaders.RowDefinitions.Add(new RowDefinition
                {
                    Height = fieldDefinition.IsSectionHeader ? 27 : 22
                });

                RowHeaders.Children.Add(new Label
                {
                    Text = fieldDefinition.HeaderText,
                    FontFamily = (OnPlatform<string>)Application.Current.Resources[fieldDefinition.IsSectionHeader ? "DINProBold" : "DINProLight"],
                    FontSize = 11,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = fieldDefinition.IsSectionHeader ? new Thickness(5, 3, 0, -3) : new Thickness(5, 0, 0, 0),
                    TextColor = fieldDefinition.IsSectionHeader ? Color.Accent : Color.White
                }, 0, RowHeaders.Children.Count);
            }
        }

        /// <summary>
        /// Builds the full table and returns the outermost grid, which becomes Content. With null
        /// data only the empty scaffolding and the picker are produced. Layering: a vertical
        /// ScrollView covers both rows of the outer grid. Inside it, a horizontal ScrollView of
        /// value columns spans both columns, and RowHeaders sits on top of column 0. A second
        /// horizontal ScrollView holding the quarter captions overlays the 22-high top row.
        /// </summary>
        private View CreateView(Picker quarterPicker, Financials stockFinancials)
        {
            Grid headerGrid = new Grid();

            // The 140 left margin leaves room under RowHeaders, so the first value column starts
            // just right of the labels when not scrolled.
            Grid grid = new Grid()
            {
                Margin = new Thickness(140, 0, 0, 0)
            };
            ScrollView contentScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Content = grid
            };

            // Needs an opaque background at rest, because value columns scroll underneath it
            // horizontally.
            RowHeaders = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"]
            };
            if (stockFinancials != null)
            {
                // The company type is taken from the first report only and applied to every
                // column. If there are no reports, FirstOrDefault gives null and only neutral rows
                // are shown.
                FieldRestriction? fieldRestriction = (stockFinancials?.Reports?.FirstOrDefault()?.IsFinanceCompany) switch
                {
                    true => FieldRestriction.FinanceOnly,
                    false => FieldRestriction.NonFinanceOnly,
                    _ => default(FieldRestriction?)
                };
                SetupRowHeaders(fieldRestriction);

                foreach (QuarterlyFinancialReport report in stockFinancials.Reports)
                {
                    // Header and value columns share the fixed 80 width, so each quarter caption
                    // sits above its own column.
                    headerGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(80)
                    });

                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(80)
                    });

                    // Column index is the child count before the add, placing report n in column n
                    // of both grids. Header and value grids are filled in lockstep.
                    headerGrid.Children.Add(ToHeader(report), headerGrid.Children.Count, 0);
                    grid.Children.Add(ToColumn(report, fieldRestriction), grid.Children.Count, 0);
                }
            }

            Grid contentGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(140)
                    },
                    new ColumnDefinition
                    {
                        Width = GridLength.Star
                    }
                }
            };
            // The scroller spans both columns, so columns can slide left under the label strip.
            contentGrid.Children.Add(contentScrollView, 0, 0);
            Grid.SetColumnSpan(contentScrollView, 2);
            // RowHeaders is added after the scroller, which draws it above the values in column 0.
            contentGrid.Children.Add(RowHeaders, 0, 0);

            ScrollView scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                Orientation = ScrollOrientation.Vertical,
                BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"],
                Content = contentGrid
            };

            // The first row is 22 high, matching the non-header row height that the header overlay
            // covers.
            Grid contentHeaderGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition
                    {
                        Height = 22
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Star
                    }
                }
            };
            // The header scroller cannot be dragged because of InputTransparent. Its position is
            // driven only by the content scroller's handler below. The 140 margin keeps the
            // captions clear of the label column.
            ScrollView headerScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(140, 0, 0, 0),
                InputTransparent = true,
                Content = headerGrid
            };
            // The vertical scroller spans both rows; the header overlay and the picker are added
            // afterwards in row 0, so they are drawn above it.
            contentHeaderGrid.Children.Add(scrollView, 0, 0);
            Grid.SetRowSpan(scrollView, 2);
            contentHeaderGrid.Children.Add(headerScrollView, 0, 0);
            // The picker stays invisible; it is part of the tree only so
            // QuarterSelectorItem_Clicked can focus it and open its list.
            contentHeaderGrid.Children.Add(quarterPicker);

            // When the columns are scrolled away from the left edge, the label strip stops taking
            // input and switches to a translucent colour. At rest it takes input again and goes
            // back to the page colour.
            contentScrollView.Scrolled += async (sender, args) =>
            {
                if (args.ScrollX != 0)
                {
                    RowHeaders.InputTransparent = true;
                    RowHeaders.BackgroundColor = Color.FromRgba(15, 18, 25, 238);
                }
                else
                {
                    RowHeaders.InputTransparent = false;
                    RowHeaders.BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
                }

                // Mirrors the horizontal offset onto the caption row without animation, so
                // captions track their columns.
                await headerScrollView.ScrollToAsync(args.ScrollX, 0, false);
            };

            // Once the table is scrolled down, the caption row gets an opaque background so rows
            // passing beneath it are hidden. At the top it is transparent again.
            scrollView.Scrolled += (sender, args) =>
            {
                if (args.ScrollY != 0)
                {
                    headerGrid.BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
                }
                else
                {
                    headerGrid.BackgroundColor = Color.Transparent;
                }
            };

            return contentHeaderGrid;
        }

        /// <summary>
        /// Creates the hidden comparison picker with four single-quarter choices and an
        /// every-quarter choice. Each selection loads the matching FinancialsComparison.
        /// </summary>
        private Picker CreateQuarterPicker()
        {
            Picker quarterPicker = new Picker
            {
                Title = "Compare",
                IsVisible = false,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["ProximaNovaReg"],
                FontSize = 15,
                BackgroundColor = Color.Black
            };
            quarterPicker.Items.Add("Q1");
            quarterPicker.Items.Add("Q2");
            quarterPicker.Items.Add("Q3");
            quarterPicker.Items.Add("Q4");
            quarterPicker.Items.Add("Every Quarter");

            quarterPicker.SelectedIndexChanged += async (sender, args) =>
            {
                // Guards against re-entry: while a load is in progress the picker is disabled, and
                // any selection change during that time is ignored.
                if (!quarterPicker.IsEnabled) return;

                try
                {
                    quarterPicker.IsEnabled = false;

                    // Maps the selected text to a comparison. A selection matching no case, such
                    // as none, loads nothing.
                    switch ((string)quarterPicker.SelectedItem)
                    {
                        case "Q1":
                            await LoadDataAsync(FinancialsComparison.Q1);
                            break;
                        case "Q2":
                            await LoadDataAsync(FinancialsComparison.Q2);
                            break;
                        case "Q3":
                            await LoadDataAsync(FinancialsComparison.Q3);
                            break;
                        case "Q4":
                            await LoadDataAsync(FinancialsComparison.Q4);
                            break;
                        case "Every Quarter":
                            await LoadDataAsync(FinancialsComparison.Quarterly);
                            break;
                    }
                }
                finally
                {
                    // Runs even when the load throws, so the picker is never left disabled.
                    quarterPicker.IsEnabled = true;
                }
            };

            return quarterPicker;
        }

        /// <summary>
        /// Describes one table row: its label, a value selector, a display format and an optional
        /// company restriction. The row views call it to get text and colour per report.
        /// </summary>
        private class FieldDefinition
        {
            /// <summary>
            /// The selector is nullable for every constructor, so GetText and GetTextColor always
            /// work with decimal?.
            /// </summary>
            private readonly Func<QuarterlyFinancialReport, decimal?> _valueSelector;
            private readonly FieldFormat _fieldFormat;
            private readonly FieldRestriction? _fieldRestriction;

            public string HeaderText { get; }
            public bool IsSectionHeader { get; }

            /// <summary>
            /// Section-header form: the selector yields zero and the Blank format turns it into a
            /// single space. The restriction stays null, so the header appears for every company
            /// type.
            /// </summary>
            public FieldDefinition(string headerText)
            {
                HeaderText = headerText ?? throw new ArgumentNullException(nameof(headerText));
                IsSectionHeader = true;
                _valueSelector = _ => default(decimal);
                _fieldFormat = FieldFormat.Blank;
            }

            public FieldDefinition(string headerText, Func<QuarterlyFinancialReport, decimal> valueSelector, FieldFormat fieldFormat, bool isSectionHeader = false, FieldRestriction? fieldRestriction = null)
            {
                HeaderText = headerText ?? throw new ArgumentNullException(nameof(headerText));
                IsSectionHeader = isSectionHeader;
                if (valueSelector is null) throw new ArgumentNullException(nameof(valueSelector));
                // Wraps the non-nullable selector so it fits the nullable field. The null check
                // comes before this line because the lambda would not fail until called.
                _valueSelector = report => valueSelector(report);
                _fieldFormat = fieldFormat;
                _fieldRestriction = fieldRestriction;
            }

            public FieldDefinition(string headerText, Func<QuarterlyFinancialReport, decimal?> valueSelector, FieldFormat fieldFormat, bool isSectionHeader = false, FieldRestriction? fieldRestriction = null)
            {
                HeaderText = headerText ?? throw new ArgumentNullException(nameof(headerText));
                IsSectionHeader = isSectionHeader;
                _valueSelector = valueSelector ?? throw new ArgumentNullException(nameof(valueSelector));
                _fieldFormat = fieldFormat;
                _fieldRestriction = fieldRestriction;
            }

            /// <summary>
            /// Null restriction means the row applies to every company type; each of the other two
            /// flags also accepts null.
            /// </summary>
            public bool IsCompanyNeutral => _fieldRestriction == null;
            public bool IsForFinanceCompany => _fieldRestriction == null || _fieldRestriction == FieldRestriction.FinanceOnly;
            public bool IsForNonFinanceCompany => _fieldRestriction == null || _fieldRestriction == FieldRestriction.NonFinanceOnly;

            /// <summary>
            /// Reads the value once and formats it by field kind; Quarter uses value.Value, so its
            /// selector must not return null. Example: a Period of "123|6" gives 123 * 10 + 6 / 3 =
            /// 1232, shown as "Q2 123" (1232 % 10 = 2, 1232 / 10 = 123). Paired formats share a
            /// formatter, e.g. MillionIDR and MillionShares both use the million formatter.
            /// </summary>
            public string GetText(QuarterlyFinancialReport report)
            {
                decimal? value = _valueSelector(report);
                return _fieldFormat switch
                {
                    FieldFormat.Blank => " ",
                    FieldFormat.Quarter => $"Q{(int)value.Value % 10} {(int)value.Value / 10}",
                    FieldFormat.IDR => value.ToFinancialText(),
                    FieldFormat.Shares => value.ToFinancialText(),
                    FieldFormat.MillionIDR => value.ToFinancialMillionText(),
                    FieldFormat.MillionShares => value.ToFinancialMillionText(),
                    FieldFormat.IDRPerShare => value.ToFinancialTextWithDecimals(),
                    FieldFormat.Ratio => value.ToFinancialRatioText(),
                    FieldFormat.Percentage => value.ToFinancialPercentageText(),
                    _ => throw new NotImplementedException(),
                };
            }

            /// <summary>
            /// Section headers are always accent coloured. Other values get a colour from their own
            /// value via ToFinancialTextColor.
            /// </summary>
            public Color GetTextColor(QuarterlyFinancialReport report)
            {
                if (IsSectionHeader)
                    return Colors.Accent;

                return _valueSelector(report).ToFinancialTextColor();
            }
        }

        /// <summary>
        /// Selects the formatter in GetText. Blank is used for section headers, Quarter only for
        /// the first definition.
        /// </summary>
        private enum FieldFormat
        {
            Blank,
            Quarter,
            IDR,
            Shares,
            MillionIDR,
            MillionShares,
            IDRPerShare,
            Ratio,
            Percentage
        }

        /// <summary>
        /// Marks rows shown only for finance companies or only for others. A null FieldRestriction?
        /// means no limit on a field, and an unknown company type in CreateView.
        /// </summary>
        private enum FieldRestriction
        {
            FinanceOnly,
            NonFinanceOnly
        }

        /// <summary>
        /// Order here is row order on screen. The first entry must be the quarter caption, because
        /// ToHeader and ToColumn single it out with First(). Rows with a restriction appear only
        /// when the first report's company type matches it.
        /// </summary>
        private static readonly IReadOnlyList<FieldDefinition> FieldDefinitions = new List<FieldDefinition>
        {
            new FieldDefinition(
                headerText: " ",
                valueSelector: (report) =>
                {
                    string[] periodParts = report.Period.Split('|');
                    var year = Int32.Parse(periodParts[0]);
                    // The month part divided by 3 gives the quarter number, e.g. 9 / 3 = 3. Year
                    // times ten plus quarter packs both into one number that GetText unpacks with
                    // % 10 and / 10.
                    var quarter = Int32.Parse(periodParts[1]) / 3;
                    return year * 10 + quarter;
                },
                fieldFormat: FieldFormat.Quarter,
                isSectionHeader: true),
            new FieldDefinition(
                headerText: "DESCRIPTIVE"),
            new FieldDefinition(
                headerText: "Last Price",
                valueSelector: (report) => report.Data.LastPrice,
                fieldFormat: FieldFormat.IDR),
            new FieldDefinition(
                headerText: "Outstanding Shares",
                valueSelector: (report) => report.Data.OutstandingShares_Million,
                fieldFormat: FieldFormat.MillionShares),
            new FieldDefinition(
                headerText: "Market Capitalization",
                valueSelector: (report) => report.Data.MarketCapitalization_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "BALANCE SHEET"),
            new FieldDefinition(
                headerText: "Total Asset",
                valueSelector: (report) => report.Data.TotalAsset_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Total Liabilities",
                valueSelector: (report) => report.Data.TotalLiabilities_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Total Equity",
                valueSelector: (report) => report.Data.TotalEquity_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Net Debt",
                valueSelector: (report) => report.Data.NetDebt_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "INCOME STATEMENT"),
            new FieldDefinition(
                headerText: "Net Interest Income",
                valueSelector: (report) => report.Data.CumulativeNetInterestIncome_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Income After Provision",
                valueSelector: (report) => report.Data.CumulativeIncomeAfterProvision_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Operating Profit",
                valueSelector: (report) => report.Data.CumulativeOperatingProfit_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Pretax Income",
                valueSelector: (report) => report.Data.CumulativePretaxIncome_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Net Profit",
                valueSelector: (report) => report.Data.CumulativeNetProfit_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "CASH FLOW"),
            new FieldDefinition(
                headerText: "Operating Cash Flow",
                valueSelector: (report) => report.Data.OperatingCashFlow_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Free Cash Flow",
                valueSelector: (report) => report.Data.FreeCashFlow_Million,
                fieldFormat: FieldFormat.MillionIDR),
            new FieldDefinition(
                headerText: "Book Value per Share",
                valueSelector: (report) => report.Data.BookValuePerShare,
                fieldFormat: FieldFormat.IDRPerShare),
            new FieldDefinition(
                headerText: "EARNINGS"),
            new FieldDefinition(
                headerText: "Earnings per Share",
                valueSelector: (report) => report.Data.CumulativeEarningsPerShare,
                fieldFormat: FieldFormat.IDRPerShare),
            new FieldDefinition(
                headerText: "Annualized",
                valueSelector: (report) => report.Data.EarningsPerShareAnnualized,
                fieldFormat: FieldFormat.IDRPerShare),
            new FieldDefinition(
                headerText: "DEBT RATIO"),
            new FieldDefinition(
                headerText: "Loan to Deposit Ratio",
                valueSelector: (report) => report.Data.LoanToDepositRatio_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.FinanceOnly),
            new FieldDefinition(
                headerText: "Non-performing Loans",
                valueSelector: (report) => report.Data.NonPerformingLoans_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.FinanceOnly),
            new FieldDefinition(
                headerText: "Debt to Equity",
                valueSelector: (report) => report.Data.DebtEquityRatio_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.NonFinanceOnly),
            new FieldDefinition(
                headerText: "Gearing Ratio",
                valueSelector: (report) => report.Data.GearingRatio_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.NonFinanceOnly),
            new FieldDefinition(
                headerText: "VALUATION"),
            new FieldDefinition(
                headerText: "Price to Earnings Ratio",
                valueSelector: (report) => report.Data.PriceToEarningsRatio,
                fieldFormat: FieldFormat.Ratio),
            new FieldDefinition(
                headerText: "Price to Book Value Ratio",
                valueSelector: (report) => report.Data.PriceToBookValueRatio,
                fieldFormat: FieldFormat.Ratio),
            new FieldDefinition(
                headerText: "MARGIN"),
            new FieldDefinition(
                headerText: "Gross Margin",
                valueSelector: (report) => report.Data.GrossMargin_Percent,
                fieldFormat: FieldFormat.Percentage),
            new FieldDefinition(
                headerText: "Operating Margin",
                valueSelector: (report) => report.Data.OperatingMargin_Percent,
                fieldFormat: FieldFormat.Percentage),
            new FieldDefinition(
                headerText: "Net Interest Margin",
                valueSelector: (report) => report.Data.NetInterestMargin_Percent,
                fieldFormat: FieldFormat.Percentage),
            new FieldDefinition(
                headerText: "PROFITABILITY"),
            new FieldDefinition(
                headerText: "Return on Asset",
                valueSelector: (report) => report.Data.ReturnOnAsset_Percent,
                fieldFormat: FieldFormat.Percentage),
            new FieldDefinition(
                headerText: "Return on Equity",
                valueSelector: (report) => report.Data.ReturnOnEquity_Percent,
                fieldFormat: FieldFormat.Percentage),
            new FieldDefinition(
                headerText: "LEVERAGE"),
            new FieldDefinition(
                headerText: "Loan Loss Coverage",
                valueSelector: (report) => report.Data.LoanLossCoverage_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.FinanceOnly),
            new FieldDefinition(
                headerText: "Capital Adequacy Ratio",
                valueSelector: (report) => report.Data.CapitalAdequacyRatio_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.FinanceOnly),
            new FieldDefinition(
                headerText: "Interest Coverage Ratio",
                valueSelector: (report) => report.Data.InterestCoverageRatio_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.NonFinanceOnly),
            new FieldDefinition(
                headerText: "Net Debt to EBITDA",
                valueSelector: (report) => report.Data.NetDebtToEBITDA_Percent,
                fieldFormat: FieldFormat.Percentage,
                fieldRestriction: FieldRestriction.NonFinanceOnly)
        };
        #endregion

        #region Load Data
        /// <summary>
        /// Fetches figures for the current stock and comparison, then rebuilds the whole view. It
        /// skips the fetch when the same comparison is already loaded and SetStock has not cleared
        /// the data.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataAsync(FinancialsComparison financialsComparison)
        {
            if (financialsComparison == CurrentFinancialsComparison && CurrentFinancials != null)
                return;

            try
            {
                // No cancellation token is passed, so a slow response still replaces Content when
                // it arrives.
                Financials stockFinancials = await FinancialsClient.Default.GetFinancialsAsync(StockId.Value.Code, financialsComparison, System.Threading.CancellationToken.None);

                // The view is rebuilt before the cache fields are updated. If the fetch or the
                // build throws, the catch leaves the previous view, comparison and data unchanged,
                // and the next call tries again.
                Content = CreateView(QuarterPicker, stockFinancials);
                CurrentFinancialsComparison = financialsComparison;
                CurrentFinancials = stockFinancials;
            } 
            catch
            {
            }           
        }
        #endregion

        #region Lifecycle
        public async void OnAppearing()
        {
            // The page first asks for the every-quarter view; on a return it keeps the comparison
            // the picker chose, whose data is then already loaded.
            await LoadDataAsync(CurrentFinancials != null ? CurrentFinancialsComparison : FinancialsComparison.Quarterly);
        }

        public void OnDisappearing()
        {
        }
        #endregion
    }
}
