/*
 * Empty UI component for the backpack's top area; it adds no behavior of its own.
 */
using Chiji.Game.Entity;
using Chiji.Gameplay.UI;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Game.Data;
using Chiji.Gameplay.Utilities;
using UnityEngine;


public class PackTopWidget : UIComponent
{
    public PackTopWidget()
    {

    }
}
