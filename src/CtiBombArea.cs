/*
 * Tracks the bomb zone from two proxy-model events. A step update records the warning zone's
 * center and configured radius. A damage event records the hit center and the damage radius, and
 * spawns a pooled explosion with 3D sound after a short random delay. Server coordinates are
 * two-dimensional: their Y becomes world Z, and height is sampled from the active terrain. The
 * stored centers and radii are read only by OnDrawGizmos.
 */
using Chiji.cache.proxy_model;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Game;
using Chiji.Gameplay;
using Chiji.Sound;
using Chiji.Game.Data;

public class CtiBombArea : MonoBehaviour
{
    /// <summary>
    /// 当前的数据类
    /// </summary>
    ProxyModelHandler mProxyModelHandler;
 
    /// <summary>
    /// Both radii stay 0 until their first event, and OnDrawGizmos draws nothing for a radius that
    /// is not positive.
    /// </summary>
    int miBombWarningRadius = 0;
    int miBombAttackRadius = 0;

    Vector3 mBombWarningPosition;
    Vector3 mBombAttackPosition;

    GameObject mExplosionPrefab;

    #region Unity API

    private void Awake()
    {
        mProxyModelHandler = ProxyModelManager.instance.chijiProxyModelHandler();
        // The handlers added here are removed in OnDestroy, so they last exactly as long as the
        // component.
        mProxyModelHandler.eventHandlers[(int)ProxyModelEvent.BombZoneStepUpdateEvent].BubbleEventHandler += OnRecvBombAreaStep;
        mProxyModelHandler.eventHandlers[(int)ProxyModelEvent.BombZoneDamageEvent].BubbleEventHandler += OnRecvBombAreaEvent;

        mExplosionPrefab = BattlePrefabPreload.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_EXPLOSION);
    }

    private void OnDestroy()
    {
        if (mProxyModelHandler != null)
        {
            mProxyModelHandler.eventHandlers[(int)ProxyModelEvent.BombZoneStepUpdateEvent].BubbleEventHandler -= OnRecvBombAreaStep;
            mProxyModelHandler.eventHandlers[(int)ProxyModelEvent.BombZoneDamageEvent].BubbleEventHandler  -= OnRecvBombAreaEvent;
        }
    }

    private void OnRecvBombAreaStep(ProxyModelUpdateEvent bubbleEvent)
    {
        // A direct cast, so an update object of any other type throws InvalidCastException.
        BombZoneDTO pDtoData = (BombZoneDTO)bubbleEvent.updateObj;

        mBombWarningPosition.x = pDtoData.BombZoneCenterX;
        mBombWarningPosition.z = pDtoData.BombZoneCenterY;
        // Y is reset first and then replaced by the terrain height at this x/z point.
        mBombWarningPosition.y = 0.0f;
        mBombWarningPosition.y = Terrain.activeTerrain.SampleHeight(mBombWarningPosition);
        miBombWarningRadius = (int)StaticDataManager.instance.GetFightSceneConfig().BombZoneRadius;
    }

    private void OnRecvBombAreaEvent(ProxyModelUpdateEvent bubbleEvent)
    {
        BombDamageEventDTO pDtoData = (BombDamageEventDTO)bubbleEvent.updateObj;

        mBombAttackPosition.x = pDtoData.BombCenterX;
        mBombAttackPosition.z = pDtoData.BombCenterY;
        mBombAttackPosition.y = 0.0f;
        mBombAttackPosition.y = Terrain.activeTerrain.SampleHeight(mBombAttackPosition);
        // Vector3 is a struct, so the coroutine keeps its own copy and a later event that
        // overwrites mBombAttackPosition does not move a pending explosion.
        StartCoroutine(SpawnExplorsion(mBombAttackPosition));
        // The configured radius is truncated by the int cast, for example 7.9 becomes 7.
        miBombAttackRadius = (int)StaticDataManager.instance.GetFightSceneConfig().BombDamageRadius;
    }

    IEnumerator SpawnExplorsion(Vector3 pos)
    {
        // Waiting a random 0.1 to 0.5 seconds staggers explosions that arrive close together.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));
        GameObject epl = ObjectPool.Instantiate(mExplosionPrefab, pos, Quaternion.identity);
        float fVolume = 1.0f;
        float fMaxDistance = 50.0f;
        // The defaults of 1 for volume and 50 for distance are passed by ref so GetSoundInfo can
        // replace them with the clip's own settings.
        BattleSoundClipPreload.instance.GetSoundInfo((int)BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_EXPLOSION, ref fVolume, ref fMaxDistance);
        AudioComponent aud = SoundManager.instance.PlaySoundEx(BattleSoundClipPreload.instance.GetAudioClip(BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_EXPLOSION), fVolume, false, false, epl.transform);
        // When PlaySoundEx returns null, the explosion still appears, only without the distance
        // setting.
        if (aud != null)
        {
            aud.Set3DMaxDistance(fMaxDistance);
        }
    }

    void OnDrawGizmos()
    {
        if (miBombWarningRadius > 0)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(mBombWarningPosition, miBombWarningRadius);
        }
        if (miBombAttackRadius > 0)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(mBombAttackPosition, miBombAttackRadius);
        }
    }
    #endregion
}
