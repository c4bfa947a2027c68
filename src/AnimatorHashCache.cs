/*
 * Looks up a precomputed Animator hash for a combination of three animation layer enums, using a
 * table that the static constructor fills once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animator参数缓存
/// </summary>
public static class AnimatorHashCache {

    /// <summary>
    /// Keys are packed layer combinations as built by GetAnimHash, and each value is the hash
    /// returned for that key.
    /// </summary>
    public static Dictionary<int, int> hashDic;

    static AnimatorHashCache()
    {
        hashDic = new Dictionary<int, int>();
        hashDic.Add(0, 333891642);
        hashDic.Add(13, -878439686);
        hashDic.Add(26, -1405706489);
        hashDic.Add(39, 1101423314);
        hashDic.Add(52, -333024890);
        hashDic.Add(53, 1248142331);
        hashDic.Add(54, -570641106);
        hashDic.Add(65, 545289239);
        hashDic.Add(68, -1327929647);
        hashDic.Add(81, 1682046072);
        hashDic.Add(94, -1278971350);
        hashDic.Add(95, -1429013989);
        hashDic.Add(107, -1351045248);
        hashDic.Add(109, -1313194179);
        hashDic.Add(110, 1108101155);
        hashDic.Add(111, 1627379888);
        hashDic.Add(208, -1236617309);
        hashDic.Add(299, -2137926117);
        hashDic.Add(307, 929152949);
        hashDic.Add(308, 234384610);
        hashDic.Add(309, -394227828);
        hashDic.Add(312, 1242234783);
        hashDic.Add(320, 378188100);
        hashDic.Add(321, 279274330);
        hashDic.Add(322, -170033100);
        hashDic.Add(323, -7829564);
        hashDic.Add(324, 527519477);
        hashDic.Add(325, -1516572931);
        hashDic.Add(333, 1401682183);
        hashDic.Add(334, 769565981);
        hashDic.Add(335, -928627085);
        hashDic.Add(336, 1557862305);
        hashDic.Add(337, -134946560);
        hashDic.Add(338, 83627642);
        hashDic.Add(346, -453508954);
        hashDic.Add(347, -115939185);
        hashDic.Add(348, 476974049);
        hashDic.Add(349, 799434690);
        hashDic.Add(350, -383657179);
        hashDic.Add(351, -1838304433);
        hashDic.Add(359, 2095954924);
        hashDic.Add(360, -285772903);
        hashDic.Add(361, 193958135);
        hashDic.Add(362, 2038641244);
        hashDic.Add(363, 501387247);
    }

    /// <summary>
    /// Packs the three layers in mixed radix: key = (layer1 × 14 + layer2) × 13 + layer3, which
    /// stays unique while layer2 is below 14 and layer3 is below 13. Example: values 1, 2, 0 give
    /// (14 + 2) × 13 = 208, which is a key in the table. Combinations missing from the table return
    /// -1 instead of throwing.
    /// </summary>
    public static int GetAnimHash(EAnimLayer1 arg0, EAnimLayer2 arg1 = EAnimLayer2.Movement, EAnimLayer3 arg2 = EAnimLayer3.Idle)
    {
        int num = ((int)arg0) * 14 + (int)arg1;
        num = num * 13 + (int)arg2;
        if (hashDic.ContainsKey(num))
        {
            return hashDic[num];
        }
        return -1;
	}

}
