namespace Chiji.Role
{
    /// <summary>Gender of a role (agent); the values are those of the static data's Agent.Gender (GenderType).</summary>
    public enum ERoleGender
    {
        e_Male = Io.Dranonix.ChijiProtocol.Pb.GenderType.Boy,
        e_Female = Io.Dranonix.ChijiProtocol.Pb.GenderType.Girl,
    }
}
