/*
 * Carries a list position and an item value; Index stays -1 until a caller sets it.
 */
using System.Diagnostics;

namespace Gardavia.NotifyChange;

public class ListItemChanged<T>
{
	public int Index { get; set; } = -1;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	T? __value = default;

	public T? Value
	{
		get => __value;
		set => __value = value;
	}
}
