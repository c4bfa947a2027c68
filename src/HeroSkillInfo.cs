/*
 * Skill view data; name and descrip hold text ids.
 */
using UnityEngine;

public class HeroSkillInfo : TemplateForCell
{
    public int name;
    public int descrip;
    public int cd;
    public Sprite sprite;
    public bool isEquiped;
}
