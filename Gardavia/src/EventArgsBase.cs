/*
 * Event arguments that carry a positional ArrayList. The subclasses expose slot 0 and slot 1 as
 * typed properties, and reading them converts the stored object through Cast with fallbacks.
 */
using System.Collections;

namespace Gardavia;

public class EventArgsBase : EventArgs
{
    //数组索引越界自动增加Null
    public void SetItem(int PIns_Index, object value)
    {
        // Pads with nulls up to the index; with Count 1 and index 3, slots 1, 2 and 3 are added
        // before slot 3 is set.
        for (int i = PIns.Count; i <= PIns_Index; i++)
        {
            PIns.Add(null!);
        }
        PIns[PIns_Index] = value;
    }

    public ArrayList PIns { get; } = new();
}

public class EventArgsText : EventArgsBase
{
    public string? Text
    {
        // Converts through Cast, so a non-string value in slot 0 comes back as its ToString text.
        get => PIns.Count < 1 ? null : Cast.ChangeTypeT<string>(PIns[0]!);
        set => SetItem(0, value!);
    }
}

public class EventArgsIndex : EventArgsBase
{
    public int Index
    {
        get
        {
            if (PIns.Count < 1)
            {
                return -2;
            }
            return Cast.ChangeTypeT<int>(PIns[0]!, -2);
        }
        set
        {
            // Every value below -1 is stored as -2, the same value the getter returns when the
            // slot is missing or cannot be converted.
            value = value < -1 ? -2 : value;
            SetItem(0, value);
        }
    }

    public bool Checked
    {
        get
        {
            if (PIns.Count < 2)
            {
                return false;
            }
            // A value that cannot be converted reads as false.
            return Cast.ChangeTypeT<bool>(PIns[1]!);
        }
        set
        {
            SetItem(1, value);
        }
    }
}
