/*
 * Any nonzero int converts to true; true converts to 1 and false to 0.
 */
using UnityEngine;

public static class CommonExtension
{
    public static bool ToBool(this int value)
    {
        return 0 != value;
    }

    public static int ToInt(this bool value)
    {
        return value ? 1 : 0;
    }
}
