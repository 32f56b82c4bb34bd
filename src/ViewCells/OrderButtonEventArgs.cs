/*
 * Defines a handler delegate and an event-args class carrying one Price, which is set once at
 * construction.
 */
using POST.Models.Primitives;

namespace POST.ViewCells
{
    public delegate void OrderButtonEventHandler(object sender, OrderButtonEventArgs e);

    public class OrderButtonEventArgs
    {
        public Price Price { get; }

        public OrderButtonEventArgs(Price price)
        {
            Price = price;
        }
    }
}
