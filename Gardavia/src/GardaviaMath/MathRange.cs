/*
 * Describes an interval of a struct type by Min, Max and two inclusion flags, closed at Min and
 * open at Max by default, and splits it to leave out single values. Comparisons go through
 * dynamic, so T needs == and < operators that resolve at run time; a type without them fails only
 * when those lines run.
 */
using Microsoft.CSharp.RuntimeBinder;

namespace Gardavia.GardaviaMath
{
    /// <typeparam name="T">类型参数</typeparam>
    public class MathRange<T>(): ICloneable where T : struct
    {
        /// <summary>
        /// 最小值
        /// </summary>
        public T Min { get ; set ; }

        /// <summary>
        /// 包含最小值
        /// </summary>
        public bool IncludeMin { get; set; } = true;

        /// <summary>
        /// 最大值
        /// </summary>
        public T Max { get; set; }

        /// <summary>
        /// 包含最大值
        /// </summary>
        public bool IncludeMax { get; set; } = false;

        /// <summary>
        /// Builds a new range and copies all four members into it; CopyTo overwrites every member
        /// of the target.
        /// </summary>
        public object Clone()
        {
            MathRange<T> resRange = new();
            CopyTo(resRange);
            return resRange;
        }

        public void CopyTo(MathRange<T> other)
        {
            other.Min = Min;
            other.Max = Max;
            other.IncludeMin = IncludeMin;
            other.IncludeMax = IncludeMax;
        }
        /// <summary>
        /// 是否仅有一个值
        /// </summary>
        public bool Is最多一个值
        {
            get
            {
                // Compares only Min and Max and ignores the inclusion flags, so [3,3) and (3,3)
                // both give true.
                return (dynamic)Min == (dynamic)Max;
            }
        }

        /// <summary>
        /// 排除一个值
        /// </summary>
        /// <returns>返回排除一个值后的范围</returns>
        public List<MathRange<T>> ExcludeValue(T value)
        {
            List<MathRange<T>> resList = new();

            MathRange<T> mathRange = new();
            // Works on a copy, so this range is never changed and every range returned is a new
            // instance.
            CopyTo(mathRange);

            dynamic dValue = value;

            //包含最小值
            if (dValue == mathRange.Min && mathRange.IncludeMin)
            {
                //不包含最小值,其余位置一样
                mathRange.IncludeMin = false;
                // Example: [3,7) without 3 becomes (3,7). A range already open at value skips this
                // branch and falls through to the later checks.
                resList.Add(mathRange);
                return resList;
            }

            //包含最大值
            if (dValue == mathRange.Max && mathRange.IncludeMax)
            {
                //不包含最大值,其余位置一样
                mathRange.IncludeMax = false;
                resList.Add(mathRange);
                return resList;
            }

            //在中部
            if (mathRange.Min < dValue && dValue < mathRange.Max)
            {
                //一变二,最小的范围排除value最大值 value最小值排除最大值的范围
                resList.Add(new()
                {
                    Min = mathRange.Min,
                    Max = value,
                    IncludeMin = mathRange.IncludeMin,
                    IncludeMax = false
                });
                // Example: [0,10) without 4 gives [0,4) and (4,10).
                resList.Add(new()
                {
                    Min = value,
                    Max = mathRange.Max,
                    IncludeMin = false,
                    IncludeMax = mathRange.IncludeMax,
                });
                return resList;
            }

            //在最小值左边,不包括最小值
            //在最大值右边,不包括最大值
            resList.Add(mathRange);
            // Reached when value lies outside the range or sits on an end that is already
            // excluded, e.g. (3,7) without 3; the copy is returned unchanged.
            return resList;
        }

        /// <summary>
        /// 排除多个值
        /// </summary>
        /// <returns>返回排除多个值后的范围</returns>
        public List<MathRange<T>> ExcludeValues(IEnumerable<T> values)
        {
            // Puts this range itself, not a copy, in as the single seed;
            // Ext_MathRange.ExcludeValues copies it before use.
            //将自己复制过去
            List<MathRange<T>> listRange = [this];
            return Ext_MathRange.ExcludeValues(listRange, values.ToArray());
        }
    }
}
