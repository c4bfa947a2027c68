/*
 * An auto-starting entity state on track 0 whose start and stop checks follow the handler's
 * IsProstrate flag, true and false respectively.
 */
using Chiji.Game.Entity;

public class CtiProstrateState : CtiEntityState
{

    public CtiProstrateState() : base() { }

    public override void Init()
    {
        TrackIndex = 0;
        AutoStart = true;

        base.Init();
    }

    protected override bool CanStartState()
    {
        return entityHandler.IsProstrate;
    }

    protected override bool CanStopState()
    {
        return !entityHandler.IsProstrate;
    }
}
