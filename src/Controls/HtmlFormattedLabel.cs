/*
 * Declares a Xamarin.Forms Label subclass that so far adds no behavior of its own.
 */
using Xamarin.Forms;

namespace POST.Controls
{
    internal class HtmlFormattedLabel : Label
    {
        /// <summary>
        /// Does nothing itself; all setup comes from the base Label constructor.
        /// </summary>
        public HtmlFormattedLabel()
        {
        }
    }
}
