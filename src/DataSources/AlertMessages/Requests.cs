/*
 * Four request bodies for the alert service. Each stores an anonymous object of its constructor
 * arguments, and ToContent serialises it to JSON on every read. The JSON keys are the parameter
 * names, so renaming a parameter changes the wire format.
 */
using Newtonsoft.Json;

namespace POST.DataSources.AlertMessages.Requests
{
    /// <summary>Each request's body is a JSON object of its fields.</summary>
    public class RegDeviceRequest
    {
        readonly object _body;
        public RegDeviceRequest(string userid, string firebaseid, string bundleid) => _body = new { userid, firebaseid, bundleid };
        public string ToContent => JsonConvert.SerializeObject(_body);
    }

    public class NoticeListRequest
    {
        readonly object _body;
        public NoticeListRequest(string userid) => _body = new { userid };
        public string ToContent => JsonConvert.SerializeObject(_body);
    }

    public class AddNoticeRequest
    {
        readonly object _body;
        /// <summary>
        /// price is a string, so it is serialised as a JSON string rather than a number.
        /// </summary>
        public AddNoticeRequest(string userid, string stockid, string noticetype, string price) => _body = new { userid, stockid, noticetype, price };
        public string ToContent => JsonConvert.SerializeObject(_body);
    }

    public class DeleteNoticeRequest
    {
        readonly object _body;
        public DeleteNoticeRequest(string userid, string noticeid) => _body = new { userid, noticeid };
        public string ToContent => JsonConvert.SerializeObject(_body);
    }
}
