/*
 * Keeps entries that pair one key with two values in a plain list, so every lookup is a linear
 * scan and entries stay in insertion order. Add rejects a duplicate key, while the indexer setter
 * and SetValue1/SetValue2 replace or create entries. All lookups compare with Equals on the stored
 * key.
 */
namespace Gardavia.Collections
{
    /// <summary>
    /// 一个键对应两个值的字典
    /// </summary>
    public class Dictionary<TKey, TValue1, TValue2>
    {
        public KeyValuePair<TKey, TValue1, TValue2> this[TKey key]
        {
            // Returns null when no entry has the key, because the entry type is a class.
            get => m_lst.FirstOrDefault(item => item.Key.Equals(key));
            set
            {
                if (value == null) return;
                // Replacing works by removing the old entry and appending, so a replaced key moves
                // to the end of Keys.
                Remove(value.Key);
                m_lst.Add(value);
            }
        }

        public TValue1 GetValue1(TKey key)
        {
            // Returns the first match's value, or default(TValue1) when the key is absent, so a
            // missing key and a stored default look the same.
            foreach (var item in m_lst.Where(item => item.Key.Equals(key)))
            {
                return item.Value1;
            }
            return default;
        }
        public TValue2 GetValue2(TKey key)
        {
            foreach (var item in m_lst.Where(item => item.Key.Equals(key)))
            {
                return item.Value2;
            }
            return default;
        }

        public void SetValue1(TKey key, TValue1 value1)
        {
            int index = IndexOf(key);
            if (index > -1)
            {
                // This mutates the stored entry in place because the entry is a reference type. A
                // missing key instead adds an entry whose Value2 is default.
                m_lst[index].Value1 = value1;
            }
            else Add(key, value1, default);
        }

        /// <summary>
        /// Builds a new list on each call, in insertion order.
        /// </summary>
        public List<TKey> Keys => m_lst.Select(item => item.Key).ToList();
        public void SetValue2(TKey key, TValue2 value2)
        {
            int index = IndexOf(key);
            if (index > -1)
            {
                m_lst[index].Value2 = value2;
            }
            else Add(key, default, value2);
        }

        protected List<KeyValuePair<TKey, TValue1, TValue2>> m_lst = new List<KeyValuePair<TKey, TValue1, TValue2>>();

        protected int IndexOf(TKey key)
        {
            for (int i = 0; i < m_lst.Count; i++)
            {
                var item = m_lst[i];
                if (item.Key.Equals(key)) return i;
            }

            return -1;
        }

        public void Add(TKey key, TValue1 value1, TValue2 value2)
        {
            // A duplicate key throws ArgumentException here; use the indexer or
            // SetValue1/SetValue2 to overwrite.
            if (IndexOf(key) > -1)
            {
                throw new ArgumentException("不能添加重复的键");
            }
            var item = new KeyValuePair<TKey, TValue1, TValue2>()
            {
                Key = key,
                Value1 = value1,
                Value2 = value2
            };
            m_lst.Add(item);
        }

        public void Clear()
        {
            m_lst.Clear();
        }

        public bool ContainsKey(TKey key)
        {
            return IndexOf(key) > -1;
        }

        public void Remove(TKey key)
        {
            var index = IndexOf(key);
            // Removing an absent key does nothing.
            if (index > -1)
            {
                m_lst.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// A mutable class with public fields, so the entries that the dictionary hands out share state
    /// with its list.
    /// </summary>
    public class KeyValuePair<TKey, TValue1, TValue2>
    {
        public TKey Key;

        public TValue1 Value1;

        public TValue2 Value2;
    }
}
