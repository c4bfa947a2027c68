/*
 * Per-hero view data filled by HeroContainer.SetData; name and descrip hold text ids.
 */
using System.Collections.Generic;
using io.dranonix.chiji.fbs;
using UnityEngine;


public class HeroInfo : TemplateForCell 
{
    public int name;
    public int descrip;
    public Sprite sprite;
    public bool isLocked;
    public bool isGoOn;
    public int GoldNum;
    public int SiliverNum;
    public int index;
    public bool gender;
    public HeroSkillInfo selectedSkill;
    public List<HeroSkillInfo> skills = new List<HeroSkillInfo>();
}
