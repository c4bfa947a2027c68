/*
 * Switches the shader on every child MeshRenderer between a near and a far variant, based on the
 * host player's height. Start collects the renderers and then polls AutoSetRoadShader once a
 * second after a one-second delay. The Lod property applies a change through ChangeLod only when
 * the level actually differs.
 */
namespace Chiji.Gameplay
{
    using Game.Player;
    using UnityEngine;
    public class CtiRoadUtility : MonoBehaviour
    {
        public Shader mNear;
        public Shader mFar;
        enum E_LOD
        {
            E_LOD_FAR,
            E_LOD_NEAR,
        }
        /// <summary>
        /// Starts at far, so if the player is above 100 from the first check, ChangeLod never runs
        /// and the materials keep their own shaders.
        /// </summary>
        E_LOD meLod = E_LOD.E_LOD_FAR;
        private MeshRenderer[] mMeshRenderers = null;
        private const float mcfPositionY = 100.0f;

        void Start()
        {
            mMeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            InvokeRepeating( "AutoSetRoadShader", 1.0f, 1.0f );
        }
        private void AutoSetRoadShader()
        {
            // While there is no host player, the level is left unchanged.
            if ( CtiPlayerManager.instance.HostPlayer != null )
            {
                // Above a height of 100 the far shader is chosen, and at exactly 100 or below the
                // near one is.
                if ( CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans.position.y > mcfPositionY )
                {
                    Lod = E_LOD.E_LOD_FAR;
                }
                else
                {
                    Lod = E_LOD.E_LOD_NEAR;
                }
            }
        }
        private E_LOD Lod
        {
            get
            {
                return meLod;
            }
            set
            {
                if ( meLod != value )
                {
                    meLod = value;
                    ChangeLod();
                }
            }
        }
        private void ChangeLod()
        {
            if ( null != mMeshRenderers )
            {
                for ( int i = mMeshRenderers.Length, j = 0; j < i; ++j )
                {
                    if ( meLod == E_LOD.E_LOD_NEAR )
                    {
                        // sharedMaterial is changed, so every renderer using the same material,
                        // inside or outside this object, gets the new shader.
                        mMeshRenderers[ j ].sharedMaterial.shader = mNear;
                    }
                    else
                    {
                        mMeshRenderers[ j ].sharedMaterial.shader = mFar;
                    }
                }
            }
        }
    }
}
