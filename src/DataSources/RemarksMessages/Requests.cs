/*
 * Builds a remarks request body: JSON with one property, stockid, set to the given id.
 */
using Newtonsoft.Json;

namespace POST.DataSources.RemarksMessages.Requests
{
    public class RemarksRequest
    {
        readonly string _stockId;
        public RemarksRequest(string stockId) => _stockId = stockId;
        public string ToContent => JsonConvert.SerializeObject(new { stockid = _stockId });
    }
}
