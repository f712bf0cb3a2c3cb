/*
 * A generic tree node with a value and a list of children, plus pre-order and layer-by-layer walks
 * that pass each node and a running index to a callback. The walks follow only Children; Parent,
 * PreNode and NextNode are neither read nor set here, and Walk_Breadth groups by the stored
 * LayerNo rather than computing depth.
 */
using System.CodeDom;

namespace Gardavia;

public class TreeNode<T>
{
    public T Data { get; set; }

    public TreeNode<T> Parent { get; set; }

    /// <summary>
    /// 节点所在层数(从1开始)，树的第一层为Root的层
    /// </summary>
    public int LayerNo { get; set; }

    public TreeNode<T> PreNode { get; set; }

    public TreeNode<T> NextNode { get; set; }

    public List<TreeNode<T>> Children { get; } = [];

    /// <summary>
    /// 采用先下钻优先策略，遍历树
    /// </summary>
    public TreeNode<T> Walk_Depth(Action<TreeNode<T>, int> action)
    {
        TreeWalkWatcher watcher = new();
        Walk_Depth_Imp(this, action, watcher);
        return this;
    }

    private static void Walk_Depth_Imp(TreeNode<T> node, Action<TreeNode<T>, int> action, TreeWalkWatcher watcher)
    {
        // TreeWalkWatcher is one shared object, so the count keeps rising across recursive calls:
        // root gets 0, its first child 1, that child's first child 2, in pre-order.
        action(node, watcher.Count);
        watcher.Count++;
        foreach (var child in node.Children)
        {
            Walk_Depth_Imp(child, action, watcher);
        }
    }

    /// <summary>
    /// 按层遍历树，同一层的节点遍历完后再遍历下一层
    /// </summary>
    public TreeNode<T> Walk_Breadth(Action<TreeNode<T>, int> action)
    {

        var dic = new Dictionary<int, List<TreeNode<T>>>();
        Walk_Depth((n, _) =>
        {
            if (!dic.TryGetValue(n.LayerNo, out var lst))
            {
                lst = [];
                dic.Add(n.LayerNo, lst);
            }

            lst.Add(n);
        });

        int idx = 0;

        // For a root in layer 1 with children A and B in layer 2 and A's child C in layer 3, this
        // yields root, A, B, C with indexes 0 to 3.
        foreach (var node in dic.SelectMany(kv => kv.Value))
        {
            action?.Invoke(node, idx++);
        }

        return this;
    }

    /// <summary>
    /// 获取所有叶子
    /// </summary>
    public IList<TreeNode<T>> GetLeafs()
    {
        var rtn = new List<TreeNode<T>>();
        Walk_Depth((n, _) =>
        {
            if (n.Children.Count == 0) rtn.Add(n);
        });
        return rtn;
    }
}

public class TreeWalkWatcher
{
    public int Count { get; set; }
}
