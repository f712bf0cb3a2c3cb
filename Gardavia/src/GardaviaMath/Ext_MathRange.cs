/*
 * Extension methods over sequences of MathRange. CopyRangeList clones each range into a new list.
 * ExcludeValues removes values one at a time, passing every current piece through
 * MathRange.ExcludeValue and using all resulting pieces as input for the next value.
 */
namespace Gardavia.GardaviaMath
{
    public static class Ext_MathRange
    {
        /// <summary>
        /// 复制范围列表
        /// </summary>
        public static List<MathRange<T>> CopyRangeList<T>(this IEnumerable<MathRange<T>> me) where T:struct
        {
            List<MathRange<T>> list = new();
            foreach (var item in me)
            {
                list.Add((MathRange<T>)item.Clone());
            }
            return list;
        }

        /// <summary>
        /// 排除多个值
        /// </summary>
        public static List<MathRange<T>> ExcludeValues<T>(this IEnumerable<MathRange<T>> me, params T[] values) where T:struct
        {
            List<MathRange<T>> GeneratedRanges;
            // Copying first keeps the caller's instances out of the result, even when values is
            // empty.
            var CacheRanges = CopyRangeList(me);

            foreach (var item in values)
            {
                // Example: [0,10) without 3 then 7 gives [0,3),(3,10), then [0,3),(3,7),(7,10).
                GeneratedRanges = new();
                for (int i = 0; i < CacheRanges.Count; i++)
                {
                    GeneratedRanges.AddRange(CacheRanges[i].ExcludeValue(item));
                }
                CacheRanges = GeneratedRanges;
            }
            return CacheRanges;
        }
    }
}
