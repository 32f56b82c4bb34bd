/*
 * Tracks the status of orders under one order tracking code, built from OrderTrackingMessage
 * objects dispatched directly as actions. Clear replaces the list with an empty one that carries a
 * tracking code, an id and a shares-per-lot value. Messages whose code differs from the list's
 * code are then ignored. A message for an order number already present replaces that entry, so
 * each order number appears once and the newest entry sits at the end. Apart from Clear, the list
 * is mutated in place and returned as the same instance.
 */
using POST.DataSources.DataFeedMessages;
using Redux;
using POST.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POST.Stores
{
    public class OrderTrackingStore : Store<OrderTrackingList>
    {
        /// <summary>
        /// The initial list has an empty code, so until Clear sets a code only messages with an
        /// empty tracking code are applied.
        /// </summary>
        public OrderTrackingStore()
            : base(Reduce, new OrderTrackingList("", "", 0))
        {
        }

        static OrderTrackingList Reduce(OrderTrackingList state, IAction action)
        {
            switch (action)
            {
                // The feed message type itself serves as the action; this class has no dispatch
                // wrapper for it.
                case OrderTrackingMessage a:
                    if (state.OrderTrackingCode == a.OrderTrackingCode)
                    {
                        // Removing and re-adding moves an updated order to the end of the list
                        // instead of changing it where it was. Because this path keeps each order
                        // number unique, Single finds exactly one match.
                        if (state.Any(ot => ot.OrderNo == a.OrderNo))
                        {
                            state.Remove(state.Single(ot => ot.OrderNo == a.OrderNo));
                            state.Add(new OrderTracking(a.OrderTrackingCode, a.OrderNo, a.Time, a.Status, a.Volume, a.Remaining));
                        }
                        else
                        {
                            state.Add(new OrderTracking(a.OrderTrackingCode, a.OrderNo, a.Time, a.Status, a.Volume, a.Remaining));
                        }
                    }
                    return state;
                case Actions.ClearOrderTracking a:
                    // A new list object is returned here, so this is the only action after which
                    // observers see a different instance.
                    return new OrderTrackingList(a.OrderTrackingCode, a.JsxId, a.SharesPerlot);
            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(OrderTrackingStore)}.");
        }

        public IAction Clear(string orderTrackingCode, string jsxId, long sharesPerlot) =>
            Dispatch(new Actions.ClearOrderTracking(orderTrackingCode, jsxId, sharesPerlot));

        static class Actions
        {
            public class AddOrderTracking : IAction
            {
                public OrderTracking OrderTracking { get; }

                public AddOrderTracking(OrderTracking orderTracking)
                {
                    OrderTracking = orderTracking;
                }
            }

            public class RemoveOrderTracking : IAction
            {
                public OrderTracking OrderTracking { get; }

                public RemoveOrderTracking(OrderTracking orderTracking)
                {
                    OrderTracking = orderTracking;
                }
            }

            public class ClearOrderTracking : IAction
            {
                public string OrderTrackingCode;
                public string JsxId;
                public long SharesPerlot;

                public ClearOrderTracking(string orderTrackingCode, string jsxId, long sharesPerlot )
                {
                    OrderTrackingCode = orderTrackingCode;
                    JsxId = jsxId;
                    SharesPerlot = sharesPerlot;
                }
            }
        }
    }
}
