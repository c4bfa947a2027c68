namespace Chiji.Game.Entity
{
    /// <summary>
    /// The helper colliders of an entity, by their slot in the entity's GameObjectInventory: the outer sphere the
    /// target-locking looks for (slot 0, the one lock and search use) and two others kept for the body.
    /// </summary>
    public enum EEntityColliderType
    {
        OuterLockCollider = 0,
        InnerLockCollider,
        BodyCollider,
    }
}
