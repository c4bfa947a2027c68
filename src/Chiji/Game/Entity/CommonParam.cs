/*
 * Static read-only game constants shared by entity code: item ids, auto-aim thresholds named by
 * angle, and spread cones named by angle. Because they are static readonly fields rather than
 * const, they are read at run time and not copied into callers at compile time.
 */
using UnityEngine;

namespace Chiji.Game.Entity
{
    public class CommonParam
    {

        //물약 ID
        public static readonly int ITEM_HEALTHKIT = 1;
        public static readonly int ITEM_BATTERY = 4;

        /// <summary>
        /// Each value rises with the angle in its name, from 2 to 20 degrees.
        /// </summary>
        public static readonly float AUTOAIM_2DEGREES = 0.034899496f;
        public static readonly float AUTOAIM_5DEGREES = 0.087155744f;
        public static readonly float AUTOAIM_8DEGREES = 0.1391731f;
        public static readonly float AUTOAIM_10DEGREES = 0.17364818f;
        public static readonly float AUTOAIM_20DEGREES = 0.34729636f;

        /// <summary>
        /// All three components of each cone vector are equal, so a cone is the same along x, y and
        /// z, and the values rise with the named angle.
        /// </summary>
        public static readonly Vector3 VECTOR_CONE_1DEGREES = new Vector3(0.00873f, 0.00873f, 0.00873f);
        public static readonly Vector3 VECTOR_CONE_2DEGREES = new Vector3(0.01745f, 0.01745f, 0.01745f);
        public static readonly Vector3 VECTOR_CONE_3DEGREES = new Vector3(0.02618f, 0.02618f, 0.02618f);
        public static readonly Vector3 VECTOR_CONE_4DEGREES = new Vector3(0.03490f, 0.03490f, 0.03490f);
        public static readonly Vector3 VECTOR_CONE_5DEGREES = new Vector3(0.04362f, 0.04362f, 0.04362f);
        public static readonly Vector3 VECTOR_CONE_6DEGREES = new Vector3(0.05234f, 0.05234f, 0.05234f);
        public static readonly Vector3 VECTOR_CONE_7DEGREES = new Vector3(0.06105f, 0.06105f, 0.06105f);
        public static readonly Vector3 VECTOR_CONE_8DEGREES = new Vector3(0.06976f, 0.06976f, 0.06976f);
        public static readonly Vector3 VECTOR_CONE_9DEGREES = new Vector3(0.07846f, 0.07846f, 0.07846f);
        public static readonly Vector3 VECTOR_CONE_10DEGREES = new Vector3(0.08716f, 0.08716f, 0.08716f);
        public static readonly Vector3 VECTOR_CONE_15DEGREES = new Vector3(0.13053f, 0.13053f, 0.13053f);
        public static readonly Vector3 VECTOR_CONE_20DEGREES = new Vector3(0.17365f, 0.17365f, 0.17365f);
    }
}
