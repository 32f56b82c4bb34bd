/*
 * Fetches the current stock's corporate actions from CorporateActionClient each time the tab
 * appears and shows them in a list built in code, where a template selector picks the cell for
 * each item.
 */
using System;
using System.Threading;
using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Models;
using POST.ViewCells.CorporateAction;
using Xamarin.Forms;

namespace POST.Views.StockViews
{
    /// <summary>
    /// The stock's corporate actions: meetings (RUPS) and reverse splits, each in its own cell.
    /// </summary>
    public class CorporateActionView : ContentView, IContentView_Stock
    {
        private readonly ListView CorporateActionListView = new ListView
        {
            HasUnevenRows = true,
            SelectionMode = ListViewSelectionMode.None,
            ItemTemplate = new CorporateActionTemplateSelector()
        };

        public StockId? StockId { get; private set; }

        public CorporateActionView()
        {
            BackgroundColor = (Color)Application.Current.Resources["ListViewSeparatorColor"];
            Content = CorporateActionListView;
        }

        public void SetStock(StockId? stockId)
        {
            StockId = stockId;
        }

        public async void OnAppearing()
        {
            if (StockId == null) return;
            var stockId = StockId.Value;
            // The earlier stock's list is removed before the fetch, so a fetch that throws leaves
            // the list empty.
            CorporateActionListView.ItemsSource = null;
            try
            {
                var corporateActions = await CorporateActionClient.Default.GetCorporateActionAsync(stockId.Code, CancellationToken.None);
                // If SetStock changed the stock during the await, this older reply is dropped so
                // it cannot replace the newer stock's list.
                if (StockId == stockId)
                    CorporateActionListView.ItemsSource = corporateActions;
            }
            catch (Exception)
            {
            }
        }

        public void OnDisappearing()
        {
        }

        private class CorporateActionTemplateSelector : DataTemplateSelector
        {
            private readonly DataTemplate _rups = new DataTemplate(typeof(RupsViewCell));
            private readonly DataTemplate _stockReverse = new DataTemplate(typeof(StockReverseViewCell));

            /// <summary>
            /// Only a type exactly equal to REVERSE, case included, gets the reverse split cell;
            /// every other value, null included, gets the meeting cell.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
                ((CorporateAction)item).type == "REVERSE" ? _stockReverse : _rups;
        }
    }
}
