/*
 * Shows a read-only card for an order with Tracking and Close buttons, and supplies the static
 * card, label and button builders that AmendWithdrawDialog also uses. GetCardView stacks a
 * coloured title, a two-column details grid, any extra rows the caller passes and a row of
 * buttons. GetLabel and GetButton look up their fonts in the application resources by key.
 */
using POST.DataSources.AthenaMessages.Responses;
using POST.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace POST.Dialogs
{
    /// <summary>
    /// The details of an order that is no longer open, with its tracking.
    /// </summary>
    public class OrderInformationDialog : PopupPage
    {
        public OrderInformationDialog(Order order, long sharesPerLot)
        {
            // An empty rows array puts nothing between the details and the buttons.
            Content = GetCardView("ORDER INFORMATION", order, sharesPerLot, new View[0],
                GetButton("TRACKING", async () => await PopupNavigation.Instance.PushAsync(new OrderTrackingDialog(order, sharesPerLot))),
                GetButton("CLOSE", async () => await PopupNavigation.Instance.RemovePageAsync(this)));
        }

        /// <summary>
        /// A card like the order dialog's: the title on the action's colour, the order's details, the extra
        /// rows, then the buttons side by side.
        /// </summary>
        internal static View GetCardView(string title, Order order, long sharesPerLot, IEnumerable<View> rows, params Button[] buttons)
        {
            var details = new Grid { Padding = new Thickness(10), ColumnSpacing = 10 };
            // Each pair becomes one grid row, label on the left and value on the right; Value is
            // price times lots times shares per lot, so a price of 1,500 with 10 lots and 100
            // shares per lot shows 1,500,000.
            var fields = new[]
            {
                ("Order ID", order.OrderId.ToString()), ("Code", $"{order.StockCode} ({order.MarketType})"), ("Action", order.Action.ToString().ToUpper()),
                ("Price", $"{order.Price:N0}"), ("Lot", $"{order.Volume:N0}"), ("Remaining", $"{order.RemainingVolume:N0}"), ("Traded", $"{order.TradedVolume:N0}"),
                ("Value", $"{order.Price * order.Volume * sharesPerLot:N0}"), ("Status", order.OrderStatus.ToString()), ("Time", $"{order.Placed:HH:mm:ss}")
            };
            for (int i = 0; i < fields.Length; i++)
            {
                details.Children.Add(GetLabel(fields[i].Item1, "DINProRegular"), 0, i);
                details.Children.Add(GetLabel(fields[i].Item2, "DINProMedium"), 1, i);
            }
            var buttonGrid = new Grid { Padding = new Thickness(10) };
            // Each button goes in its own column of a single row, so the buttons sit side by side
            // whatever their count.
            for (int i = 0; i < buttons.Length; i++)
                buttonGrid.Children.Add(buttons[i], i, 0);
            var card = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                BackgroundColor = Constants.Colors.PageBackgroundDialogColor,
                Children =
                {
                    new StackLayout
                    {
                        // Buy orders get the LoseBackground colour and every other action gets
                        // GainBackground.
                        Padding = new Thickness(10),
                        BackgroundColor = order.Action == OrderAction.Buy ? Constants.Colors.LoseBackground : Constants.Colors.GainBackground,
                        Children = { new Label { Text = title, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"], FontSize = 15, TextColor = Color.White } }
                    },
                    details
                }
            };
            // The caller's rows go after the details and before the buttons, so the buttons always
            // end the card.
            foreach (var row in rows)
                card.Children.Add(row);
            card.Children.Add(buttonGrid);
            return card;
        }

        internal static Label GetLabel(string text, string font) => new Label
        {
            Text = text,
            FontSize = 13,
            FontFamily = (OnPlatform<string>)Application.Current.Resources[font],
            TextColor = Constants.Colors.PageTextDialogColor
        };

        internal static Button GetButton(string text, Action clicked)
        {
            var button = new Button { Text = text, FontSize = 12, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"] };
            // The handler ignores sender and arguments; an async lambda passed as clicked runs as
            // async void, so its exceptions are not caught here.
            button.Clicked += (sender, e) => clicked();
            return button;
        }
    }
}
