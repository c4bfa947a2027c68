namespace Chiji.Gameplay.UI
{
    /// <summary>A widget that its window updates every frame.</summary>
    public interface IUpdatable
    {
        void UpdateFloat(float deltaTime);
    }
}
