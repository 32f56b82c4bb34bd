/*
 * Shows a page of a rolling trade history of at most 200 entries as an observable list, filling
 * rows from top to bottom. AddTrade moves _topIndex, the history index of the page's first row,
 * and RenderCollection maps each row to a history entry. Rows after the newest trade keep showing
 * the previous page's trades in the same positions.
 */
using POST.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace POST.Models.Collections
{
    public class RunningTrade : ObservableCollection<Trade>
    {
        private const int HISTORY_LENGTH = 200;

        private readonly List<Trade> _trades;

        /// <summary>
        /// TopIndex is the first trade showing on top.
        /// With the concept of push up last row first. 
        /// </summary>
        private int _topIndex = 0;

        private int _pageSize = 1;
        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                // Prevent page size is zero.
                _pageSize = (value < 1) ? 1 : value;
                RenderCollection();
            }
        }

        public int LastRow { get { return _trades.Count - _topIndex - 1; } }

        public RunningTrade()
        {
            _trades = new List<Trade>();

            // With the index at the end, the page holds no trades (LastRow is -1), so every row
            // shows a blank padding trade.
            _topIndex = HISTORY_LENGTH;

            for (var i = 0; i < HISTORY_LENGTH; i++)
            {
                _trades.Add(new Trade("", 0, DateTime.Now, MarketType.RG, 0, 0, 0, "", "", "", "", ""));
            }
            RenderCollection();
        }

        public void AddTrade(Trade trade)
        {
            if (trade == null) throw new ArgumentNullException("trade");
            _trades.Add(trade);

            while (_trades.Count > HISTORY_LENGTH)
            {
                // Removing the oldest entry moves every index down by one, so _topIndex drops to
                // keep pointing at the same trade.
                _trades.RemoveAt(0);
                _topIndex--;
            }

            if (_trades.Count - _topIndex > _pageSize)
            {
                // Moves ahead a whole page at a time. With page size 5 and six trades past
                // _topIndex, it moves 5, so the new trade lands on row 0.
                while (_trades.Count - _topIndex > _pageSize)
                {
                    _topIndex += _pageSize;
                }
            }
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("LastRow"));

            RenderCollection();
        }

        private void RenderCollection()
        {
            for (var c = 0; c < _pageSize; c++)
            {
                if (c <= LastRow)
                {
                    var newTrade = _trades[_topIndex + c];
                    newTrade.IsLastRecord = (c == LastRow);
                    // A row is replaced only when the reference differs, so unchanged rows raise
                    // no change event.
                    if (c >= Count) Add(newTrade);
                    else if ((object)this[c] != (object)newTrade) SetItem(c, newTrade);
                }
                else
                {
                    // This is the same row on the previous page. A negative index can occur when
                    // _topIndex is below the page size, and that row is left null.
                    var index = _topIndex - _pageSize + c;
                    var newTrade = (index < 0) ? null : _trades[index];
                    if (newTrade != null)
                        newTrade.IsLastRecord = false;
                    if (c >= Count) Add(newTrade);
                    else if ((object)this[c] != (object)newTrade) SetItem(c, newTrade);
                }
            }
            while (Count > _pageSize) RemoveItem(_pageSize);
        }
    }
}
