/*
 * Moves a crosshair's four arms outward from their authored positions by a spread factor. Init
 * captures the arm rest positions once, and each scale change multiplies them. Movement methods
 * set or add to mfTargetScale, and a DOTween tween eases it back to the base scale over
 * mfRecoveryTime. Update writes the value to the arms while the state is E_PLAY, and the tween's
 * completion snaps the arms to base and goes idle. SetData must come before any scale call,
 * because spread is read from the weapon.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Chiji.Game.Weapon;
using Chiji.UI;

public class CtiCrosshairView : MonoBehaviour
{
    public UIImage mCenter;
    public UIImage mUp;
    public UIImage mLeft;
    public UIImage mDown;
    public UIImage mRight;

    protected Vector2 mUpPos;
    protected Vector2 mLeftPos;
    protected Vector2 mDownPos;
    protected Vector2 mRightPos;

    private static float mfMinScale = 1.0f;
    private static float mfRecoveryTime = 0.7f;

    private Tweener mTargetTweener;

    private CtiBaseHotWeapon mData;

    private enum E_STATE
    {
        E_PLAY,
        E_IDLE,
    }

    /// <summary>
    /// Makes Init run once, so rest positions are not captured again after the arms have already
    /// been moved by a spread.
    /// </summary>
    private bool bInit = false;
    private float mfTargetScale = 1.0f;
    private float mfBaseScale = 1.0f;
    private E_STATE meState = E_STATE.E_IDLE;

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (bInit == true)
        {
            return;
        }
        bInit = true;
        if (mUp != null)
        {
            mUpPos = mUp.rectTransform.anchoredPosition;
        }
        if (mDown != null)
        {
            mDownPos = mDown.rectTransform.anchoredPosition;
        }
        if (mLeft != null)
        {
            mLeftPos = mLeft.rectTransform.anchoredPosition;
        }
        if (mRight != null)
        {
            mRightPos = mRight.rectTransform.anchoredPosition;
        }        
    }

    /// <summary>
    /// Init runs here too, so rest positions exist even if Awake has not run yet. The base scale is
    /// the weapon's spread at factor 1.
    /// </summary>
    public void SetData(CtiBaseHotWeapon dd)
    {
        Init();
        mData = dd;
        var scale = GetSpreadScale(1.0f);
        SetBaseScale(scale);
    }

    public CtiBaseHotWeapon GetData()
    {
        return mData;
    }

    private void SetCrossfireScale(float fSCale)
    {
        if (mUp != null)
        {
            mUp.rectTransform.anchoredPosition = mUpPos * fSCale;
        }
        if (mDown != null)
        {
            mDown.rectTransform.anchoredPosition = mDownPos * fSCale;
        }
        if (mLeft != null)
        {
            mLeft.rectTransform.anchoredPosition = mLeftPos * fSCale;
        }
        if (mRight != null)
        {
            mRight.rectTransform.anchoredPosition = mRightPos * fSCale;
        }
    }

    /// <summary>
    /// Puts the arms at the factor-1 spread and goes idle, so Update stops writing until the next
    /// scale call.
    /// </summary>
    public void Reset()
    {
        var scale = GetSpreadScale(1.0f);
        SetCrossfireScale(scale);
        meState = E_STATE.E_IDLE;
    }

    public void ShootScale()
    {
        var scale = GetSpreadScale((float)mData.WeaponData.mCrossHairShootCrosshair);
        AddTargetScale(scale);
    }

    public void RunScale()
    {
        var scale = GetSpreadScale((float)mData.WeaponData.mCrossHairRunCrosshair);
        SetTargetScale(scale);
    }

    public void JumpScale()
    {
        var scale = GetSpreadScale((float)mData.WeaponData.mCrossHairJumpCrosshair);
        SetTargetScale(scale);
    }

    public void CrouchScale()
    {
        var scale = GetSpreadScale((float)mData.WeaponData.mCrossHairCrouchCrosshair);
        SetTargetScale(scale);
    }

    public void WalkScale()
    {
        var scale = GetSpreadScale((float)mData.WeaponData.mCrossHairWalkCrosshair);
        SetTargetScale(scale);
    }

    public void ChangeColor(bool bTarget)
    {
        if (bTarget)
        {
            ChangeColor(Color.red);
        }
        else
        {
            ChangeColor(Color.white);
        }
    }

    private void ChangeColor(Color tar)
    {
        if (mCenter != null)
        {
            mCenter.color = tar;
        }
        if (mLeft != null)
        {
            mLeft.color = tar;
        }
        if (mRight != null)
        {
            mRight.color = tar;
        }
        if (mUp != null)
        {
            mUp.color = tar;
        }
        if (mDown != null)
        {
            mDown.color = tar;
        }
    }

    private void SetBaseScale(float fScale)
    {
        mfTargetScale = mfBaseScale = fScale;
        SetCrossfireScale(mfBaseScale);
        meState = E_STATE.E_PLAY;
    }

    /// <summary>
    /// Jumps straight to the given scale, then restarts recovery toward the base scale.
    /// </summary>
    private void SetTargetScale(float fScale)
    {
        mfTargetScale = fScale;
        SetCrossfireScale(mfTargetScale);
        RevertScale(mfBaseScale);
        meState = E_STATE.E_PLAY;
    }

    /// <summary>
    /// Example: a base of 1.0 and a shot spread of 0.4 give 1.4. A second shot before recovery adds
    /// 0.4 to the partly tweened value, and anything past the max-shoot spread is clamped to it. A
    /// new tween back to base then replaces the old one.
    /// </summary>
    private void AddTargetScale(float fScale)
    {
        mfTargetScale += fScale;
        var fMaxScale = GetSpreadScale((float)mData.WeaponData.mCrossHairMaxShootCrosshair);        
        if (mfTargetScale > fMaxScale)
        {
            mfTargetScale = fMaxScale;
        }
        SetCrossfireScale(mfTargetScale);
        RevertScale(mfBaseScale);
        meState = E_STATE.E_PLAY;
    }

    void Update()
    {
        if (meState == E_STATE.E_PLAY)
        {
            SetCrossfireScale(mfTargetScale);
        }
    }

    /// <summary>
    /// Kills any running tween so only one tween writes mfTargetScale. A killed tween does not fire
    /// OnCompleteTween; only a finished one does.
    /// </summary>
    private void RevertScale(float fScale, Ease ee = Ease.InOutSine)
    {
        float fTime = mfRecoveryTime;
        if (mTargetTweener != null)
        {
            mTargetTweener.Kill();            
        }
        mTargetTweener = DOTween.To(() => { return mfTargetScale; }, (float x) => { mfTargetScale = x; }, fScale, fTime).SetEase(ee).OnComplete(OnCompleteTween);
    }

    private void OnCompleteTween()
    {
        meState = E_STATE.E_IDLE;
        mfTargetScale = mfBaseScale;
        SetCrossfireScale(mfBaseScale);
    }

    /// <summary>
    /// Product of the state factor, the data's crosshair spread and the attribute's spread, floored
    /// at mfMinScale. Example: 2 × 0.5 × 1.2 = 1.2, while 1 × 0.5 × 1.2 = 0.6 is raised to 1.
    /// </summary>
    private float GetSpreadScale(float crossHair)
    {
        return Mathf.Max(mfMinScale, crossHair * (float)mData.WeaponData.mCrossHairCrosshairSpread * (float)mData.GetWeaponAttribute().mfSpread);
    }

}
