/*
 * Plain types that JSON is deserialised into, holding a company's profile and its corporate
 * actions. Property names match the JSON keys as they stand.
 */
using System.Collections.Generic;

namespace POST.DataSources.ApiResponses
{
    public class CompanyProfile
    {
        public string MainBusiness { get; set; }
        public string Address { get; set; }
        public string Sector { get; set; }
        public string SubSector { get; set; }
        public List<Shareholder> Shareholders { get; set; }
        public List<Officer> Commissioners { get; set; }
        public List<Officer> Directors { get; set; }

        /// <summary>
        /// Persentase is kept as a string; nothing here parses it as a number.
        /// </summary>
        public class Shareholder
        {
            public string Deskripsi { get; set; }
            public string Persentase { get; set; }
        }

        /// <summary>
        /// One Officer type serves both the Commissioners and the Directors lists.
        /// </summary>
        public class Officer
        {
            public string Jabatan { get; set; }
            public string Nama { get; set; }
        }
    }

    /// <summary>type is "RUPS" (shown by RupsViewCell) or "REVERSE" (StockReverseViewCell).</summary>
    public class CorporateAction
    {
        public string type { get; set; }
        public CorporateActionMessage msg { get; set; }
    }

    /// <summary>
    /// One message type carries the fields for both action types; any field absent from an item's
    /// JSON stays null.
    /// </summary>
    public class CorporateActionMessage
    {
        public string RUPSDate_View { get; set; }
        public string RUPSTime_View { get; set; }
        public string Perihal { get; set; }
        public string Venue { get; set; }
        public string Ratio { get; set; }
        public string OldPrice { get; set; }
        public string NewPrice { get; set; }
        public string IssuedDate_View { get; set; }
        public string ExerciseDate_View { get; set; }
        public string RecordingDate_View { get; set; }
    }
}
