/*
 * Registry of every game setting, keyed by the integer value of ESettingType. The constructor
 * builds it in full, and each setting loads its stored value from PlayerPrefs as it is created.
 * Callers read and write through typed accessors that look up the element and cast it to the
 * expected subclass, register change callbacks per setting, and position UI widgets from saved
 * layout data with SetUI. Changes stay in memory, flagged dirty, until Save writes each dirty
 * element and flushes PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingManager : Singleton<SettingManager>
    {
        /// <summary>
        /// Each key must be unique: Dictionary.Add in the constructor throws ArgumentException if
        /// an ESettingType appears twice.
        /// </summary>
        private Dictionary<int,SettingElement> m_elementDic;

        public SettingManager()
        {
            // Every element constructor reads PlayerPrefs immediately, so once this constructor
            // finishes, all settings hold their saved values or the defaults listed here. Their
            // dirty flags start false.
            Dictionary<int, SettingElement> defaultDic = new Dictionary<int, SettingElement>();

            defaultDic.Add((int)ESettingType.ServerId, new SettingInt(ESettingType.ServerId, 0)); 
            defaultDic.Add((int)ESettingType.Ip, new SettingString(ESettingType.Ip, "172.16.6.217:10011")); 
            defaultDic.Add((int)ESettingType.GuideProgress, new SettingEnum(ESettingType.GuideProgress, 
                (int)EGuideProgressType.GuideStage2,typeof(EGuideProgressType))); 
            defaultDic.Add((int)ESettingType.AutoSearch, new SettingBool(ESettingType.AutoSearch, true));
            defaultDic.Add((int)ESettingType.LockTargetMode, new SettingEnum(ESettingType.LockTargetMode, 
                (int)ELockMode.TouchAttack,typeof(ELockMode),new int[]{(int)ELockMode.Intelligence})); 
            defaultDic.Add((int)ESettingType.LoadingGuide, new SettingInt(ESettingType.LoadingGuide, 0)); 
            defaultDic.Add((int)ESettingType.LoadingTitanGuide, new SettingInt(ESettingType.LoadingTitanGuide, 0));
            // Float settings take a default followed by an inclusive minimum and maximum.
            // ClickInterval starts at 0.1 and is clamped to 0 to 0.5, and a saved value outside
            // that range is pulled back in on load.
            defaultDic.Add((int)ESettingType.ClickInterval, new SettingFloat(ESettingType.ClickInterval, 0.1f, 0, 0.5f)); 
            defaultDic.Add((int)ESettingType.DoubleClickInterval, new SettingFloat(ESettingType.DoubleClickInterval, 0.1f, 0, 0.5f)); 
            defaultDic.Add((int)ESettingType.ClickDragTheshold, new SettingFloat(ESettingType.ClickDragTheshold, 5f, 0, 10f));
            defaultDic.Add((int)ESettingType.NormalCameraSpeed, new SettingFloat(ESettingType.NormalCameraSpeed, 0.25f, 0,0.5f)); 
            defaultDic.Add((int)ESettingType.AimCameraSpeed, new SettingFloat(ESettingType.AimCameraSpeed, 0.05f, 0,0.1f)); 
            defaultDic.Add((int)ESettingType.Scope2CameraSpeed, new SettingFloat(ESettingType.Scope2CameraSpeed, 0.1f, 0,0.2f)); 
            defaultDic.Add((int)ESettingType.Scope4CameraSpeed, new SettingFloat(ESettingType.Scope4CameraSpeed, 0.02f, 0,0.04f)); 
            defaultDic.Add((int)ESettingType.Scope8CameraSpeed, new SettingFloat(ESettingType.Scope8CameraSpeed, 0.01f, 0,0.02f)); 
            defaultDic.Add((int)ESettingType.EyeCameraSpeed, new SettingFloat(ESettingType.EyeCameraSpeed, 0.9f, 0,1.8f));

            defaultDic.Add((int)ESettingType.CheckPingDate, new SettingInt(ESettingType.CheckPingDate, 0)); 
            defaultDic.Add((int)ESettingType.LoginIP, new SettingString(ESettingType.LoginIP, string.Empty));
            defaultDic.Add((int)ESettingType.Language, new SettingEnum(ESettingType.Language,
                (int)Io.Dranonix.CommonProtocol.Pb.I18NType.En,typeof(Io.Dranonix.CommonProtocol.Pb.I18NType)));
            defaultDic.Add((int)ESettingType.Quality, new SettingEnum(ESettingType.Quality,
                (int)EQuality.High,typeof(EQuality)));

            defaultDic.Add((int)ESettingType.CheckPingHour, new SettingInt(ESettingType.CheckPingHour, 0)); 

            defaultDic.Add((int)ESettingType.YouMeVolume, new SettingInt(ESettingType.YouMeVolume, 60)); 

            // Widget entries take their PlayerPrefs key prefix from the EBattleUISetWidgetType
            // name rather than the ESettingType name. Each widget stores its position, scale and
            // apply flag under keys built from that prefix.
            defaultDic.Add((int)ESettingType.LensBtn, new SettingWidget(EBattleUISetWidgetType.LensBtn));
            defaultDic.Add((int)ESettingType.GrenadeBtn, new SettingWidget(EBattleUISetWidgetType.GrenadeBtn));
            defaultDic.Add((int)ESettingType.JumpBtn, new SettingWidget(EBattleUISetWidgetType.JumpBtn));
            defaultDic.Add((int)ESettingType.ReloadBtn, new SettingWidget(EBattleUISetWidgetType.ReloadBtn));
            defaultDic.Add((int)ESettingType.SkillBtn, new SettingWidget(EBattleUISetWidgetType.SkillBtn));
            defaultDic.Add((int)ESettingType.ShootJoy, new SettingWidget(EBattleUISetWidgetType.ShootJoy));
            defaultDic.Add((int)ESettingType.SquatBtn, new SettingWidget(EBattleUISetWidgetType.SquatBtn));
            defaultDic.Add((int)ESettingType.GrovelBtn, new SettingWidget(EBattleUISetWidgetType.GrovelBtn));
            defaultDic.Add((int)ESettingType.ShootBtn, new SettingWidget(EBattleUISetWidgetType.ShootBtn));
            defaultDic.Add((int)ESettingType.WeaponRoot, new SettingWidget(EBattleUISetWidgetType.WeaponRoot));
            defaultDic.Add((int)ESettingType.CancelBtn, new SettingWidget(EBattleUISetWidgetType.CancelBtn));
            defaultDic.Add((int)ESettingType.RunToggle, new SettingWidget(EBattleUISetWidgetType.RunToggle));
            defaultDic.Add((int)ESettingType.AidBtn, new SettingWidget(EBattleUISetWidgetType.AidBtn));
            defaultDic.Add((int)ESettingType.PackBtn, new SettingWidget(EBattleUISetWidgetType.PackBtn));
            defaultDic.Add((int)ESettingType.PickRoot, new SettingWidget(EBattleUISetWidgetType.PickRoot));
            defaultDic.Add((int)ESettingType.DoorBtn, new SettingWidget(EBattleUISetWidgetType.DoorBtn));
            defaultDic.Add((int)ESettingType.SupplyRoot, new SettingWidget(EBattleUISetWidgetType.SupplyRoot));
            defaultDic.Add((int)ESettingType.DriveBtn, new SettingWidget(EBattleUISetWidgetType.DriveBtn));
            defaultDic.Add((int)ESettingType.GetOnBtn, new SettingWidget(EBattleUISetWidgetType.GetOnBtn));
            defaultDic.Add((int)ESettingType.HpWidget, new SettingWidget(EBattleUISetWidgetType.HpWidget));
            defaultDic.Add((int)ESettingType.KillInfoRoot, new SettingWidget(EBattleUISetWidgetType.KillInfoRoot));
            defaultDic.Add((int)ESettingType.EyeBtn, new SettingWidget(EBattleUISetWidgetType.EyeBtn));
            defaultDic.Add((int)ESettingType.EquipList, new SettingWidget(EBattleUISetWidgetType.EquipList));

            m_elementDic = defaultDic;
        }

        /// <summary>
        /// 侦听Toggle值
        /// </summary>
        /// <param name="settingType"></param>
        /// <param name="callback"></param>
        public void RegisterListener(ESettingType settingType,Action callback)
        {
            // The indexer throws KeyNotFoundException for a setting type the constructor did not
            // add. The same holds for every accessor below.
            m_elementDic[(int)settingType].RegisterListener(callback);
        }

        /// <summary>
        /// 移除Toggle值的侦听
        /// </summary>
        /// <param name="settingType"></param>
        /// <param name="callback"></param>
        public void RemoveListener(ESettingType settingType,Action callback)
        {
            m_elementDic[(int)settingType].RemoveListener(callback);
        }

        /// <summary>
        /// Returns the base type, so callers that need the value cast to the matching subclass
        /// themselves.
        /// </summary>
        public SettingElement GetElement(ESettingType type){
            return m_elementDic[(int)type];
        }

        public bool GetBool(ESettingType type){
            // The as cast yields null when the element is another subclass, so a mismatched type
            // fails with NullReferenceException at Value rather than at the cast. The setters
            // below behave the same way.
            return (m_elementDic[(int)type] as SettingBool).Value;
        }

        public void SetBool(ESettingType type,bool value){
            (m_elementDic[(int)type] as SettingBool).Value = value;
        }

        public string GetString(ESettingType type){
            return (m_elementDic[(int)type] as SettingString).Value;
        }

        public void SetString(ESettingType type,string value){
            (m_elementDic[(int)type] as SettingString).Value = value;
        }

        public int GetInt(ESettingType type){
            return (m_elementDic[(int)type] as SettingInt).Value;
        }

        public void SetInt(ESettingType type,int value){
            (m_elementDic[(int)type] as SettingInt).Value = value;
        }

        public int GetEnum(ESettingType type){
            return (m_elementDic[(int)type] as SettingEnum).Value;
        }

        public void SetEnum(ESettingType type,int value){
            (m_elementDic[(int)type] as SettingEnum).Value = value;
        }

        /// <summary>
        /// Reads and then writes Value, so a real change marks the element dirty and broadcasts.
        /// Adding 0 changes nothing and notifies no one.
        /// </summary>
        public void AddInt(ESettingType type,int value)
        {
            (m_elementDic[(int)type] as SettingInt).Value += value;
        }

        /// <summary>
        /// Increments the Index property of the SettingEnum.
        /// </summary>
        public void NextEnum(ESettingType type){
            (m_elementDic[(int)type] as SettingEnum).Index += 1;
        }

        public void SetMin(ESettingType type,int value){
            // Keeps the smaller of the current and given values. With a current value of 5,
            // passing 3 stores 3, while passing 7 leaves 5 and raises no notification.
            SettingInt settingInt = (m_elementDic[(int)type] as SettingInt);
            settingInt.Value = Mathf.Min(settingInt.Value,value);
        }

        public float GetFloat(ESettingType type){
            return (m_elementDic[(int)type] as SettingFloat).Value;
        }

        public void SetFloat(ESettingType type,float value){
            (m_elementDic[(int)type] as SettingFloat).Value = value;
        }

        public void SetUI(ESettingType type,GameObject go){
            SettingWidget settingWidget = (m_elementDic[(int)type] as SettingWidget);
            // Leaves the object untouched when the element is not a SettingWidget or its Apply
            // flag is false. A null go with Apply true would fail at transform.
            if(null != settingWidget && settingWidget.Apply){
                // The saved scale is applied to x and y alike, with z held at 1.
                go.transform.localScale = new Vector3(settingWidget.Scale,settingWidget.Scale,1f);
                // The saved position is applied in the parent's local space.
                go.transform.localPosition = settingWidget.Position;
            }
        }

        public void Save(){
            var itor = m_elementDic.GetEnumerator();
            while(itor.MoveNext()){
                // SaveValue repeats this dirty check itself, writes through the subclass hook and
                // then clears the flag.
                if(itor.Current.Value.IsDirty){
                    itor.Current.Value.SaveValue();
                }
            }
            // The enumerator from GetEnumerator is disposed by hand because the loop does not use
            // foreach.
            itor.Dispose();

            // Flushes all pending PlayerPrefs changes to persistent storage, including changes
            // made outside this manager.
            PlayerPrefs.Save();
        }
    }
}
