/*
 * Sorts an ObservableCollection in place by insertion sort, moving items through the indexer
 * rather than rebuilding the list; the comparer-free overload uses the default comparer for T.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Gardavia.Extension
{
    public static class Ext_ObservableCollection
    {
        /// <summary>
        /// 对ObservableCollection使用插入排序算法
        /// </summary>
        /// <typeparam name="T">TItems类型</typeparam>
        /// <param name="Collection">要进行排序的ObservableCollection</param>
        public static void Sort<T>(this ObservableCollection<T> Collection) => Sort(Collection, Comparer<T>.Default);

        public static void Sort<T>(this ObservableCollection<T> Collection, IComparer<T> comparer)
        {
            for (int i = 1; i < Collection.Count; i++)
            {
                T item = Collection[i];
                int index = i;
                // The strict "> 0" stops at equal items, so ties keep their order: sorting [2a, 1,
                // 2b] gives [1, 2a, 2b].
                while (index > 0 && comparer.Compare(Collection[index - 1], item) > 0)
                {
                    Collection[index] = Collection[index - 1];
                    index -= 1;
                }
                Collection[index] = item;
            }
        }
    }
}
