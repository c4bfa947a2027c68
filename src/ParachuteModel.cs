/*
 * Applies parachute skins to one renderer's material using static data tables. Init finds the
 * child "jiangluosan_B1104" and keeps its Renderer's material. SetParachute, SetParachuteBase and
 * SetParachuteDecal then write textures, tiling and colours into that material, so Init must run
 * first. Base ids are looked up in parachuteBaseInfoMap and decal ids in parachuteInfoMap. Missing
 * entries fall back to a default texture or to neutral tiling and colours.
 */
using System;

public class ParachuteModel : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Same id as the literal that GetDecalTexture falls back to.
    /// </summary>
    private const int defaultDecalRid = 38032;

    /// <summary>
    /// Same id as the literal that GetBaseTexture falls back to.
    /// </summary>
    private const int defaultBaseRid = 37002;

    /// <summary>
    /// Every setter writes into this material. It stays null if Init found no child or no Renderer.
    /// </summary>
    private UnityEngine.Material mat;

    public void Init()
    {
        UnityEngine.Transform transform = this.transform.Find("jiangluosan_B1104");
        UnityEngine.Renderer renderer2;
        if ((UnityEngine.Object)transform != (UnityEngine.Object)null && (UnityEngine.Object)(renderer2 = transform.GetComponent<UnityEngine.Renderer>()) != (UnityEngine.Object)null)
        {
            // Renderer.material gives this renderer its own material instance, so the changes
            // below leave the shared asset alone.
            this.mat = renderer2.material;
        }
    }

    public void SetParachute(int baseRid, int decalRid)
    {
        this.SetParachuteBase(baseRid);
        this.SetParachuteDecal(decalRid);
    }

    public void SetParachuteBase(int baseRid)
    {
        this.mat.SetTexture("_MainTex", this.GetBaseTexture(baseRid));
        this.mat.SetTextureScale("_MainTex", this.GetBaseTextureTile(baseRid));
        this.mat.SetColor("_Color", this.GetBaseTextureMainColor(baseRid));
        this.mat.SetColor("_ReflectColor", this.GetBaseTextureReflColor(baseRid));
        // The cubemap is assigned only when one resolves. A base without ReflectcubePath keeps
        // whatever _Cube the material already had.
        UnityEngine.Cubemap cubemapTexture;
        if ((UnityEngine.Object)(cubemapTexture = this.GetCubemapTexture(baseRid)) != (UnityEngine.Object)null)
        {
            this.mat.SetTexture("_Cube", cubemapTexture);
        }
    }

    public void SetParachuteDecal(int decalRid)
    {
        this.mat.SetTexture("_DecalTex", this.GetDecalTexture(decalRid));
    }

    private UnityEngine.Texture GetBaseTexture(int baseRid)
    {
        // The default base id is tried when the requested id is missing, has an empty Prefeb, or
        // loads nothing.
        UnityEngine.Texture texture = this.GetTexture(baseRid, 11);
        if ((UnityEngine.Object)texture == (UnityEngine.Object)null)
        {
            texture = this.GetTexture(37002, 11);
        }
        return texture;
    }

    private UnityEngine.Texture GetDecalTexture(int decalRid)
    {
        UnityEngine.Texture texture = this.GetTexture(decalRid, 12);
        if ((UnityEngine.Object)texture == (UnityEngine.Object)null)
        {
            texture = this.GetTexture(38032, 12);
        }
        return texture;
    }

    /// <summary>
    /// Type 11 reads the base table and type 12 the decal table. It returns null for any other
    /// type, an unknown id or an empty Prefeb path.
    /// </summary>
    private UnityEngine.Texture GetTexture(int rid, int type)
    {
        if (type == 11)
        {
            io.dranonix.chiji.fbs.ParachuteBaseInfo texturePathInfo;
            if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(rid, out texturePathInfo))
            {
                string prefeb = texturePathInfo.Art.Value.Prefeb;
                if (!string.IsNullOrEmpty(prefeb))
                {
                    return Singleton<SA.Common.ResourceManager>.instance.GetTexture(prefeb);
                }
            }
        }
        else if (type == 12)
        {
            io.dranonix.chiji.fbs.ParachuteInfo parachuteInfo;
            if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.parachuteInfoMap.TryGetValue(rid, out parachuteInfo))
            {
                string prefeb = parachuteInfo.Art.Value.Prefeb;
                if (!string.IsNullOrEmpty(prefeb))
                {
                    return Singleton<SA.Common.ResourceManager>.instance.GetTexture(prefeb);
                }
            }
        }
        return null;
    }

    private UnityEngine.Cubemap GetCubemapTexture(int baseRid)
    {
        io.dranonix.chiji.fbs.ParachuteBaseInfo texturePathInfo;
        if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(baseRid, out texturePathInfo))
        {
            string reflectcubePath = texturePathInfo.Art.Value.ReflectcubePath;
            if (!string.IsNullOrEmpty(reflectcubePath))
            {
                // The 'as' cast yields null when the loaded texture is not a Cubemap, and
                // SetParachuteBase treats that like a missing path.
                return Singleton<SA.Common.ResourceManager>.instance.GetTexture(reflectcubePath) as UnityEngine.Cubemap;
            }
        }
        return null;
    }

    private UnityEngine.Vector2 GetBaseTextureTile(int baseRid)
    {
        io.dranonix.chiji.fbs.ParachuteBaseInfo texturePathInfo;
        // Unknown ids tile once in each direction, (1, 1).
        return Singleton<Chiji.Game.Data.StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(baseRid, out texturePathInfo) ? new UnityEngine.Vector2(texturePathInfo.Art.Value.TileX, texturePathInfo.Art.Value.TileY) : UnityEngine.Vector2.one;
    }

    private UnityEngine.Color GetBaseTextureMainColor(int baseRid)
    {
        io.dranonix.chiji.fbs.ParachuteBaseInfo texturePathInfo;
        if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(baseRid, out texturePathInfo))
        {
            io.dranonix.chiji.fbs.ColorFB value = texturePathInfo.Art.Value.MainColor.Value;
            // Going through Color32 forces alpha opaque and divides each byte by 255. For example,
            // R=255, G=128, B=0 becomes about (1, 0.502, 0, 1). Unknown ids get white.
            return new UnityEngine.Color32((byte)value.R, (byte)value.G, (byte)value.B, 255);
        }
        return UnityEngine.Color.white;
    }

    private UnityEngine.Color GetBaseTextureReflColor(int baseRid)
    {
        io.dranonix.chiji.fbs.ParachuteBaseInfo texturePathInfo;
        if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(baseRid, out texturePathInfo))
        {
            io.dranonix.chiji.fbs.ColorFB value = texturePathInfo.Art.Value.ReflColor.Value;
            return new UnityEngine.Color32((byte)value.R, (byte)value.G, (byte)value.B, 255);
        }
        // Unknown ids get black here, not the white used for the main colour.
        return UnityEngine.Color.black;
    }
}
