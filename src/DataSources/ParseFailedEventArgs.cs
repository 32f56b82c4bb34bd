/*
 * Carries the number of bytes dropped and a required, non-null message for a failed parse.
 */
using System;

namespace POST.DataSources
{
    public class ParseFailedEventArgs
    {
        public int BytesDropped { get; }
        public string Message { get; }

        public ParseFailedEventArgs(int bytesDropped, string message)
        {
            this.BytesDropped = bytesDropped;
            this.Message = message ?? throw new ArgumentNullException(nameof(message));
        }
    }
}
