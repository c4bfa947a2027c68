/*
 * Manages one airdrop smoke effect. Init builds it once and hides it, and Init must run first, or
 * Play and Stop do nothing. Play shows it looping near a point. Stop ends looping and hides it
 * after one particle lifetime.
 */
using UnityEngine;

using Chiji;
using Chiji.Game;

public class CtiAirdropSmoke
{
    private GameObject mSmoke;
    private ParticleSystem mParticle;

    /// <summary>
    /// Stays true until the first Init call, so the prefab is instantiated at most once per
    /// instance.
    /// </summary>
    private bool mbInit = true;

    public CtiAirdropSmoke()
    {
    }

    public void Init()
    {
        if (mbInit)
        {
            mbInit = false;
            mSmoke = GameObject.Instantiate(BattlePrefabPreload.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_AIRDROP_SMOKE));
            mParticle = mSmoke.GetComponentInChildren<ParticleSystem>();
            mSmoke.SetActive(false);
        }
    }

    public void Play(Vector3 pos)
    {
        if (mParticle != null)
        {
            mSmoke.SetActive(true);
            // The smoke is placed at an offset from pos given by SystemUtility.RandomCircle with
            // radius 1, rather than exactly on it.
            mSmoke.transform.position = SystemUtility.RandomCircle(pos, 1f);

            ParticleSystem.MainModule emitter = mParticle.main;
            emitter.loop = true;
            mParticle.Play();
        }
    }

    public void Stop()
    {
        if (mParticle != null && mParticle.isPlaying)
        {
            ParticleSystem.MainModule emitter = mParticle.main;
            emitter.loop = false;
            // With looping off, no new cycle starts, and the hide waits startLifetime.constant
            // seconds so particles already emitted can finish before the object goes inactive.
            Scheduler.Schedule(emitter.startLifetime.constant, DeActive);
        }
    }

    private void DeActive()
    {
        if (mSmoke != null)
        {
            mSmoke.SetActive(false);
        }
    }
}
