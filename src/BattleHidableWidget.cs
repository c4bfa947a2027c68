/*
 * Tracks hide conditions for battle widgets. An AndCondition holds up to one entry per
 * EHideFlagType slot, each with the value its flag must have, and stores the latest flag per
 * entry. It reports true only when every registered flag matches its expected value. The widget
 * subscribes to the Battle_Widget_HideFlag event, which carries an index and a flag, for as long
 * as its listeners are registered.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

/// <summary>
/// 界面开关
/// </summary>
public class BattleHidableWidget : UIComponent
{
    class AndCondition
    {
        int flagCount;
        bool isDirty;

        bool value;

        EHideFlagType[] flagTypes = new EHideFlagType[(int)EHideFlagType.Count];
        bool[] flagCoes = new bool[(int)EHideFlagType.Count];
        bool[] flags = new bool[(int)EHideFlagType.Count];

        public bool Flag
        {
            // Recomputed only after Set marks it dirty, comparing entries in order and stopping at
            // the first mismatch; before the first Set it returns the initial false. Flags start
            // false, so an entry expecting false matches until it is set otherwise.
            get
            {
                if (isDirty)
                {
                    value = true;
                    for (int i = 0; i < flagCount; i++)
                    {
                        if (flags[i] != flagCoes[i])
                        {
                            value = false;
                            break;
                        }
                    }
                    isDirty = false;
                }
                return value;
            }
        }

        /// <summary>
        /// Entries go into fixed arrays sized by EHideFlagType.Count, so registering more than
        /// Count entries throws IndexOutOfRangeException.
        /// </summary>
        public void Register(EHideFlagType type, bool coe)
        {
            flagTypes[flagCount] = type;
            flagCoes[flagCount] = coe;
            flagCount++;
        }

        /// <summary>
        /// Only the first entry with this type is updated; a type that was never registered is
        /// ignored and leaves Flag unchanged.
        /// </summary>
        public void Set(EHideFlagType type, bool flag)
        {
            for (int i = 0; i < flagCount; i++)
            {
                if (flagTypes[i] == type)
                {
                    flags[i] = flag;
                    isDirty = true;
                    return;
                }
            }
        }
    }

    int flagCount;
    bool[] flagTypes = new bool[(int)EHideFlagType.Count];
    List<AndCondition> conditions = new List<AndCondition>();

    protected override bool Init()
    {
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, bool>(EventID.Battle_Widget_HideFlag, OnHideFlagUpdate);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, bool>(EventID.Battle_Widget_HideFlag, OnHideFlagUpdate);
        base.RemoveListener();
    }

    private void OnHideFlagUpdate(int index, bool flag)
    {

    }
}
