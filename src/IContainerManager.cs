/// <summary>
/// 数据容器（TemplateForContainer）的标记接口
/// </summary>
public interface IContainerManager
{
}
