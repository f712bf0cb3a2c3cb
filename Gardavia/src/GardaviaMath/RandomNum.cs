namespace Gardavia.GardaviaMath
{
    /// <summary>
    /// 随机数处理
    /// </summary>
    public static class RandomNum
    {
        /// <summary>
        /// 获取指定范围的随机整数
        /// </summary>
        /// <param name="Min">随机数的下限,包含最小值(默认为 0)</param>
        /// <param name="Max">随机数的上限,不包括最大值(默认为 INT_MAX)</param>
        /// <returns>指定范围内的随机整数</returns>
        public static int RandomInt(int Min=0, int Max=int.MaxValue)
        {
            // 在原来Hash的基础上又加了保障，确保了线程的确是安全的
            var ran = new Random(Math.Abs(Guid.NewGuid().GetHashCode()));
            // A new Random for every call, seeded from a Guid hash, so no Random instance is
            // shared between threads. Max is exclusive, and Next throws when Min > Max.
            return ran.Next(Min, Max);
        }

        /// <summary>
        /// 获取指定范围的随机长整数
        /// </summary>
        /// <param name="Min">随机数的下限,包含最小值(默认为 0)</param>
        /// <param name="Max">随机数的上限,不包括最大值(默认为 LongMax)</param>
        /// <returns>指定范围内的随机整数</returns>
        public static long RandomLong(long Min=0L, long Max=long.MaxValue)
        {
            // 在原来Hash的基础上又加了保障，确保了线程的确是安全的
            var ran = new Random(Math.Abs(Guid.NewGuid().GetHashCode()));
            // NextInt64 is exclusive of Max and throws when Min > Max.
            return ran.NextInt64(Min, Max);
        }

        /// <summary>
        /// 获取指定范围的随机单精度浮点数
        /// </summary>
        /// <param name="Min">随机数的下限,包含最小值(默认为 0)</param>
        /// <param name="Max">随机数的上限,不包括最大值(默认为 FloatMax)</param>
        /// <returns>指定范围内的随机浮点数</returns>
        public static float RandomFloat(float Min=0f, float Max=float.MaxValue)
        {
            // 在原来Hash的基础上又加了保障，确保了线程的确是安全的
            var ran = new Random(Math.Abs(Guid.NewGuid().GetHashCode()));
            // Linear scaling; for Min=2 and Max=6 a sample of 0.25 gives 3. With the default
            // bounds, Max - Min stays finite only because Min is 0.
            return Min + ran.NextSingle() * (Max - Min);
        }

        /// <summary>
        /// 获取指定范围的随机双精度浮点数
        /// </summary>
        /// <param name="Min">随机数的下限,包含最小值(默认为 0)</param>
        /// <param name="Max">随机数的上限,不包括最大值(默认为 DoubleMax)</param>
        /// <returns>指定范围内的随机双精度浮点数</returns>
        public static double RandomDouble(double Min=0, double Max=double.MaxValue)
        {
            // 在原来Hash的基础上又加了保障，确保了线程的确是安全的
            var ran = new Random(Math.Abs(Guid.NewGuid().GetHashCode()));
            return Min + ran.NextDouble() * (Max - Min);
        }

        /// <summary>
        /// 获取指定范围的十进制浮点数
        /// </summary>
        /// <param name="Min">随机数的下限,包含最小值(默认为 0)</param>
        /// <param name="Max">随机数的上限,不包括最大值(默认为 DecimalMax)</param>
        /// <returns>指定范围内的随机十进制浮点数</returns>
        public static decimal RandomDecimal(decimal Min=decimal.Zero, decimal Max=decimal.MaxValue)
        {
            // 在原来Hash的基础上又加了保障，确保了线程的确是安全的
            var ran = new Random(Math.Abs(Guid.NewGuid().GetHashCode()));
            //转换为double类型，随机，再重新赋值为decimal类型
            return Min + (decimal)ran.NextDouble() * (Max - Min);
        }

        /// <summary>
        /// 获取指定范围的随机整数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <returns>指定范围内的随机整数</returns>
        public static int RandomInt(MathRange<int> range)
        {
            // Equal bounds return Min even when both ends are excluded.
            if (range.Is最多一个值)
            {
                return range.Min;
            }
            // Exclusive ends become the inclusive lower and exclusive upper bounds that Next
            // expects: (3,7] becomes Next(4,8). The bounds are taken as long, so Max + 1 does not
            // wrap when Max is int.MaxValue.
            return (int)RandomLong(range.IncludeMin ? range.Min : range.Min + 1L, range.IncludeMax ? range.Max + 1L : range.Max);
        }

        /// <summary>
        /// 获取指定范围的随机长整数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <returns>指定范围内的随机长整数</returns>
        public static long RandomLong(MathRange<long> range)
        {
            if (range.Is最多一个值)
            {
                return range.Min;
            }
            // Same shift as the int overload; Max + 1 wraps at long.MaxValue.
            return RandomLong(range.IncludeMin ? range.Min : range.Min + 1, range.IncludeMax ? range.Max + 1 : range.Max);
        }

        /// <summary>
        /// 获取指定范围的随机单精度浮点数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <returns>指定范围内的随机单精度浮点数</returns>
        public static float RandomFloat(MathRange<float> range)
        {
            if (range.Is最多一个值)
            {
                return range.Min;
            }
            // An open lower end moves to the next float up, so the bound itself is never returned;
            // a closed upper end moves up the same way, so the bound can be.
            return RandomFloat(range.IncludeMin ? range.Min : MathF.BitIncrement(range.Min), range.IncludeMax ? MathF.BitIncrement(range.Max) : range.Max);
        }

        /// <summary>
        /// 获取指定范围的随机双精度浮点数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <returns>指定范围内的随机双精度浮点数</returns>
        public static double RandomDouble(MathRange<double> range)
        {
            if (range.Is最多一个值)
            {
                return range.Min;
            }
            // Same as the float overload, with the next double.
            return RandomDouble(range.IncludeMin ? range.Min : Math.BitIncrement(range.Min), range.IncludeMax ? Math.BitIncrement(range.Max) : range.Max);
        }

        /// <summary>
        /// 获取指定范围的随机十进制浮点数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <returns>指定范围内的随机十进制浮点数</returns>
        public static decimal RandomDecimal(MathRange<decimal> range)
        {
            // The bounds go through double, so decimal precision past about 15-17 digits is lost,
            // both in the bounds and in the result.
            MathRange<double> dRange = new()
            {
                Min = (double)range.Min,
                Max = (double)range.Max,
                IncludeMin = range.IncludeMin,
                IncludeMax = range.IncludeMax
            };
            // The decimal cast throws when the double result is outside the decimal range.
            return (decimal)RandomDouble(dRange);
        }

        /// <summary>
        /// 获取指定范围内不在指定集合中的随机整数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <param name="Excludes">要排除的整数集合</param>
        /// <returns>指定范围内不在指定集合中的随机整数</returns>
        public static int RandomInt(MathRange<int> range, IEnumerable<int> Excludes)
        {
            //排除Excludes里的值
            var excludeRanges = range.ExcludeValues(Excludes).Where(r => (r.IncludeMin ? r.Min : r.Min + 1) <= (r.IncludeMax ? r.Max : r.Max - 1)).ToList();
            //根据排除后的范围数量生成随机索引
            int randomIndex = RandomInt(0, excludeRanges.Count);
            //获取对应的范围
            var exRange = excludeRanges[randomIndex];
            //获取该范围的随机值
            return RandomInt(exRange);
        }

        /// <summary>
        /// 获取指定范围内不在指定集合中的随机长整数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <param name="Excludes">要排除的长整数集合</param>
        /// <returns>指定范围内不在指定集合中的随机长整数</returns>
        public static long RandomLong(MathRange<long> range, IEnumerable<long> Excludes)
        {
            //排除Excludes里的值
            List<MathRange<long>> excludeRanges = range.ExcludeValues(Excludes).Where(r => (r.IncludeMin ? r.Min : r.Min + 1) <= (r.IncludeMax ? r.Max : r.Max - 1)).ToList();
            //根据排除后的范围数量生成随机索引
            int randomIndex = RandomInt(0, excludeRanges.Count);
            //获取对应的范围
            var exRange = excludeRanges[randomIndex];
            //获取该范围的随机值
            return RandomLong(exRange);
        }

        /// <summary>
        /// 获取指定范围内不在指定集合中的随机单精度浮点数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <param name="Excludes">要排除的单精度浮点数集合</param>
        /// <returns>指定范围内不在指定集合中的随机单精度浮点数</returns>
        public static float RandomFloat(MathRange<float> range, IEnumerable<float> Excludes)
        {
            //排除Excludes里的值
            List<MathRange<float>> excludeRanges = range.ExcludeValues(Excludes);
            //根据排除后的范围数量生成随机索引
            int randomIndex = RandomInt(0, excludeRanges.Count);
            //获取对应的范围
            var exRange = excludeRanges[randomIndex];
            //获取该范围的随机值
            return RandomFloat(exRange);
        }

        /// <summary>
        /// 获取指定范围内不在指定集合中的随机双精度浮点数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <param name="Excludes">要排除的双精度浮点数集合</param>
        /// <returns>指定范围内不在指定集合中的随机双精度浮点数</returns>
        public static double RandomDouble(MathRange<double> range, IEnumerable<double> Excludes)
        {
            //排除Excludes里的值
            List<MathRange<double>> excludeRanges = range.ExcludeValues(Excludes);
            //根据排除后的范围数量生成随机索引
            int randomIndex = RandomInt(0, excludeRanges.Count);
            //获取对应的范围
            var exRange = excludeRanges[randomIndex];
            //获取该范围的随机值
            return RandomDouble(exRange);
        }

        /// <summary>
        /// 获取指定范围内不在指定集合中的随机十进制浮点数
        /// </summary>
        /// <param name="range">数学范围</param>
        /// <param name="Excludes">要排除的十进制浮点数集合</param>
        /// <returns>指定范围内不在指定集合中的随机十进制浮点数</returns>
        public static decimal RandomDecimal(MathRange<decimal> range, IEnumerable<decimal> Excludes)
        {
            //排除Excludes里的值
            List<MathRange<decimal>> excludeRanges = range.ExcludeValues(Excludes);
            //根据排除后的范围数量生成随机索引
            int randomIndex = RandomInt(0, excludeRanges.Count);
            //获取对应的范围
            var exRange = excludeRanges[randomIndex];
            //获取该范围的随机值
            return RandomDecimal(exRange);
        }
    }
}
