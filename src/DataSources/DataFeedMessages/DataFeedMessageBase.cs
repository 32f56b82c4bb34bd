using Redux;
using System;
namespace POST.DataSources.DataFeedMessages {
    /// <summary>
    /// Specific Application Message abstraction.
    /// </summary>
    public abstract class DataFeedMessageBase : IAction {
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The type of the message.</value>
        public abstract MessageType MessageType { get; }
        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public Int32 Size { get; }
        /// <summary>
        /// Parser. Only available in constructor
        /// </summary>
        protected ByteArraySegmentParser Parser;
        /// <summary>
        /// Initializes a new instance of the <see cref="DataFeedMessageBase"/> class.
        /// </summary>
        protected DataFeedMessageBase() { }
        /// <summary>
        /// Reads the first byte as the type code and throws ArgumentException if it differs from
        /// MessageType, so subclasses must return a constant from that property.
        /// </summary>
        protected DataFeedMessageBase(Byte[] buffer, Int32 bufferOffset, int bufferSize) {
            // The parser comes from a reused instance, so it must not be kept after construction;
            // subclasses set it to null when done.
            Parser = ByteArraySegmentParser.ReuseInstance(buffer, bufferOffset, bufferSize);
            Size = bufferSize;
            if (Parser.ReadByte() != (Int32)MessageType) throw new ArgumentException($"Binary does not contain {MessageType} message");
        }
        public override string ToString() => $"{MessageType}";
    }
}
