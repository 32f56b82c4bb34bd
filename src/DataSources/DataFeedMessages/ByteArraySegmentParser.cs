using System;
using System.Globalization;
using System.Text;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>
	/// Big-endian reader over one frame body (see MessageType for the encodings). A read past the segment's end
	/// throws, even when the underlying buffer holds more bytes.
	/// </summary>
	public class ByteArraySegmentParser {
		[ThreadStatic] private static ByteArraySegmentParser instance;
		private byte[] buffer;
		private int position, end;
		public static ByteArraySegmentParser ReuseInstance(byte[] buffer, Int32 offset, Int32 size) {
			var parser = instance ?? (instance = new ByteArraySegmentParser());
			parser.buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
			parser.position = offset;
			parser.end = offset + size;
			return parser;
		}
		private int Take(int count) {
			if (position + count > end) throw new IndexOutOfRangeException("Read past the end of the message.");
			position += count;
			return position - count;
		}
		public Byte ReadByte() => buffer[Take(1)];
		public Int32 ReadInt32() { int p = Take(4); return buffer[p] << 24 | buffer[p + 1] << 16 | buffer[p + 2] << 8 | buffer[p + 3]; }
		public Int64 ReadInt64() => (Int64)ReadInt32() << 32 | (UInt32)ReadInt32();
		public Decimal ReadDecimal() => ReadInt64() / 10000M;
		public String ReadPOSTString() { int length = ReadByte() << 8 | ReadByte(); return Encoding.UTF8.GetString(buffer, Take(length), length); }
		/// <summary>A str "yyyy-MM-dd HH:mm:ss", exchange local time.</summary>
		public DateTime ReadDateTime() => DateTime.ParseExact(ReadPOSTString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		/// <summary>A str holding the member name; an unknown name throws.</summary>
		public T ReadEnum<T>() where T : struct => Enum.TryParse(ReadPOSTString(), out T value) && Enum.IsDefined(typeof(T), value) ? value : throw new ArgumentException($"Not a valid {typeof(T).Name} value.");
	}
}
