/// <summary>
/// Holds the layer choices, play length and transition time for one animation request; OnRelease
/// restores layers and play length to defaults.
/// </summary>
public class CtiPlayAnimContext : AbstractSmartObj {

    public EAnimLayer1 animLayer1;
    public EAnimLayer2 animLayer2;
    public EAnimLayer3 animLayer3;

    public float playLength = -1f;
    public float transitionTime = 0f;

    public override void OnRelease()
    {
        animLayer1 = EAnimLayer1.Base;
        animLayer2 = EAnimLayer2.Movement;
        animLayer3 = EAnimLayer3.Idle;
        playLength = -1f;
    }
}
