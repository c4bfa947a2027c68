/*
 * Declares an empty pooled UI component with no behaviour of its own.
 */
using Chiji.Gameplay.UI;
using UnityEngine.UI;

public class PickItemEquipWidget : UIComponent
{
}
