namespace Chiji
{
    using Chiji.Gameplay.UI;

    /// <summary>
    /// 战斗喊话按钮（只在组队时出现）
    /// </summary>
    public class ShoutRoot : UIComponent
    {
    }
}
