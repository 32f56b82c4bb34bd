/*
 * Asks the user to confirm a tax report request before it is sent: the popup lists name, e-mail,
 * report kind and year, then offers Request and Cancel. Request disables the page and sends the
 * TaxReportMessageReq through AthenaClient with a 20-second timeout. On success it closes all
 * popups and clears the input of the TaxReportPage passed in; a refused or failed send leaves the
 * popup open with a toast. The request and page references are held from construction until the
 * send.
 */
using POST.DataSources;
using POST.DataSources.TaxReportMessages;
using POST.Extensions;
using POST.Pages.PortfolioPages;
using POST.Services;

using System;
using System.Threading;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

using Constants = POST.Constants;

namespace POST.Dialogs
{
    /// <summary>
    /// Confirmation popup for a tax report request: shows what will be e-mailed where, and on Request sends it;
    /// a sent request clears the tax report form.
    /// </summary>
    public class TaxReportRequestConfirmation : PopupPage
    {
        TaxReportMessageReq request;
        TaxReportPage taxReportPage;

        public TaxReportRequestConfirmation(TaxReportMessageReq request, TaxReportPage taxReportPage, string email, string name)
        {
            this.request = request;
            this.taxReportPage = taxReportPage;

            // Tapping outside the card does not dismiss it, so the popup closes only through its
            // buttons or a successful send.
            CloseWhenBackgroundIsClicked = false;

            // ReportType 1 reads as a dividend report and any other value as a transaction report;
            // within that, 'S' shows Sell, 'B' Buy and any other character All, so 'X' would also
            // read All.
            var report = request.ReportType == 1 ? "Dividend Report"
                : $"Transaction Report ({(request.OrderType == 'S' ? "Sell" : request.OrderType == 'B' ? "Buy" : "All")})";

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                Spacing = 1,
                BackgroundColor = Constants.Colors.PageBackgroundDialogColor,
                Children =
                {
                    new StackLayout {
                        Children = {
                            new Label {
                                Text = "Tax Report Request Confirmation",
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                                FontSize = 15.0,
                                TextColor = Color.White
                            }
                        },
                        Padding = new Thickness(10),
                        BackgroundColor = Constants.Colors.FieldNameColor
                    },
                    GetRow("Name", name),
                    GetRow("Email", email),
                    GetRow("Report", report),
                    GetRow("Year", request.ReportYear.ToString()),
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
                                // Apply sets the grid column inside the object initializer,
                                // putting Request in the first column and Cancel in the second.
                                Text = "Request",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                BackgroundColor = Constants.Colors.Accent,
                                TextColor = Color.White,
                                Command = new Command(async () => { await OnConfirmRequestAsync(); })
                            }.Apply(button => { Grid.SetColumn(button, 0); }),
                            new Button {
                                Text = "Cancel",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                BackgroundColor = Color.FromRgb(242, 242, 242),
                                TextColor = Color.Black,
                                Command = new Command(async () => { await PopupNavigation.Instance.PopAllAsync(); })
                            }.Apply(button => { Grid.SetColumn(button, 1); })
                        }
                    }
                }
            };
        }

        /// <summary>
        /// One detail row: the name at the start and the value at the end of the same cell.
        /// </summary>
        View GetRow(string name, string value)
        {
            // Neither label is given a row or column, so both share the grid's single cell; the
            // value's end alignment and 10-unit right margin keep it apart from the name.
            return new Grid {
                Padding = new Thickness(10),
                Children =
                {
                    new Label
                    {
                        Text = name,
                        FontSize = 13.0,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                        TextColor = Constants.Colors.PageTextDialogColor
                    },
                    new Label
                    {
                        Text = value,
                        FontSize = 13.0,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                        TextColor = Constants.Colors.PageTextDialogColor,
                        HorizontalTextAlignment = TextAlignment.End
                    }.Apply(_ => { _.Margin = new Thickness(0, 0, 10, 0); })
                }
            };
        }

        /// <summary>
        /// Sends the request; the popup closes after a sent request and stays open after a refused or failed one.
        /// </summary>
        async Task OnConfirmRequestAsync()
        {
            try
            {
                // Disabling the page blocks further taps on Request while the call is pending; the
                // finally block turns it back on whatever the outcome.
                IsEnabled = false;

                // The token source cancels after 20 seconds, and a cancellation or any other
                // exception goes to the catch, which shows the generic failure toast.
                var response = await AthenaClient.Current.RequestTaxReportAsync(request, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
                if (response.IsSuccessStatusMessage)
                {
                    DependencyService.Get<IToastMessage>().Show("Tax Report Request sent. " + response.Message);
                    // PopAllAsync removes every popup on the stack, not just this one, before the
                    // form is cleared.
                    await PopupNavigation.Instance.PopAllAsync();
                    // Runs after the popups are gone, so the page's fields reset only for a
                    // request the server accepted.
                    taxReportPage.ClearInput();
                }
                else
                {
                    // The server's Message is appended to both the success and failure text, so
                    // its content reaches the user unchanged.
                    DependencyService.Get<IToastMessage>().Show("Tax Report Request Failed. " + response.Message);
                }
            }
            catch
            {
                DependencyService.Get<IToastMessage>().Show("Tax Report Request Failed.");
            }
            finally
            {
                IsEnabled = true;
            }
        }
    }
}
