/*
 * Holds one listed stock's reference data and latest quote, and derives display values from them;
 * a second class keeps an index's chart points ordered by time slot. A Stock is built either from
 * a code, market type and name only, or also with lot size, share count, remarks and previous
 * price. In the second case the Remarks string is decoded once, by character position, into
 * notation texts and flags. Later, UpdateWithBasicInformation, UpdateWithStockQuote and UpdateWith
 * overwrite its state in place, and the read-only properties compute change figures, colors,
 * glyphs and a relative timestamp from Previous, OHLC and the best prices. IndexChart is either
 * reloaded wholesale from intraday data filtered to today, or fed single tuples that merge into
 * its slot-ordered sequence.
 */
using System;
using System.Linq;
using System.Text;

namespace POST.Models
{
    /// <summary>
    /// Mutable per-stock state keyed by Id. Each update method also sets Updated, and the computed
    /// properties reread the current state on every access instead of storing results.
    /// </summary>
    public class Stock : IUniqueIndexable<StockId>
    {
        /// <summary>
        /// The SpecialNotation values are get-only, so only the remarks decoding in the second
        /// constructor sets them; the update methods change Remarks but leave these texts as first
        /// decoded. They default to empty, except SpecialNotation2Short, which stays "-" when
        /// Remarks is null, empty or no longer than 18 characters.
        /// </summary>
        public string SpecialNotation1LongNoNewLine { get; } = "";
        public string SpecialNotation1Long { get; } = "";
        public string SpecialNotation1Short { get; } = "";
        public string SpecialNotation2Long { get; } = "";
        public string SpecialNotation2Short { get; } = "-";
        /// <summary>
        /// Built from the code and market type; UpdateWith refuses a Stock whose Id differs.
        /// </summary>
        public StockId Id { get; }

        /// <summary>
        /// The first constructor never sets Previous, so a stock built that way stays false here
        /// until the second constructor, an update or a copy supplies a non-null previous price.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this.Previous != null;
            }
        }

        public string Name { get; private set; }

        public int? SectorId { get; private set; }

        public string SubSector { get; private set; }

        public bool IsSyariah { get; private set; }

        public bool IsLQ45 { get; private set; }

        /// <summary>
        /// Null until the second constructor, UpdateWithBasicInformation or UpdateWith supplies it.
        /// UpdateWithStockQuote reads its Value for every volume conversion, so it throws
        /// InvalidOperationException when called before a lot size is set.
        /// </summary>
        public long? SharesPerLot { get; private set; }

        public Primitives.Shares? TotalShares { get; private set; }

        public string Remarks { get; private set; }

        public bool IsPreOpening { get; private set; }

        /// <summary>
        /// Publicly settable; UpdateWith does not copy it.
        /// </summary>
        public bool IsRecent { get; set; }

        public decimal? Previous { get; private set; }

        /// <summary>
        /// Null when no usable price set has arrived or the last quote lacked one; every comparison
        /// property below treats that as undetermined.
        /// </summary>
        public OHLC? OHLC { get; private set; }

        /// <summary>
        /// During pre-opening with a quote this gives the open price; otherwise it falls back to
        /// Previous even when OHLC exists. E.g. with IsPreOpening true, Open 1000 and Previous 980
        /// it gives 1000, and the same quote with IsPreOpening false gives 980.
        /// </summary>
        public decimal? OpenOrPrevious
        {
            get
            {
                if (this.IsPreOpening && this.OHLC != null)
                    return this.OHLC.Value.Open;
                else
                    return this.Previous;
            }
        }

        /// <summary>
        /// Close of the current OHLC when there is one, else Previous; null only when both are
        /// missing.
        /// </summary>
        public decimal? LastOrPrevious
        {
            get
            {
                return (this.OHLC != null) ? this.OHLC.Value.Close : this.Previous;
            }
        }

        /// <summary>
        /// Set to "CLOSED" when a quote arrives without a usable price set, and cleared to null
        /// when it has one.
        /// </summary>
        public string Notice { get; private set; }

        public Magnitudes<Primitives.Shares> Magnitudes { get; private set; }

        /// <summary>
        /// False until the first UpdateWithStockQuote, or an UpdateWith from a stock that has
        /// magnitudes.
        /// </summary>
        public bool HasMagnitudes
        {
            get
            {
                return this.Magnitudes != null;
            }
        }

        public decimal? BestBidPrice { get; private set; }

        public Primitives.Shares? BestBidVolume { get; private set; }

        public decimal? BestOfferPrice { get; private set; }

        public Primitives.Shares? BestOfferVolume { get; private set; }

        public Primitives.Shares? LastTradeVolume { get; private set; }

        public Magnitudes<Primitives.Shares> TotalForeignSell { get; private set; }

        public Magnitudes<Primitives.Shares> TotalForeignBuy { get; private set; }

        public Magnitudes<Primitives.Shares> TotalDomesticSell { get; private set; }

        public Magnitudes<Primitives.Shares> TotalDomesticBuy { get; private set; }

        /// <summary>
        /// Holds local time from DateTime.Now, which Timestamp compares with DateTime.Today.
        /// </summary>
        public DateTime? Updated { get; private set; }

        /// <summary>
        /// Creates a bare stock with only identity and name. Lot size, previous price and Updated
        /// stay null, so IsInitialized and HasTimestamp are false and UpdateWithStockQuote cannot
        /// run until a lot size arrives. A null code or name throws ArgumentNullException.
        /// </summary>
        public Stock(string code, MarketType marketType, string name)
        {
            this.Id = new StockId(code ?? throw new ArgumentNullException(nameof(code)), marketType);
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.IsRecent = false;
        }

        /// <summary>
        /// Builds a stock with lot size, share count and previous price, then decodes Remarks by
        /// position in three independent try blocks plus a substring step. An index past the end of
        /// the string throws inside a block, and the empty catch ends just that block; its results
        /// are lost while earlier blocks keep theirs. A short Remarks therefore never makes the
        /// constructor fail.
        /// </summary>
        public Stock(string code, MarketType marketType, string name, long sharesPerLot,
                     long totalShares, string remarks, decimal? previous)
        {
            this.Id = new StockId(code ?? throw new ArgumentNullException(nameof(code)), marketType);
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.SharesPerLot = sharesPerLot;
            this.TotalShares = new Primitives.Shares(totalShares, sharesPerLot);
            this.Remarks = remarks;
            this.Previous = previous;
            string remarkLongNoNewLine = "";
            string remarkLong = "";
            string remarkShort = "";
            string notation2Long = "";
            // A null or empty Remarks skips all decoding and leaves IsPreOpening and IsSyariah
            // false and the notations at their defaults; Updated is still set.
            if (!string.IsNullOrEmpty(this.Remarks))
            {
                string currRemark;
                try
                {
                    // Position 3 sets IsPreOpening: "O" makes it true and "-" false, while any
                    // other character leaves it false as initialized.
                    currRemark = this.Remarks[3].ToString();
                    switch (currRemark)
                    {
                        case "-":
                            this.IsPreOpening = false;
                            break;
                        case "O":
                            this.IsPreOpening = true;
                            break;
                        default:
                            break;
                    }
                    currRemark = null;
                    // Position 6 decides IsSyariah by membership in the listed character set.
                    // Because this read comes after IsPreOpening is set, a Remarks of 4 to 6
                    // characters still yields IsPreOpening but leaves IsSyariah false.
                    currRemark = this.Remarks[6].ToString();
                    if (!string.IsNullOrEmpty(currRemark))
                    {
                        if (currRemark == "3" || currRemark == "7" || currRemark == "A" ||
                            currRemark == "D" || currRemark == "E" || currRemark == "G" ||
                            currRemark == "K" || currRemark == "L" || currRemark == "N" ||
                            currRemark == "P" || currRemark == "R" || currRemark == "S" ||
                            currRemark == "T" || currRemark == "V" || currRemark == "W" ||
                            currRemark == "X"
                            )
                        {
                            this.IsSyariah = true;
                        }
                        else
                        {
                            this.IsSyariah = false;
                        }
                    }
                    currRemark = null;
                }
                catch
                {
                }
                try
                {
                    // Builds three parallel texts from positions 0-1, 2, 3 and 4: a
                    // comma-separated long form, a line-per-item long form and a compact short
                    // code. E.g. a Remarks starting "CDM-1" gives the short code "CDM-M" and the
                    // no-newline text "Cum Dividend, Marginable, Non Preop., MBX". The properties
                    // are assigned only at the end, so a Remarks under five characters leaves all
                    // three empty.
                    StringBuilder sbLongNoNewLine = new StringBuilder();
                    StringBuilder sbLong = new StringBuilder();
                    StringBuilder sbShort = new StringBuilder();
                    // Positions 0 and 1 are read together as one two-character code.
                    currRemark = this.Remarks[0].ToString() + this.Remarks[1];
                    switch (currRemark)
                    {
                        case "--":
                            sbLongNoNewLine.Append("No Corp. Action, ");
                            sbLong.Append("No Corp. Action\r\n");
                            sbShort.Append("--");
                            break;
                        case "CD":
                            sbLongNoNewLine.Append("Cum Dividend, ");
                            sbLong.Append("Cum Dividend\r\n");
                            sbShort.Append("CD");
                            break;
                        case "CB":
                            sbLongNoNewLine.Append("Cum Bonus, ");
                            sbLong.Append("Cum Bonus\r\n");
                            sbShort.Append("CB");
                            break;
                        case "CR":
                            sbLongNoNewLine.Append("Cum Right, ");
                            sbLong.Append("Cum Right\r\n");
                            sbShort.Append("CR");
                            break;
                        case "CA":
                            sbLongNoNewLine.Append("Any Combination of cum remarks (Cash dividend, stock dividend and/ or stock bonus), ");
                            sbLong.Append("Any Combination of cum remarks (Cash dividend, stock dividend and/ or stock bonus)\r\n");
                            sbShort.Append("CA");
                            break;
                        case "XD":
                            sbLongNoNewLine.Append("Ex Dividend, ");
                            sbLong.Append("Ex Dividend\r\n");
                            sbShort.Append("XD");
                            break;
                        case "XB":
                            sbLongNoNewLine.Append("Ex Bonus, ");
                            sbLong.Append("Ex Bonus\r\n");
                            sbShort.Append("XB");
                            break;
                        case "XR":
                            sbLongNoNewLine.Append("Ex Right, ");
                            sbLong.Append("Ex Right\r\n");
                            sbShort.Append("XR");
                            break;
                        case "XA":
                            sbLongNoNewLine.Append("Any Combination of Ex remarks (Cash dividend, stock dividend and/ or stock bonus), ");
                            sbLong.Append("Any Combination of Ex remarks (Cash dividend, stock dividend and/ or stock bonus)\r\n");
                            sbShort.Append("XA");
                            break;
                        case "RS":
                            sbLongNoNewLine.Append("Reverse Stock, ");
                            sbLong.Append("Reverse Stock\r\n");
                            sbShort.Append("RS");
                            break;
                        case "SS":
                            sbLongNoNewLine.Append("Stock Split, ");
                            sbLong.Append("Stock Split\r\n");
                            sbShort.Append("SS");
                            break;
                        default:
                            break;
                    }
                    remarkLongNoNewLine += sbLongNoNewLine.ToString();
                    sbLongNoNewLine.Clear();

                    remarkLong += sbLong.ToString();
                    sbLong.Clear();

                    // An unrecognised two-character code adds nothing to the long texts but pads
                    // the short code with "--". Unknown characters at positions 2, 3 and 4 pad it
                    // with "-" in the same way, so each part keeps its width; e.g. "ZZ?-1" gives
                    // "---" + "-" + "M" = "----M".
                    if (sbShort.Length == 0)
                        remarkShort += "--";

                    remarkShort += sbShort.ToString();
                    sbShort.Clear();

                    currRemark = this.Remarks[2].ToString();
                    switch (currRemark)
                    {
                        case "M":
                            sbLongNoNewLine.Append("Marginable, ");
                            sbLong.Append("Marginable\r\n");
                            sbShort.Append("M");
                            break;
                        case "S":
                            sbLongNoNewLine.Append("Marginable & Short Selling, ");
                            sbLong.Append("Marginable & Short Selling\r\n");
                            sbShort.Append("S");
                            break;
                        case "U":
                            sbLongNoNewLine.Append("Unmarginable, ");
                            sbLong.Append("Unmarginable\r\n");
                            sbShort.Append("-");
                            break;
                        case "D":
                            sbLongNoNewLine.Append("Designated, ");
                            sbLong.Append("Designated\r\n");
                            sbShort.Append("D");
                            break;
                        default:
                            break;
                    }
                    remarkLongNoNewLine += sbLongNoNewLine.ToString();
                    sbLongNoNewLine.Clear();
                    remarkLong += sbLong.ToString();
                    sbLong.Clear();
                    if (sbShort.Length == 0)
                        remarkShort += "-";
                    remarkShort += sbShort.ToString();
                    sbShort.Clear();

                    currRemark = this.Remarks[3].ToString();
                    switch (currRemark)
                    {
                        case "-":
                            sbLongNoNewLine.Append("Non Preop., ");
                            sbLong.Append("Non Preop.\r\n");
                            sbShort.Append("-");
                            break;
                        case "O":
                            sbLongNoNewLine.Append("Preop., ");
                            sbLong.Append("Preop.\r\n");
                            sbShort.Append("O");
                            break;
                        default:
                            break;
                    }
                    remarkLongNoNewLine += sbLongNoNewLine.ToString();
                    sbLongNoNewLine.Clear();
                    remarkLong += sbLong.ToString();
                    sbLong.Clear();
                    if (sbShort.Length == 0)
                        remarkShort += "-";
                    remarkShort += sbShort.ToString();
                    sbShort.Clear();

                    // Position 4 items have no trailing separator. With a known code here the
                    // no-newline text ends cleanly; with an unknown one it ends in the ", " of the
                    // previous item.
                    currRemark = this.Remarks[4].ToString();
                    switch (currRemark)
                    {
                        case "1":
                            sbLongNoNewLine.Append("MBX");
                            sbLong.Append("MBX");
                            sbShort.Append("M");
                            break;
                        case "2":
                            sbLongNoNewLine.Append("DBX");
                            sbLong.Append("DBX");
                            sbShort.Append("D");
                            break;
                        case "3":
                            sbLongNoNewLine.Append("ACCELERATION");
                            sbLong.Append("ACCELERATION");
                            sbShort.Append("A");
                            break;
                        default:
                            break;
                    }
                    remarkLongNoNewLine += sbLongNoNewLine.ToString();
                    this.SpecialNotation1LongNoNewLine = remarkLongNoNewLine;
                    remarkLong += sbLong.ToString();
                    this.SpecialNotation1Long = remarkLong;
                    if (sbShort.Length == 0)
                        remarkShort += "-";
                    remarkShort += sbShort.ToString();
                    this.SpecialNotation1Short = remarkShort;
                    sbLongNoNewLine.Clear();
                    remarkLongNoNewLine = null;
                    sbLong.Clear();
                    remarkLong = null;
                    sbShort.Clear();
                    remarkShort = null;
                }
                catch
                {
                }
                try
                {
                    // Decodes positions 18 to 22 into SpecialNotation2Long. Each recognised flag
                    // appends its sentence, and only position 18's text ends with a line break, so
                    // the texts from positions 19 to 22 are joined without a separator. The
                    // property is set only after position 22 is read, so a Remarks shorter than 23
                    // characters leaves it empty even when some flags are present.
                    StringBuilder sb = new StringBuilder();

                    currRemark = this.Remarks[18].ToString();
                    switch (currRemark)
                    {
                        case "B":
                            sb.Append("Bankruptcy filing against the company\r\n");
                            break;
                        case "M":
                            sb.Append("Moratorioum of debt payment\r\n");
                            break;
                        default:
                            break;
                    }
                    notation2Long += sb.ToString();
                    sb.Clear();

                    currRemark = this.Remarks[19].ToString();
                    if (currRemark == "E")
                        sb.Append("Negative equity");
                    notation2Long += sb.ToString();
                    sb.Clear();

                    currRemark = this.Remarks[20].ToString();
                    switch (currRemark)
                    {
                        case "A":
                            sb.Append("Adverse opinion of the audited financial report");
                            break;
                        case "D":
                            sb.Append("Disclaimer opinion of the audited financial report");
                            break;
                        default:
                            break;
                    }
                    notation2Long += sb.ToString();
                    sb.Clear();

                    currRemark = this.Remarks[21].ToString();
                    if (currRemark == "L")
                        sb.Append("Late submission of financial report");
                    notation2Long += sb.ToString();
                    sb.Clear();

                    currRemark = this.Remarks[22].ToString();
                    if (currRemark == "S")
                        sb.Append("No sales based on latest financial report");
                    notation2Long += sb.ToString();

                    this.SpecialNotation2Long = notation2Long;
                    sb.Clear();
                    notation2Long = null;
                }
                catch
                {
                }
                try
                {
                    // The short form is the raw tail of Remarks from position 18 on, without
                    // decoding; e.g. a 23-character Remarks gives its last five characters.
                    if (this.Remarks.Length > 18)
                        this.SpecialNotation2Short = this.Remarks.Substring(18);
                }
                catch
                {
                }
            }
            this.Updated = DateTime.Now;
        }

        /// <summary>
        /// Overwrites all reference data in one call, including Previous and IsPreOpening, and
        /// takes IsSyariah straight from the caller. The new remarks string is stored but not
        /// decoded, so the SpecialNotation texts keep their constructor values. A null previous
        /// makes IsInitialized false again, and a null name throws ArgumentNullException before any
        /// field changes.
        /// </summary>
        public void UpdateWithBasicInformation(string name, int sectorId, string subSector, bool isSyariah, bool isLQ45,
                                               long sharesPerLot, long totalShares, string remarks, decimal? previous,
                                               bool isPreOpening)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.SectorId = sectorId;
            this.SubSector = subSector;
            this.IsSyariah = isSyariah;
            this.IsLQ45 = isLQ45;
            this.SharesPerLot = sharesPerLot;
            this.TotalShares = new Primitives.Shares(totalShares, sharesPerLot);
            this.Remarks = remarks;
            this.Previous = previous;
            this.IsPreOpening = isPreOpening;
            this.Updated = DateTime.Now;
        }

        /// <summary>
        /// Applies one quote snapshot. Prices are stored as given, while each volume is converted
        /// with the current SharesPerLot by passing it to CreateOrUpdate together with the existing
        /// value. SharesPerLot must already be set.
        /// </summary>
        public void UpdateWithStockQuote(decimal? previous, decimal? open, decimal? high, decimal? low, decimal? last,
                                         decimal volume, decimal value, decimal frequency,
                                         decimal? bestBidPrice, decimal? bestBidVolume, decimal? bestOfferPrice,
                                         decimal? bestOfferVolume, decimal? lastTradeVolume,
                                         decimal totalForeignSellVolume, decimal totalForeignSellValue, decimal? totalForeignSellFrequency,
                                         decimal totalForeignBuyVolume, decimal totalForeignBuyValue, decimal? totalForeignBuyFrequency,
                                         decimal? totalDomesticSellVolume, decimal? totalDomesticSellValue, decimal? totalDomesticSellFrequency,
                                         decimal? totalDomesticBuyVolume, decimal? totalDomesticBuyValue, decimal? totalDomesticBuyFrequency)
        {
            // Open, high and low must each be present exactly when last is, and any mismatch
            // discards all four. E.g. open 100, high null, low 95 and last 98 null everything, so
            // OHLC becomes null and Notice "CLOSED".
            if (open.HasValue != last.HasValue || high.HasValue != last.HasValue || low.HasValue != last.HasValue)
            {
                open = null;
                high = null;
                low = null;
                last = null;
            }
            // A null previous keeps the stored one instead of clearing it, unlike the best-price
            // fields further down.
            if (previous.HasValue)
                this.Previous = previous;
            if (last.HasValue)
            {
                // The consistency check above guarantees that open, high and low have values
                // whenever last does, so these Value reads cannot throw.
                this.OHLC = this.OHLC.CreateOrUpdate(open.Value, high.Value, low.Value, last.Value);
                this.Notice = null;
            }
            else
            {
                this.OHLC = null;
                this.Notice = "CLOSED";
            }
            // Total volume, value and frequency are always refreshed. This is the first use of
            // SharesPerLot.Value, so a missing lot size throws here, after Previous, OHLC and
            // Notice have already changed.
            this.Magnitudes = this.Magnitudes.CreateOrUpdate(
                (this.Magnitudes?.Volume).CreateOrUpdate(volume, this.SharesPerLot.Value),
                value, frequency);
            // Best bid and offer prices and volumes are replaced independently; a null volume
            // clears the stored one instead of keeping it.
            this.BestBidPrice = bestBidPrice;
            if (bestBidVolume.HasValue)
                this.BestBidVolume = this.BestBidVolume.CreateOrUpdate(bestBidVolume.Value, this.SharesPerLot.Value);
            else
                this.BestBidVolume = null;
            this.BestOfferPrice = bestOfferPrice;
            if (bestOfferVolume.HasValue)
                this.BestOfferVolume = this.BestOfferVolume.CreateOrUpdate(bestOfferVolume.Value, this.SharesPerLot.Value);
            else
                this.BestOfferVolume = null;
            if (lastTradeVolume.HasValue)
                this.LastTradeVolume = this.LastTradeVolume.CreateOrUpdate(lastTradeVolume.Value, this.SharesPerLot.Value);
            else
                this.LastTradeVolume = null;
            // Foreign totals are always built, and a missing frequency counts as 0.
            this.TotalForeignBuy = this.TotalForeignBuy.CreateOrUpdate(
                        (this.TotalForeignBuy?.Volume).CreateOrUpdate(totalForeignBuyVolume, this.SharesPerLot.Value),
                        totalForeignBuyValue, totalForeignBuyFrequency.GetValueOrDefault());
            this.TotalForeignSell = this.TotalForeignSell.CreateOrUpdate(
                        (this.TotalForeignSell?.Volume).CreateOrUpdate(totalForeignSellVolume, this.SharesPerLot.Value),
                        totalForeignSellValue, totalForeignSellFrequency.GetValueOrDefault());
            // Domestic totals depend on their volume: a null volume sets the whole magnitude to
            // null, while a present volume with a null value or frequency uses 0 for those.
            this.TotalDomesticBuy = (totalDomesticBuyVolume != null) ?
                this.TotalDomesticBuy.CreateOrUpdate(
                    (this.TotalDomesticBuy?.Volume).CreateOrUpdate(totalDomesticBuyVolume.Value, this.SharesPerLot.Value),
                    totalDomesticBuyValue.GetValueOrDefault(), totalDomesticBuyFrequency.GetValueOrDefault())
            : null;
            this.TotalDomesticSell = (totalDomesticSellVolume != null) ?
                this.TotalDomesticSell.CreateOrUpdate(
                    (this.TotalDomesticSell?.Volume).CreateOrUpdate(totalDomesticSellVolume.Value, this.SharesPerLot.Value),
                    totalDomesticSellValue.GetValueOrDefault(), totalDomesticSellFrequency.GetValueOrDefault())
            : null;
            this.Updated = DateTime.Now;
        }

        /// <summary>
        /// Copies every settable field from another Stock with the same Id, including its Updated
        /// stamp instead of the current time. The SpecialNotation texts, IsRecent and the SparkLine
        /// properties stay as they are. A non-Stock argument or a different Id throws
        /// ArgumentException before anything is copied.
        /// </summary>
        public void UpdateWith(object obj)
        {
            if (obj is Stock stock)
            {
                if (stock.Id != this.Id)
                    throw new ArgumentException("obj must have same Id as this instance.", nameof(obj));
                this.Name = stock.Name;
                this.SectorId = stock.SectorId;
                this.SubSector = stock.SubSector;
                this.IsSyariah = stock.IsSyariah;
                this.IsLQ45 = stock.IsLQ45;
                this.SharesPerLot = stock.SharesPerLot;
                this.TotalShares = stock.TotalShares;
                this.Remarks = stock.Remarks;
                this.IsPreOpening = stock.IsPreOpening;
                this.Previous = stock.Previous;
                this.OHLC = stock.OHLC;
                this.Notice = stock.Notice;
                this.Magnitudes = stock.Magnitudes;
                this.BestBidPrice = stock.BestBidPrice;
                this.BestBidVolume = stock.BestBidVolume;
                this.BestOfferPrice = stock.BestOfferPrice;
                this.BestOfferVolume = stock.BestOfferVolume;
                this.LastTradeVolume = stock.LastTradeVolume;
                this.TotalForeignSell = stock.TotalForeignSell;
                this.TotalForeignBuy = stock.TotalForeignBuy;
                this.TotalDomesticSell = stock.TotalDomesticSell;
                this.TotalDomesticBuy = stock.TotalDomesticBuy;
                this.Updated = stock.Updated;
            }
            else
                throw new ArgumentException("obj must be of type Stock.", nameof(obj));
        }

        /// <summary>
        /// Looks up the color by SectorId and uses entry 0 when no sector is known, which holds for
        /// every stock until UpdateWithBasicInformation or a copy supplies a sector.
        /// </summary>
        public Xamarin.Forms.Color StockCodeForeground
        {
            get
            {
                if (this.SectorId.HasValue)
                    return Stores.AppSettings.SectorColor[this.SectorId.Value];
                else
                    return Stores.AppSettings.SectorColor[0];
            }
        }

        /// <summary>
        /// Close minus Previous. It is null when there is no quote or Previous is missing or zero,
        /// which matches ChangePercent, whose formula divides by Previous.
        /// </summary>
        public decimal? Change
        {
            get
            {
                return (this.OHLC != null && this.Previous != null && this.Previous.Value != 0.0m) ?
                    this.OHLC.Value.Close - this.Previous.Value
                  : null as decimal?;
            }
        }

        /// <summary>
        /// E.g. a Close of 1050 over a Previous of 1000 gives (50 / 1000) * 100 = 5; a Previous of
        /// 0 returns null instead of dividing by zero.
        /// </summary>
        public decimal? ChangePercent
        {
            get
            {
                return (this.OHLC != null && this.Previous != null && this.Previous.Value != 0.0m) ?
                    (this.OHLC.Value.Close - this.Previous.Value) / this.Previous.Value * 100.0m
                  : null as decimal?;
            }
        }

        /// <summary>
        /// The color and glyph properties below share this test. They are undetermined when there
        /// is no quote or Previous is missing or zero; otherwise they give gain, lose or unchanged
        /// by comparing one price with Previous, and here that price is Close.
        /// </summary>
        public Xamarin.Forms.Color ChangeForeground
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.Close > this.Previous.Value)
                        return Constants.Colors.GainForeground;
                    else if (this.OHLC.Value.Close < this.Previous.Value)
                        return Constants.Colors.LoseForeground;
                    else
                        return Constants.Colors.UnchangedForeground;
                }
                else
                    return Constants.Colors.UndeterminedForeground;
            }
        }

        /// <summary>
        /// Same comparison as ChangeForeground, returning the white-theme color set.
        /// </summary>
        public Xamarin.Forms.Color ChangeForeground_WhiteTheme
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.Close > this.Previous.Value)
                        return Constants.Colors.GainForeground_WhiteTheme;
                    else if (this.OHLC.Value.Close < this.Previous.Value)
                        return Constants.Colors.LoseForeground_WhiteTheme;
                    else
                        return Constants.Colors.UnchangedForeground_WhiteTheme;
                }
                else
                    return Constants.Colors.UndeterminedForeground_WhiteTheme;
            }
        }

        /// <summary>
        /// Same comparison, returning background colors.
        /// </summary>
        public Xamarin.Forms.Color ChangeBackground
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.Close > this.Previous.Value)
                        return Constants.Colors.GainBackground;
                    else if (this.OHLC.Value.Close < this.Previous.Value)
                        return Constants.Colors.LoseBackground;
                    else
                        return Constants.Colors.UnchangedBackground;
                }
                else
                    return Constants.Colors.UndeterminedBackground;
            }
        }

        /// <summary>
        /// Returns one escaped character when Close is above Previous and another when it is below.
        /// It returns "-" both for unchanged and for undetermined, so the glyph alone cannot tell
        /// those two cases apart.
        /// </summary>
        public string ChangeGlyph
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.Close > this.Previous.Value)
                        return "\uF0DE";
                    else if (this.OHLC.Value.Close < this.Previous.Value)
                        return "\uF0DD";
                    else
                        return "-";
                }
                else
                    return "-";
            }
        }

        /// <summary>
        /// Compares the open price with Previous. The High and Low properties below do the same
        /// with their own price, so each value is colored against Previous independently of Close.
        /// </summary>
        public Xamarin.Forms.Color OpenPriceForeground
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.Open > this.Previous.Value)
                        return Constants.Colors.GainForeground;
                    else if (this.OHLC.Value.Open < this.Previous.Value)
                        return Constants.Colors.LoseForeground;
                    else
                        return Constants.Colors.UnchangedForeground;
                }
                else
                    return Constants.Colors.UndeterminedForeground;
            }
        }

        public Xamarin.Forms.Color HighPriceForeground
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.High > this.Previous.Value)
                        return Constants.Colors.GainForeground;
                    else if (this.OHLC.Value.High < this.Previous.Value)
                        return Constants.Colors.LoseForeground;
                    else
                        return Constants.Colors.UnchangedForeground;
                }
                else
                    return Constants.Colors.UndeterminedForeground;
            }
        }

        public Xamarin.Forms.Color LowPriceForeground
        {
            get
            {
                if (this.OHLC != null && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.OHLC.Value.Low > this.Previous.Value)
                        return Constants.Colors.GainForeground;
                    else if (this.OHLC.Value.Low < this.Previous.Value)
                        return Constants.Colors.LoseForeground;
                    else
                        return Constants.Colors.UnchangedForeground;
                }
                else
                    return Constants.Colors.UndeterminedForeground;
            }
        }

        /// <summary>
        /// Needs only a bid and a nonzero Previous, not an OHLC, so the bid can be colored while
        /// OHLC is null.
        /// </summary>
        public Xamarin.Forms.Color BestBidPriceForeground
        {
            get
            {
                if (this.BestBidPrice.HasValue && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.BestBidPrice.Value > this.Previous.Value)
                        return Constants.Colors.GainForeground;
                    else if (this.BestBidPrice.Value < this.Previous.Value)
                        return Constants.Colors.LoseForeground;
                    else
                        return Constants.Colors.UnchangedForeground;
                }
                else
                    return Constants.Colors.UndeterminedForeground;
            }
        }

        public bool HasBestBidPrice
        {
            get
            {
                return this.BestBidPrice.HasValue;
            }
        }

        /// <summary>
        /// True only when the bid is missing but Previous is known, so a stock with neither has
        /// both HasBestBidPrice and HasNoBestBidPrice false.
        /// </summary>
        public bool HasNoBestBidPrice
        {
            get
            {
                return !this.BestBidPrice.HasValue && this.Previous.HasValue;
            }
        }

        public Xamarin.Forms.Color BestOfferPriceForeground
        {
            get
            {
                if (this.BestOfferPrice.HasValue && this.Previous.HasValue && this.Previous.Value != 0.0m)
                {
                    if (this.BestOfferPrice.Value > this.Previous.Value)
                        return Constants.Colors.GainForeground;
                    else if (this.BestOfferPrice.Value < this.Previous.Value)
                        return Constants.Colors.LoseForeground;
                    else
                        return Constants.Colors.UnchangedForeground;
                }
                else
                    return Constants.Colors.UndeterminedForeground;
            }
        }

        public bool HasBestOfferPrice
        {
            get
            {
                return this.BestOfferPrice.HasValue;
            }
        }

        /// <summary>
        /// Mirrors HasNoBestBidPrice for the offer side.
        /// </summary>
        public bool HasNoBestOfferPrice
        {
            get
            {
                return !this.BestOfferPrice.HasValue && this.Previous.HasValue;
            }
        }

        /// <summary>
        /// Formats Updated relative to local today. Today shows time only, yesterday gets a
        /// "Yesterday" prefix without seconds, and earlier days of the current week (which starts
        /// on Sunday) show the weekday name; anything older gets month, day and year. E.g. on a
        /// Wednesday an update from Monday shows "Monday" plus its time, while one from the
        /// previous Saturday takes the full date form. On a Sunday the week range holds only today,
        /// so everything before yesterday takes the full form. A null Updated gives an empty
        /// string.
        /// </summary>
        public string Timestamp
        {
            get
            {
                if (this.Updated.HasValue)
                {
                    if (this.Updated.Value.Date == DateTime.Today)
                        return this.Updated.Value.ToString("H:mm:ss");
                    else if (this.Updated.Value.Date == DateTime.Today.AddDays(-1.0))
                        return this.Updated.Value.ToString("'Yesterday' H:mm");
                    else if (this.Updated.Value.Date < DateTime.Today && this.Updated.Value.Date >= DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek))
                        return string.Format("{0} {1:H:mm:ss}", this.Updated.Value.DayOfWeek, this.Updated.Value);
                    else
                        return this.Updated.Value.ToString("MMM d, yyyy H:mm:ss");
                }
                else
                    return string.Empty;
            }
        }

        public bool HasTimestamp
        {
            get
            {
                return this.Updated != null;
            }
        }

        /// <summary>
        /// Set from outside; nothing in this class fills them, and UpdateWith does not copy them.
        /// </summary>
        public decimal? [] SparkLineCloses { get; set; }

        public string SparkLineLabelText { get; set; } 

        public Xamarin.Forms.Color SparkLineLabelTextColor { get; set; } = Constants.Colors.UndeterminedForeground;

        /// <summary>
        /// Strikes through a non-Syariah stock when the trading account state reports a Syariah
        /// account, and otherwise adds no decoration. IsSyariah comes either from remarks position
        /// 6 in the constructor or from the caller of UpdateWithBasicInformation.
        /// </summary>
        public Xamarin.Forms.TextDecorations TextDecoration
        {
            get
            {
                if (Store.TradingAccounts.IsSyariahAcc && !this.IsSyariah)
                {
                    return Xamarin.Forms.TextDecorations.Strikethrough;
                }
                return Xamarin.Forms.TextDecorations.None;
            }
        }
    }
    //=============================================================
    public class IndexChart : System.Collections.ObjectModel.ObservableCollection<IndexChartTuple>, IUniqueIndexable<string>
    {
        /// <summary>
        /// Identity is the index code alone, so the time unit is not part of Id; both are fixed at
        /// construction.
        /// </summary>
        public string IndexCode { get; }

        public string Id
        {
            get
            {
                return this.IndexCode;
            }
        }

        public IndexChartTimeUnit TimeUnit { get; }

        /// <summary>
        /// A null indexCode throws ArgumentNullException; the collection starts empty.
        /// </summary>
        public IndexChart(string indexCode, IndexChartTimeUnit timeUnit)
        {
            this.IndexCode = indexCode ?? throw new ArgumentNullException(nameof(indexCode));
            this.TimeUnit = timeUnit;
        }

        public void UpdateWith(object obj)
        {
        }

        /// <summary>
        /// Merges one tuple so the collection stays ordered by time slot with at most one tuple per
        /// slot, provided it already was. The new slot is compared with the last item first, which
        /// handles in-order arrivals without a scan; otherwise the list is searched backwards.
        /// Within a slot, the tuple with the later or equal Time wins and an older one is dropped.
        /// </summary>
        public void UpdateWithChartTuple(IndexChartTuple chartTuple)
        {
            if (this.Count == 0)
            {
                this.Add(chartTuple);
                return;
            }
            var lastItem = this.Last();
            var lastSlot = GetTimeSlot(lastItem.Time, this.TimeUnit);
            var newSlot = GetTimeSlot(chartTuple.Time, this.TimeUnit);
            // E.g. with FiveMinutes and a last tuple at 10:07 (slot 10:05), a tuple at 10:11 (slot
            // 10:10) is appended and one at 10:09 replaces the last item. One at 10:06 is ignored
            // because it is older within the same slot.
            if (newSlot > lastSlot)
            {
                this.Add(chartTuple);
                return;
            }
            else if (newSlot == lastSlot)
            {
                if (chartTuple.Time >= lastItem.Time)
                    this[this.Count - 1] = chartTuple;
                return;
            }
            // Reached only when the new slot is earlier than the last one. The scan stops at the
            // first item from the end whose slot is not later; e.g. with slots 10:00, 10:10 and
            // 10:20, a new 10:05 tuple is inserted at index 1.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                var currItem = this[i];
                var currSlot = GetTimeSlot(currItem.Time, this.TimeUnit);
                if (newSlot > currSlot)
                {
                    // InsertItem is the overridden insert of ObservableCollection, so
                    // CollectionChanged is raised just as with Add, and the indexer assignments
                    // above raise a replace notification.
                    this.InsertItem(i + 1, chartTuple);
                    return;
                }
                else if (newSlot == currSlot)
                {
                    if (chartTuple.Time >= currItem.Time)
                        this[i] = chartTuple;
                    return;
                }
            }
            // Every existing slot is later than the new one, so the tuple becomes the first item.
            this.InsertItem(0, chartTuple);
        }

        /// <summary>
        /// Replaces the contents with the given points after ClearItems raises a reset. Each Date
        /// is shifted by seven hours, and only points whose shifted date is today's local date are
        /// kept. Points are added in array order without sorting or slot merging, so
        /// UpdateWithChartTuple's ordering assumption holds afterwards only if the data is in
        /// ascending time. The last IndexChartTuple argument is always zero.
        /// </summary>
        public void UpdateWithIntradayIndexChartData(DataSources.ApiResponses.IntradayIndexChartData [] data)
        {
            this.ClearItems();
            foreach (var item in data)
            {
                var itemDate = item.Date.AddHours(7.0);
                if (itemDate.Date == DateTime.Today)
                    this.Add(new IndexChartTuple(itemDate, item.Open, item.High, item.Low, item.Close, 0.0m));
            }
        }

        /// <summary>
        /// Floors a time to the start of its slot and keeps its Kind, so tuples compare by slot
        /// instead of exact time. E.g. 10:47:30 gives 10:47 for Minute, 10:45 for FiveMinutes and
        /// FifteenMinutes, 10:30 for HalfHour and 10:00 for Hour; Day drops the time, and Week
        /// moves back to that week's Sunday. Any other enum value throws NotImplementedException.
        /// </summary>
        static DateTime GetTimeSlot(DateTime time, IndexChartTimeUnit unit)
        {
            switch (unit)
            {
                case IndexChartTimeUnit.Minute:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
                case IndexChartTimeUnit.FiveMinutes:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, (time.Minute / 5) * 5, 0, time.Kind);
                case IndexChartTimeUnit.FifteenMinutes:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, (time.Minute / 15) * 15, 0, time.Kind);
                case IndexChartTimeUnit.HalfHour:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, (time.Minute / 30) * 30, 0, time.Kind);
                case IndexChartTimeUnit.Hour:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
                case IndexChartTimeUnit.Day:
                    return time.Date;
                case IndexChartTimeUnit.Week:
                    return time.Date.AddDays(-(int)time.DayOfWeek);
                default:
                    throw new NotImplementedException(string.Format("Time Unit {0} not supported.", unit));
            }
        }
    }
}
