/*
 * Carries one parsed feed message to DataReceived handlers; a null message is rejected when the
 * object is built.
 */
using POST.DataSources.DataFeedMessages;
using System;

namespace POST.DataSources
{
    public class DataReceivedEventArgs
    {
        public DataFeedMessageBase Message { get; }



        public DataReceivedEventArgs(DataFeedMessageBase message)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }
    }
}
