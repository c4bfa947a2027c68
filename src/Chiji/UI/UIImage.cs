using UnityEngine.UI;

namespace Chiji.UI
{
    /// <summary>
    /// 界面图片（图标、货币、准星等）
    /// </summary>
    public class UIImage : Image
    {
    }
}
