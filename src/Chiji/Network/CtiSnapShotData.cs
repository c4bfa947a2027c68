/*
 * Holds one entity snapshot: a frame number starting at -1, and five CtiCryptValue fields for
 * motion.
 */
using UnityEngine;
using Chiji.Util;

namespace Chiji.Network
{
    public class CtiSnapShotData
    {
        public int frame = -1;
        public CtiCryptValue position;
        public CtiCryptValue rotation;
        public CtiCryptValue LinearVel;
        public CtiCryptValue param0; //直升机滚转，机甲移动
        public CtiCryptValue param1; //直升机俯仰
    }
}
