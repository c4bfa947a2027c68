
/*
 * Plain item record with an id, name and description; its ISerialize hooks are empty virtual
 * defaults, and Write yields null unless overridden.
 */
namespace Chiji.Game.Weapon
{
   public class ItemData : ISerialize
   {
      public int miRid;
      public string msName = null;
      public string msDescription = null;

      #region ISerialize 成員

      public virtual void Read(FlatBuffers.IFlatbufferObject fb)
      {
      }

      public virtual FlatBuffers.IFlatbufferObject Write()
      {
         return null;
      }

      public virtual void ResetLocalize()
      {
      }

      #endregion
   }
}
