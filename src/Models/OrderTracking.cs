using System;
using System.Collections.ObjectModel;

namespace POST.Models
{
    /// <summary>
    /// The exchange's updates for the orders of one tracking code. Items take the list's lot size
    /// when added, for their lot figures.
    /// </summary>
    public class OrderTrackingList : ObservableCollection<OrderTracking>
    {
        public string OrderTrackingCode { get; }
        public string JsxId { get; }
        public long SharesPerLot { get; }

        public OrderTrackingList(string orderTrackingCode, string jsxId, long sharesPerLot)
        {
            OrderTrackingCode = orderTrackingCode;
            JsxId = jsxId;
            SharesPerLot = sharesPerLot;
        }

        protected override void InsertItem(int index, OrderTracking item)
        {
            item.SharesPerLot = SharesPerLot;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// One order's state at the exchange; volumes are in shares.
    /// </summary>
    public class OrderTracking
    {
        public string OrderTrackingCode { get; }
        public long OrderNo { get; }
        public DateTime Time { get; }
        public string Status { get; }
        public decimal Volume { get; }
        public decimal Remaining { get; }
        public long SharesPerLot { get; internal set; }

        public OrderTracking(string orderTrackingCode, long orderNo, DateTime time, string status, decimal volume, decimal remaining)
        {
            OrderTrackingCode = orderTrackingCode;
            OrderNo = orderNo;
            Time = time;
            Status = status;
            Volume = volume;
            Remaining = remaining;
        }

        public string TimeString => Time.ToString("HH:mm:ss");
        public string VolumeLotString => ToLots(Volume).ToString("N0");
        public string RemainingLotString => ToLots(Remaining).ToString("N0");

        decimal ToLots(decimal shares) => SharesPerLot > 0 ? shares / SharesPerLot : shares;
    }
}
