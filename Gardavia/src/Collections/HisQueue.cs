using System.Collections.Concurrent;
namespace Gardavia.Collections
{
    /// <summary>
    /// 历史队列记录
    /// </summary>
    public class HisQueue<T> : ConcurrentDictionary<long, T>
    {
        /// <summary>
        /// Holds the last id issued. The first Add gives 1, and ids keep rising after removals, so
        /// a smaller key is always an older entry.
        /// </summary>
        long id = default;
        /// <summary>
        /// 保留最近的
        /// </summary>
        /// <param name="count"></param>
        public virtual List<T> ReserveLately(int count)
        {
            var rtn = new List<T>();
            // Removes the oldest entries until count remain and returns them oldest first. With
            // ids 1 to 5 and count 2, ids 1, 2 and 3 are removed.
            if (Count <= count) return rtn;
            rtn.Capacity = this.Count - count;
            while (Count > count)
            {
                long key = this.Keys.Min();
                if (this.TryRemove(key, out var node))
                {
                    rtn.Add(node);
                }
            }
            return rtn;
        }
        /// <summary>
        /// 最近添加的记录
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        public virtual long Add(params T[] rows)
        {
            // Returns the id of the last row added, or -1 when rows is empty. Ids are taken
            // atomically, so rows added at the same time from several threads never share one.
            long rtn = -1;
            foreach (var item in rows)
            {
                rtn = Interlocked.Increment(ref id);
                this.TryAdd(rtn, item);
            }
            return rtn;
        }

        /// <summary>
        /// 最早的记录
        /// </summary>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public virtual List<T> Early(int count = 1)
        {
            // Oldest first. Fewer than count come back when the queue is shorter.
            List<T> rtn = new List<T>(count);
            var keys = this.Keys.OrderBy(k => k).Take(count);
            rtn.AddRange(keys.Select(key => this[key]));
            return rtn;
        }
        /// <summary>
        /// 最近的记录
        /// </summary>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public virtual List<T> Lately(int count = 1)
        {
            // Newest first. Fewer than count come back when the queue is shorter.
            List<T> rtn = new List<T>(count);
            var keys = this.Keys.OrderByDescending(k => k).Take(count);
            rtn.AddRange(keys.Select(key => this[key]));
            return rtn;
        }
    }
}
