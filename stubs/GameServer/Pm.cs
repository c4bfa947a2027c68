// Stand-in for the game's servers: the proxy-model (PM) pushes, full data (PMPackDTO, channel E_PM_DATA) and
// changes (PMUpdatePackDTO, channel E_PM_UPDATE), in the encoding that the client's generated PM classes read.
using System.Collections.Generic;
using Google.Protobuf;
using Io.Dranonix.CommonProtocol.Pb;

namespace Chiji.GameServer
{
    using PMDTO = PMPackDTO.Types.PMDTO;
    using PMValueDTO = PMPackDTO.Types.PMValueDTO;
    using PMDataDTO = PMPackDTO.Types.PMDataDTO;
    using PMUpdateDTO = PMUpdatePackDTO.Types.PMUpdateDTO;
    using Way = PMUpdatePackDTO.Types.CollectionUpdateWayENUM;

    /// <summary>The fields of one model or of one element of a collection, in blood encoding.</summary>
    public class PmFields
    {
        public readonly List<PMDTO> list = new List<PMDTO>();

        PmFields Put(int field, PMValueDTO v)
        {
            list.Add(new PMDTO { FieldIndex = field, Value = v });
            return this;
        }

        public PmFields Int(int field, int v) { return Put(field, new PMValueDTO { VInt = v }); }
        public PmFields Bool(int field, bool v) { return Put(field, new PMValueDTO { VBool = v }); }
        public PmFields Float(int field, float v) { return Put(field, new PMValueDTO { VFloat = v }); }
        public PmFields Str(int field, string v) { return Put(field, new PMValueDTO { VString = v ?? string.Empty }); }
        public PmFields Bytes(int field, byte[] v) { return Put(field, new PMValueDTO { VBytes = ByteString.CopyFrom(v ?? new byte[0]) }); }
        public PmFields Msg(int field, IMessage v) { return Put(field, new PMValueDTO { VBytes = v.ToByteString() }); }

        public PmFields Ints(int field, IEnumerable<int> v)
        {
            PMValueDTO value = new PMValueDTO();
            value.VInts.AddRange(v);
            return Put(field, value);
        }

        /// <summary>A map&lt;int,int&gt;: one entry per key, VInts = [key, value].</summary>
        public PmFields Map(int field, IDictionary<int, int> map)
        {
            foreach (KeyValuePair<int, int> kv in map)
            {
                PMValueDTO value = new PMValueDTO();
                value.VInts.Add(kv.Key);
                value.VInts.Add(kv.Value);
                Put(field, value);
            }
            return this;
        }

        /// <summary>A nested object: its fields in Value.Data.</summary>
        public PmFields Child(int field, PmFields child)
        {
            PMValueDTO value = new PMValueDTO();
            value.Data.AddRange(child.list);
            return Put(field, value);
        }

        /// <summary>A collection of objects: one entry per element, its fields in Value.Data.</summary>
        public PmFields Elements(int field, IEnumerable<PmFields> elements)
        {
            foreach (PmFields e in elements)
            {
                Child(field, e);
            }
            return this;
        }

        public PMPackDTO Pack(int cacheId)
        {
            PMPackDTO pack = new PMPackDTO { CacheId = cacheId };
            pack.Data.AddRange(list);
            return pack;
        }
    }

    /// <summary>Changes of one model, in update encoding (curs = keys of the collections on the way to the field).</summary>
    public class PmUpdate
    {
        public readonly int cacheId;
        public readonly List<PMUpdateDTO> list = new List<PMUpdateDTO>();

        public PmUpdate(int cacheId)
        {
            this.cacheId = cacheId;
        }

        public bool IsEmpty { get { return list.Count == 0; } }

        PmUpdate Put(int field, PMValueDTO v, Way way, int[] curs, IMessage attach)
        {
            PMUpdateDTO u = new PMUpdateDTO { FieldIndex = field, Value = v, Way = way };
            if (curs != null)
            {
                u.Curs.AddRange(curs);
            }
            if (attach != null)
            {
                u.Attach = attach.ToByteString();
            }
            list.Add(u);
            return this;
        }

        public PmUpdate Int(int field, int v, params int[] curs) { return Put(field, new PMValueDTO { VInt = v }, Way.Update, curs, null); }
        public PmUpdate Bool(int field, bool v, params int[] curs) { return Put(field, new PMValueDTO { VBool = v }, Way.Update, curs, null); }
        public PmUpdate Float(int field, float v, params int[] curs) { return Put(field, new PMValueDTO { VFloat = v }, Way.Update, curs, null); }
        public PmUpdate Str(int field, string v, params int[] curs) { return Put(field, new PMValueDTO { VString = v ?? string.Empty }, Way.Update, curs, null); }
        public PmUpdate Msg(int field, IMessage v, params int[] curs) { return Put(field, new PMValueDTO { VBytes = v.ToByteString() }, Way.Update, curs, null); }
        public PmUpdate Bytes(int field, byte[] v, params int[] curs) { return Put(field, new PMValueDTO { VBytes = ByteString.CopyFrom(v) }, Way.Update, curs, null); }

        public PmUpdate Ints(int field, IEnumerable<int> v, params int[] curs)
        {
            PMValueDTO value = new PMValueDTO();
            value.VInts.AddRange(v);
            return Put(field, value, Way.Update, curs, null);
        }

        /// <summary>A trigger: a bool whose event carries a message (Attach).</summary>
        public PmUpdate Trigger(int field, bool v, IMessage attach, params int[] curs)
        {
            return Put(field, new PMValueDTO { VBool = v }, Way.Update, curs, attach);
        }

        /// <summary>One entry of a map&lt;int,int&gt; added or replaced.</summary>
        public PmUpdate MapSet(int field, int key, int v, params int[] parentCurs)
        {
            return Put(field, new PMValueDTO { VInt = v }, Way.Update, Append(parentCurs, key), null);
        }

        /// <summary>An element added to (or replacing one in) a collection: curs are the parents' keys then the
        /// element's own key, as the client's handlers read them (e.g. CtiWeaponModule.OnWeaponSlotUpdate: player, slot).</summary>
        public PmUpdate Add(int field, PmFields element, params int[] curs)
        {
            PMValueDTO value = new PMValueDTO();
            value.Data.AddRange(element.list);
            return Put(field, value, Way.Add, curs, null);
        }

        /// <summary>The element of key removed from a collection.</summary>
        public PmUpdate Remove(int field, int key, params int[] parentCurs)
        {
            return Put(field, new PMValueDTO(), Way.Remove, Append(parentCurs, key), null);
        }

        /// <summary>A whole collection replaced.</summary>
        public PmUpdate Replace(int field, IEnumerable<PmFields> elements, params int[] parentCurs)
        {
            PMValueDTO value = new PMValueDTO();
            foreach (PmFields e in elements)
            {
                PMDataDTO d = new PMDataDTO();
                d.Data.AddRange(e.list);
                value.Data2.Add(d);
            }
            return Put(field, value, Way.Update, parentCurs, null);
        }

        /// <summary>A nested single object replaced.</summary>
        public PmUpdate Child(int field, PmFields child, params int[] curs)
        {
            PMValueDTO value = new PMValueDTO();
            value.Data.AddRange(child.list);
            return Put(field, value, Way.Update, curs, null);
        }

        public PMUpdatePackDTO Pack()
        {
            PMUpdatePackDTO pack = new PMUpdatePackDTO { CacheId = cacheId };
            pack.Data.AddRange(list);
            return pack;
        }

        static int[] Append(int[] a, int key)
        {
            int n = a == null ? 0 : a.Length;
            int[] r = new int[n + 1];
            for (int i = 0; i < n; ++i)
            {
                r[i] = a[i];
            }
            r[n] = key;
            return r;
        }
    }
}
