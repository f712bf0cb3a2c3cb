/*
 * Picks a character at random from a set and returns '\0' when the array is null or empty.
 */
using System;
using Gardavia.GardaviaMath;

namespace Gardavia;

public class Char
{
    public static char Random(params char[] All)
    {
        if (All is null || All.Length == 0)
        {
            return '\0';
        }
        return All[RandomNum.RandomInt(0, All.Length)];
    }

    public static char Random(string All)
    {
        return Random(All.ToCharArray());
    }
}
