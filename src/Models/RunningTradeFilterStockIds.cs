using System.Collections.Generic;
using System.Linq;

namespace POST.Models
{
    public class RunningTradeFilterStockIds : Dictionary<string, List<string>>
    {
        public RunningTradeFilterStockIds() : base() { }

        /// <summary>
        /// Stocks for an unknown key are silently dropped; the group must exist first via AddGroup.
        /// </summary>
        public void AddStock(string key, string stockId)
        {
            List<string> sourceIdList = null;
            if (this.TryGetValue(key, out sourceIdList))
            {
                sourceIdList.Add(stockId);
            }
        }
        public void RemoveStock(string key, string stockId)
        {
            List<string> sourceIdList = null;
            if (this.TryGetValue(key, out sourceIdList))
            {
                sourceIdList.Remove(stockId);
            }
        }

        public void ClearStock(string key)
        {
            List<string> sourceIdList = null;
            if (this.TryGetValue(key, out sourceIdList))
            {
                sourceIdList.Clear();
            }
        }

        public void AddGroup(string key)
        {
            // Dictionary.Add throws ArgumentException if the group already exists.
            this.Add(key, new List<string>());
        }

        public void RemoveGroup(string key)
        {
            this.Remove(key);
        }
        public void ClearGroup()
        {
            this.Clear();
        }

        /// <summary>
        /// Check if any group name matches key, ignoring case
        /// </summary>
        /// <param name="key">Group name to find</param>
        /// <returns>True if a group with that name exists</returns>
        public bool isAnyGroup(string key)
        {
            // Case-insensitive, unlike indexing and TryGetValue, which use the default
            // case-sensitive string comparer.
            return Keys.Any(field => field.ToString().ToLower() == key.ToLower());
        }
        /// <summary>
        /// If you want to check if key has stockId, key is repr for Group,
        /// and sourceIdList is repr for Stocks, Regional, Index
        /// 
        /// Key can be Group, sources can be Stocks, Regional, Indexes
        /// </summary>
        /// <param name="key">Filter</param>
        /// <param name="stockId">String to find</param>
        /// <returns></returns>
        public bool isAnyStock(string key, string stockId)
        {
            bool result = false;
            List<string> sourceIdList = null;
            if (this.TryGetValue(key, out sourceIdList))
            {
                if (sourceIdList.Any(s => string.Compare(s, stockId) == 0))
                {
                    result = true;
                }
            }
            return result;
        }

        public void RenameGroup(string oldName, string newName)
        {
            // Adding first means an existing newName throws before oldName is removed; the same
            // list instance moves to the new key.
            this.Add(newName, this[oldName]);
            this.Remove(oldName);
        }
    }
}
