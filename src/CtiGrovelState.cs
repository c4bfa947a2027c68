/*
 * An auto-starting entity state on track 0 that may start while the handler reports IsGrovel and
 * may stop once it turns false.
 */
using Chiji.Game.Entity;

public class CtiGrovelState : CtiEntityState
{

    public CtiGrovelState() : base() { }

    public override void Init()
    {
        TrackIndex = 0;
        AutoStart = true;

        base.Init();
    }

    protected override bool CanStartState()
    {
        return entityHandler.IsGrovel;
    }

    protected override bool CanStopState()
    {
        return !entityHandler.IsGrovel;
    }
}
