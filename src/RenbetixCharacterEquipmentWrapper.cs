/*
 * Switches which equipment pieces a character shows for four body slots: helmet, skirt, pants and
 * boots. Each slot is a CharacterEquipmentCtx that works in one of two modes: it either swaps
 * active GameObjects or swaps the main texture on one renderer. InitEquipment must run first,
 * because it finds the avatar player used for the hat check and copies each slot's starting
 * material for later restore. Equip maps the equipment type to a slot and turns the data's level
 * into a list index, and UnEquip returns the slot to its base look. Each slot's CurrentLv records
 * what is shown, so the next change knows what to hide.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenbetixCharacterEquipmentWrapper : MonoBehaviour
{
    /// <summary>
    /// Holds one slot's base look, the per-level replacements and the level index now shown; type
    /// decides whether replaceObjs or replaceMats is used.
    /// </summary>
    [System.Serializable]
    public class CharacterEquipmentCtx
    {
        public enum E_TYPE
        {
            E_GAMEOBJECT = 0,
            E_MATERIAL = 1
        }
        public CharacterEquipmentCtx.E_TYPE type = E_TYPE.E_GAMEOBJECT;
        public GameObject baseObj = null;
        public Material baseMat = null;
        public List<GameObject> replaceObjs = new List<GameObject>();
        public List<Material> replaceMats = new List<Material>();
        /// <summary>
        /// -1 means the base look is shown; any other value is the index into the replace list that
        /// was last activated.
        /// </summary>
        private int iCurrentLv = -1;
        public int CurrentLv
        {
            set { iCurrentLv = value; } 
            get { return iCurrentLv; } 
        }

        /// <summary>
        /// Copies the base object's current material so UnEquip can later restore its texture after
        /// texture swaps have changed the live material.
        /// </summary>
        public void Init()
        {
            if (baseObj != null)
                baseMat = new Material(baseObj.GetComponent<Renderer>().material);
        }
    }
    /**
     * GameObject mode : object need to setactive false , so that you only see one object at a time
     *      for object under base is the highest level
     *      replace is the ordering low > high
     * Material mode : object only need to change Material , so that you will see different material on the same object 
     *
     */
    public CharacterEquipmentCtx mHelmets = new CharacterEquipmentCtx();
    public CharacterEquipmentCtx mSkirts = new CharacterEquipmentCtx();
    public CharacterEquipmentCtx mPants = new CharacterEquipmentCtx();
    public CharacterEquipmentCtx mBoots = new CharacterEquipmentCtx();

    private CtiAvatarPlayer mAvatarPlayer;
    /// <summary>
    /// Must be called before Equip or UnEquip; until then mAvatarPlayer is null, so the hat check
    /// is skipped and baseMat is not filled in.
    /// </summary>
    public void InitEquipment()
    {
        mAvatarPlayer = gameObject.GetComponent<CtiAvatarPlayer>();
        
        mHelmets.Init();
        mSkirts.Init();
        mPants.Init();
        mBoots.Init();
    }

	public void Equip(Chiji.Game.Weapon.CtiEquipmentDataBase equipdata)
    {
		io.dranonix.chiji_protocol.EquipmentType tt = equipdata.meEquipmentType;
		// Levels count from 1 in the data but the replace lists count from 0, so miLv 3 selects
		// replaceObjs[2] or replaceMats[2].
		int iLv = equipdata.miLv - 1;
		if (tt == io.dranonix.chiji_protocol.EquipmentType.HEAD)
        {
            //check if weared hat , don't equip HELMET
            if (mAvatarPlayer != null && mAvatarPlayer.GetWeared(CtiAvatarPlayer.E_TYPE.E_HAT))
                return;
            ChangeEquipemnt(mHelmets, iLv);
        }
		else if (tt == io.dranonix.chiji_protocol.EquipmentType.BODY)
        {
            ChangeEquipemnt(mSkirts, iLv);
        }
		else if (tt == io.dranonix.chiji_protocol.EquipmentType.LEG)
        {
            ChangeEquipemnt(mPants, iLv);
        }
		else if (tt == io.dranonix.chiji_protocol.EquipmentType.FOOT)
        {
            ChangeEquipemnt(mBoots, iLv);
        }
    }
    public void UnEquip(io.dranonix.chiji_protocol.EquipmentType tt)
    {
		if (tt == io.dranonix.chiji_protocol.EquipmentType.HEAD)
        {
            //check if weared hat , don't equip HELMET
            if (mAvatarPlayer != null && mAvatarPlayer.GetWeared(CtiAvatarPlayer.E_TYPE.E_HAT))
                return;
            UnEquip(mHelmets);
        }
		else if (tt == io.dranonix.chiji_protocol.EquipmentType.BODY)
        {
            UnEquip(mSkirts);
        }
		else if (tt == io.dranonix.chiji_protocol.EquipmentType.LEG)
        {
            UnEquip(mPants);
        }
		else if (tt == io.dranonix.chiji_protocol.EquipmentType.FOOT)
        {
            UnEquip(mBoots);
        }
    }

    /// <summary>
    /// In GameObject mode the base is hidden, the piece at the previous CurrentLv is hidden and the
    /// piece at lv is shown. For example, going from CurrentLv 1 to lv 2 turns replaceObjs[1] off
    /// and replaceObjs[2] on; with CurrentLv -1 nothing needs hiding. A lv past the end of the list
    /// shows no piece at all.
    /// </summary>
    void ChangeEquipemnt(CharacterEquipmentCtx ctx, int lv)
    {
        if (ctx != null)
        {
            if (ctx.type == CharacterEquipmentCtx.E_TYPE.E_GAMEOBJECT)
            {
                if (ctx.baseObj != null)
                    ctx.baseObj.SetActive(false);

                //remove current replace
                if (ctx.CurrentLv >= 0 && ctx.CurrentLv < ctx.replaceObjs.Count)
                    ctx.replaceObjs[ctx.CurrentLv].SetActive(false);

                //active replace
                if (lv < ctx.replaceObjs.Count)
                    ctx.replaceObjs[lv].SetActive(true);
            }
            else if (ctx.type == CharacterEquipmentCtx.E_TYPE.E_MATERIAL)
            {
                // Only the main texture is copied onto the renderer's material, so other settings
                // of the base material stay as they are.
                if (ctx.baseObj != null && lv < ctx.replaceMats.Count)
                    ctx.baseObj.GetComponent<Renderer>().material.mainTexture = ctx.replaceMats[lv].mainTexture;
            }
            // Stored even when no piece or texture was applied, so the next change or UnEquip acts
            // on this level.
            ctx.CurrentLv = lv;
        }
    }

    /// <summary>
    /// Reverses ChangeEquipemnt: hides the current replacement and shows the base object, or
    /// restores the texture saved by Init, then marks the slot as showing its base.
    /// </summary>
    void UnEquip(CharacterEquipmentCtx ctx)
    {
        if (ctx != null)
        {
            if (ctx.type == CharacterEquipmentCtx.E_TYPE.E_GAMEOBJECT)
            {
                //remove current replace
                if (ctx.CurrentLv >= 0 && ctx.CurrentLv < ctx.replaceObjs.Count)
                    ctx.replaceObjs[ctx.CurrentLv].SetActive(false);

                //active base
                if (ctx.baseObj != null)
                    ctx.baseObj.SetActive(true);
            }
            else if (ctx.type == CharacterEquipmentCtx.E_TYPE.E_MATERIAL)
            {
                if (ctx.baseObj != null)
                {
                    ctx.baseObj.SetActive(true);
                    // baseMat holds the copy made in Init, so its texture is the one the renderer
                    // had before any equip.
                    ctx.baseObj.GetComponent<Renderer>().material.mainTexture = ctx.baseMat.mainTexture;
                }
            }
            ctx.CurrentLv = -1;
        }
    }
}
