/*
 * Returns a fixed layer mask, using the enum's integer value as an index into an eight-entry list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LayerMaskCache 
{
    private static List<int> layerMaskList = new List<int>()
    {
        268435457,
        337641473,
        402653185,
        2097152,
        272629761,
        335544321,
        343932929,
        536870912
    };

    public static int GetLayerMask(ELayerMaskType type)
    {
        return layerMaskList[(int)type];
    }
}
