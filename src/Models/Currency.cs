using System;
using System.Linq;

namespace POST.Models
{
    /// <summary>
    /// An exchange rate quote; a six-letter code such as "USDIDR" reads as numerator USD over
    /// denominator IDR.
    /// </summary>
    public class Currency : ModelBase
    {
        static readonly string[] QuoteProperties =
        {
            nameof(Bid), nameof(Ask), nameof(Last), nameof(FlooredLast), nameof(LastDecimals), nameof(Date), nameof(FormattedDate)
        };

        public string Code { get; }
        public string Type { get; }

        public decimal Bid { get; private set; }
        public decimal Ask { get; private set; }
        public decimal Last { get; private set; }
        public DateTime Date { get; private set; }

        public Currency(string code, string type, decimal bid, decimal ask, decimal last, DateTime date)
        {
            Code = code ?? throw new ArgumentNullException(nameof(code));
            Type = type;
            Bid = bid;
            Ask = ask;
            Last = last;
            Date = date;
        }

        public void UpdateWith(decimal bid, decimal ask, decimal last, DateTime date)
        {
            Bid = bid;
            Ask = ask;
            Last = last;
            Date = date;
            foreach (var name in QuoteProperties) OnPropertyChanged(name);
        }

        public string NumeratorCode => Code.Length > 3 ? Code.Substring(0, 3) : Code;
        public string DenominatorCode => Code.Length > 3 ? Code.Substring(3) : "";

        /// <summary>
        /// The flag emoji of the numerator's country, from the first two letters of its code
        /// (USD gives the US flag, EUR the EU flag).
        /// </summary>
        public string Flag => NumeratorCode.Length < 2 || !NumeratorCode.Take(2).All(c => c >= 'A' && c <= 'Z') ? ""
            : string.Concat(NumeratorCode.Take(2).Select(c => char.ConvertFromUtf32(0x1F1E6 + c - 'A')));

        public string FormattedDate => Date.ToString("d MMM yyyy H:mm");
        public decimal FlooredLast => Math.Floor(Math.Round(Last, 4));
        public decimal LastDecimals => Math.Round((Last - Math.Floor(Last)) * 10000);
    }
}
