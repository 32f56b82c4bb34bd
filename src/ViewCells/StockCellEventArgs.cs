using POST.Models;

namespace POST.ViewCells
{
    public delegate void StockCellEventHandler(object sender, StockCellEventArgs e);

    /// <summary>
    /// Carries the tapped or held stock from a stock row to its handler.
    /// </summary>
    public class StockCellEventArgs
    {
        public StockCellEventArgs(Stock stock)
        {
            Stock = stock;
        }

        public Stock Stock { get; }
    }
}
