/*
 * A stock record bound to JSON by Newtonsoft.Json property names. Two computed views, left out of
 * serialization, turn the raw board and prev values into model-friendly types.
 */
using POST.Models;
using Newtonsoft.Json;
using System;
namespace POST.DataSources.DataFeedMessages {
	public class StockInitMessage2 {
		[JsonProperty("sectorId")]
		public Int32 sectorId { get; set; }
		[JsonProperty("code")]
		public String code { get; set; }
		[JsonProperty("isLQ45")]
		public Boolean isLQ45 { get; set; }
		[JsonProperty("sharesPerLot")]
		public Int64 sharesPerLot { get; set; }
		[JsonProperty("prev")]
		public Decimal prev { get; set; }
		[JsonProperty("name")]
		public String name { get; set; }
		[JsonProperty("remarks2")]
		public String remarks2 { get; set; }
		[JsonProperty("id")]
		public String id { get; set; }
		[JsonProperty("isSyariah")]
		public Boolean isSyariah { get; set; }
		[JsonProperty("board")]
		public String board { get; set; }
		[JsonProperty("totalShares")]
		public Int64 totalShares { get; set; }
		/// <summary>
		/// Falls back to RG when board is null or not a MarketType name, e.g. a board of "XYZ"
		/// yields RG.
		/// </summary>
		[JsonIgnore]
		public MarketType MarketType => Enum.TryParse(board, out MarketType output) ? output : MarketType.RG;
		/// <summary>
		/// A prev of 0 means no previous price and surfaces as null; any other value passes through
		/// unchanged.
		/// </summary>
		[JsonIgnore]
		public Decimal? PrevPrice => prev == 0M ? default(Decimal?) : prev;
	}
}
