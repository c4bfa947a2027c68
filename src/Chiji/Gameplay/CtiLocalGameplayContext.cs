using UnityEngine;

namespace Chiji.Gameplay
{
    /// <summary>How a local battle starts: the tutorial to play (0 = none), the host's spawn and the HP of host and bots.</summary>
    public class CtiLocalGameplayContext
    {
        /// <summary>The settings of a plain local test battle; Clone() it before changing anything.</summary>
        public static readonly CtiLocalGameplayContext defaultCtx = new CtiLocalGameplayContext();

        /// <summary>Row of TutorialInfoList_FBS; when set, the tutorial's own spawn and HP win.</summary>
        public int tutorialInfoID = 0;

        public Vector3 playerSpawnPosition = Vector3.zero;

        /// <summary>Euler angles (degrees) of the host's first view.</summary>
        public Vector3 playerSpawnViewEuler = Vector3.zero;

        /// <summary>Bots spawn this far (m) around their point.</summary>
        public float initalBotSpawnRadius = 50f;

        public int initalPlayerHP = 1000;

        public int initalBotHP = 1000;

        public CtiLocalGameplayContext Clone()
        {
            return (CtiLocalGameplayContext)MemberwiseClone();
        }
    }

    /// <summary>Client events a local gameplay reacts to; the values are those of CtiGameplayFramework's gameplay events.</summary>
    public enum ClientEventType
    {
        /// <summary>The battle scene and its objects are loaded (CtiGameplayFramework's e_ClientGameplayEvt_InitalGame).</summary>
        E_LoadingCompleted = 102,
    }
}
