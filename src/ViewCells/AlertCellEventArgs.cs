/*
 * Declares a handler delegate and an argument object that passes one Notice to its handlers.
 */
using POST.DataSources.AlertMessages.Responses;

namespace POST.ViewCells
{
    public delegate void AlertCellEventHandler(object sender, AlertCellEventArgs e);

    public class AlertCellEventArgs
    {
        public AlertCellEventArgs(Notice notice)
        {
            this.notice = notice;
        }

        /// <summary>
        /// Get-only, so the Notice stays fixed after the constructor sets it.
        /// </summary>
        public Notice notice { get; }
    }
}
