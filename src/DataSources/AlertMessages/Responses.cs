using System.Collections.Generic;

namespace POST.DataSources.AlertMessages.Responses
{
    public class AlertResponse
    {
        public List<Notice> notices { get; set; }
    }

    /// <summary>A price alert: noticetype "1" is price at or above, "2" at or below.</summary>
    public class Notice
    {
        public string noticeid { get; set; }
        public string stockid { get; set; }
        public string noticetype { get; set; }
        public decimal price { get; set; }
        public string ConditionLabel { get; set; }
        public bool triggered { get; set; }
    }
}
