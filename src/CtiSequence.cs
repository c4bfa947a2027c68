/*
 * Plays the scripted transition when a player summons and enters a titan, and when they leave it
 * again. PlaySpawnTitan runs a timed coroutine: it plays effects and the summon animation, hides
 * the player and seats them at the titan's enter point, then hands the camera to the titan. The
 * SyncPlay methods apply the same end states at once, with no effects, sound or waits. The bSelf
 * flag limits UI and camera changes to the local player. SequenceStopCorountine cancels a running
 * sequence and brings back the UI root that the coroutine hides.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;
using Chiji.Sound;
using Chiji.Game;
using Chiji.Game.Player;

public class CtiSequence : MonoSingleton<CtiSequence>
{

    /// <summary>
    /// Passed as the lerp time to StartSummonAnim.
    /// </summary>
    const float cameraLerpTime = 0.0f;


    /// <summary>
    /// Applies the end state of PlaySpawnTitan immediately: hide the player, enter the titan, end
    /// the summon and, for the local player, restore the UI and attach the camera to the titan.
    /// </summary>
    public void SyncPlaySpawnTitan(CtiAbstractPlayer player,CtiAbstractPlayer titan,bool bSelf)
    {
        ShowPlayer(player.cachedTrans.gameObject,false);
        ActionPoint[] aps = titan.playerController.LinkPoints;
        if (aps != null)
        {
            for (int i = 0; i < aps.Length; ++i)
            {
                ActionPoint ap = aps[i];
                // Only the first E_Titan_Enter point is used; if none matches, the player stays
                // hidden without entering.
                if (ap.m_ActionType == ActionPoint.Action_Type.E_Titan_Enter)
                {
                    ap.OnEnter(player.playerController);
                    break;
                }
            }
        }
        ActorEntityWrapper actEntity = titan.playerController as ActorEntityWrapper;
        if (actEntity != null)
        {
            actEntity.EndSummon();
        }
        if (bSelf)
        {
            UIWindowManager.instance.m_uiRoot.SetActive(true);
            CameraSystem.instance.battleCamera.Attach(titan.playerController,true);
            CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Titan);
        }
    }

    /// <summary>
    /// Immediate counterpart of PlaySpawnExplosion; unlike it, this does not spawn the explosion or
    /// move the player to the titan.
    /// </summary>
    public void SyncPlaySpawnExplosion(CtiAbstractPlayer player, CtiAbstractPlayer titan,bool bSelf)
    {
        ShowPlayer(player.cachedTrans.gameObject,true);
        // Only the player who is steering this titan releases the steer point and redeploys their
        // weapon.
        if (player.playerController == titan.playerController.Steer)
        {
            titan.playerController.SteerPoint.OnExit();
            player.WeaponModule.Deploy();
        }
        if(bSelf)
        {
            CameraSystem.instance.ChangeState(ECameraStateType.Default);
            CameraSystem.instance.battleCamera.Attach(player.playerController,false);
        }
    }

    /// <summary>
    /// The coroutine runs on this singleton, so SequenceStopCorountine can cancel it part-way.
    /// </summary>
    public void PlaySpawnTitan(CtiAbstractPlayer player,CtiAbstractPlayer titan,bool bSelf)
    {
        StartCoroutine(PlaySpawnTitanInternal(player,titan,bSelf));
    }

    IEnumerator PlaySpawnTitanInternal(CtiAbstractPlayer player,CtiAbstractPlayer titan,bool bSelf)
    {
        // The UI stays hidden until the second wait ends, or until SequenceStopCorountine restores
        // it.
        if(bSelf) {
            UIWindowManager.instance.m_uiRoot.SetActive(false);
            EventManager.instance.BroadCast(EventID.Joystick_Force_Cancel);
            CameraSystem.instance.battleCamera.StartSummonAnim(player.cachedTrans, cameraLerpTime);
        }
        PlaySoundDrop(player.cachedTrans);
        PlayTitanSpawnEfx(player.cachedTrans.position);
        ActorEntityWrapper actEntity = titan.playerController as ActorEntityWrapper;
        if (actEntity != null)
        {
            actEntity.StartSummon();
        }
        if (player.entityHandler != null)
        {
            player.entityHandler.AnimatorHandler.Summon();
        }
        // The wait is split so the player is hidden and entered 0.8 s before the animation ends;
        // for a 3.0 s animation this waits 2.2 s here and 0.8 s below, 3.0 s in total.
        yield return new WaitForSeconds(CameraSystem.instance.battleCamera.GetSummonAnimLength() - 0.8f);

        ShowPlayer(player.cachedTrans.gameObject, false);
        ActionPoint[] aps = titan.playerController.LinkPoints;
        if (aps != null)
        {
            for (int i = 0; i < aps.Length; ++i)
            {
                ActionPoint ap = aps[i];
                if (ap.m_ActionType == ActionPoint.Action_Type.E_Titan_Enter)
                {
                    ap.OnEnter(player.playerController);
                    break;
                }
            }
        }
        yield return new WaitForSeconds(0.8f);
        if(bSelf)
        {
            UIWindowManager.instance.m_uiRoot.SetActive(true);
            CameraSystem.instance.battleCamera.Attach(titan.playerController,true);
            CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Titan);
        }
        // EndSummon runs last, after the camera has already switched to the titan.
        if (actEntity != null)
        {
            actEntity.EndSummon();
        }
    }

    /// <summary>
    /// Puts the player at the titan's position and rotation, so they reappear where the titan
    /// stood.
    /// </summary>
    public void PlaySpawnExplosion(CtiAbstractPlayer player,CtiAbstractPlayer titan,bool bSelf)
    {
        PlayTitanExplosionEfx(titan.cachedTrans.position);
        ShowPlayer(player.cachedTrans.gameObject,true);
        player.entityActivity.SetEntityPosition(titan.cachedTrans.position);
        player.entityActivity.SetEntityRotation(titan.cachedTrans.rotation);
        if (bSelf)
        {
            CameraSystem.instance.ChangeState(ECameraStateType.Default);
            CameraSystem.instance.battleCamera.Attach(player.playerController,false);
        }
        if (player.playerController == titan.playerController.Steer)
        {
            titan.playerController.SteerPoint.OnExit();
            player.WeaponModule.Deploy();
        }

    }

    void PlayTitanSpawnEfx(Vector3 pos)
    {
        ObjectPool.Instantiate(BattlePrefabPreload.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_TITAN_DROP), pos, Quaternion.identity);
    }

    void PlayTitanExplosionEfx(Vector3 pos)
    {
        ObjectPool.Instantiate(BattlePrefabPreload.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_EXPLOSION), pos, Quaternion.identity);
    }

    void TitanArrive(Vector3 pos,bool bSelf)
    {
        PlayTitanSmokeEfx(pos);
        //Cam Shake
        if (bSelf)
        {
            CameraSystem.instance.battleCamera.ShakeCamera(6.0f, 1f, 0.2f);
        }
    }

    void PlayTitanSmokeEfx(Vector3 pos)
    {

    }

    void ShowPlayer(GameObject player,bool bShow)
    {
        if (player != null)
        {
            player.SetActive(bShow);
        }
    }

    /// <summary>
    /// A stopped coroutine never reaches its own UI restore, so the UI is re-enabled here.
    /// StopAllCoroutines cancels every coroutine on this component, not just one sequence.
    /// </summary>
    public void SequenceStopCorountine()
    {
        UIWindowManager.instance.m_uiRoot.SetActive(true);
        StopAllCoroutines();

    }

    void RecyclePlayer(GameObject player)
    {
        if (player != null)
        {
            player.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// volum and range are defaults that GetSoundInfo may overwrite through ref. The resulting
    /// range becomes the 3D max distance, which is skipped if PlaySoundEx returns null.
    /// </summary>
    void PlaySoundDrop(Transform titan)
    {
        float volum = 1f;
        float range = 50f;
        BattleSoundClipPreload.instance.GetSoundInfo(17, ref volum, ref range);

        AudioClip clip = BattleSoundClipPreload.instance.GetAudioClip(BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_TITAN_DROP);
        AudioComponent temp = SoundManager.instance.PlaySoundEx(clip,volum,false,false,titan);
        if (temp != null)
        {
            temp.Set3DMaxDistance(range);
        }
    }

}
