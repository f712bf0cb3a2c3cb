/*
 * Wraps a DbParameterCollection so parameters can be read and replaced by name through an indexer.
 * Setting a name that already exists removes the old parameter and then appends the new one, so
 * the collection keeps one entry per name.
 */
using System.Data.Common;

namespace Gardavia.DB
{
    /// <summary>
    /// DbParameterCollectionHelper
    /// 增汪DbParameterCollection直接存取带索引参数的属性。
    /// </summary>
    public sealed class DbParameterCollectionHelper
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Parameters">DbParameterCollection</param>
        public DbParameterCollectionHelper(DbParameterCollection Parameters) => this.Parameters = Parameters;
        /// <summary>
        /// 引用的DbParameterCollection
        /// </summary>
        public DbParameterCollection Parameters { get; }
        /// <summary>
        /// 增汪DbParameterCollection直接存取带索引参数的属性。
        /// </summary>
        public DbParameter this[string ParameterName]
        {
            get => Parameters[ParameterName];
            set
            {
                if (Parameters.Contains(ParameterName))
                {
                    // Removing before adding means the replacement is appended at the end, so its
                    // position in the collection can change.
                    Parameters.Remove(Parameters[ParameterName]);
                }
                Parameters.Add(value);
            }
        }
    }
}
