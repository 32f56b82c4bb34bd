using POST.Models;

namespace POST.Views
{
    /// <summary>
    /// A tab view of StockPage: it gets the stock, then appears and disappears with its tab.
    /// </summary>
    public interface IContentView_Stock
    {
        void SetStock(StockId? stockId);
        void OnAppearing();
        void OnDisappearing();
    }
}
