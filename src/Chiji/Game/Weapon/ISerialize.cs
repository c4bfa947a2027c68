namespace Chiji.Game.Weapon
{
    /// <summary>Static data of an item that is read from (and written back to) its FlatBuffers table, with texts that follow the language.</summary>
    public interface ISerialize
    {
        /// <summary>
        /// Fills the fields from the table; ItemData's base version reads nothing, and its Write
        /// returns null.
        /// </summary>
        void Read(FlatBuffers.IFlatbufferObject fb);

        FlatBuffers.IFlatbufferObject Write();

        /// <summary>Takes the localized texts again after a change of language.</summary>
        void ResetLocalize();
    }
}
