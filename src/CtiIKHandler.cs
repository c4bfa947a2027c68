/*
 * Drives Unity humanoid IK so a character's head, body and hands follow the point its camera view
 * hits. Init must run first, because every IK pass reads the handler, activity, animator and head
 * bone it caches. Each pass first resolves the look point; on layer 0 it then sets the look-at and
 * the right hand's rotation, and on layer 1 it places the left hand on the weapon and rotates it.
 * The layer 1 steps read the forward weight that LookAtTarget left on the layer 0 pass. All
 * weights ease toward their targets over frames instead of jumping.
 */
using UnityEngine;

public class CtiIKHandler : MonoBehaviour {

    /// <summary>
    /// Euler offset in degrees added to each hand's current IK rotation; nothing in this class
    /// assigns it, so it stays zero.
    /// </summary>
    Vector3 m_HandIKOffset;
    Transform m_Head;
        
    /// <summary>
    /// Smoothed weights kept across frames; each pass eases them toward a target with Lerp.
    /// </summary>
    float leftHandRotationWeight;
    float rightHandRotationWeight;
    float m_HandPositionWeight;
    float m_LookAtWeight;
    float m_LookAtBodyWeightAdjustment;
    float m_LookAtForwardWeight;

    float m_LookAtAimBodyWeight = 0.4f;
    float m_LookAtBodyWeight = 0.2f;
    float m_LookAtHeadWeight = 1.0f;
    float m_LookAtEyesWeight = 1.0f;
    /// <summary>
    /// Also passed to SetLookAtWeight as the clamp weight; LookAtTarget uses its reciprocal to
    /// shape the forward weight.
    /// </summary>
    float m_LookAtClampWeight = 0.35f;
    /// <summary>
    /// Lerp factor is speed times deltaTime; for example, 3 * 0.016 ≈ 0.048 closes about 5% of the
    /// remaining gap per frame.
    /// </summary>
    float m_LookAtIKAdjustmentSpeed = 3.0f;
    /// <summary>
    /// Scales every hand IK weight; at zero, the hand steps are skipped.
    /// </summary>
    float m_HandIKWeight = 1.0f;
    float m_HandIKAdjustmentSpeed = 4.0f;

    Animator animator;
    Chiji.Game.Entity.CtiEntityHandler    entityHandler;   
    Chiji.Game.Entity.CtiAbstractActivity activity;


    Vector3 lookPoint;
    RaycastHit[] cachedHits;
    RaycastHit   nearestHit;

    public void Init(Chiji.Game.Entity.CtiEntityHandler handler) 
    {
        entityHandler = handler;
        activity = entityHandler.Master.entityActivity as Chiji.Game.Entity.CtiAbstractActivity;
        animator =  GetComponent<Animator>();
        m_Head = animator.GetBoneTransform(HumanBodyBones.Head);
    }

    void OnAnimatorIK(int layerIndex) {

        // In these states the pass returns before any weight is updated or applied.
        if (entityHandler.IsGrovel || entityHandler.IsSwiming || activity.IsSprint) return;

        if ( entityHandler.Master.entityActivity is Chiji.Game.Entity.CtiAbstractActivity)
        {
            Chiji.Game.Entity.CtiAbstractActivity activity = entityHandler.Master.entityActivity as Chiji.Game.Entity.CtiAbstractActivity;

            lookPoint = CameraUtility.GetHitPoint(entityHandler.Master, Quaternion.LookRotation(activity.viewDir),
                entityHandler.CameraStateType, ECameraCalcType.Rough);
                          
            if (layerIndex == 0)
            {
                LookAtTarget();

                if (m_HandIKWeight > 0f)
                    RotateDominantHand();
            }
            else if (layerIndex == 1)
            {
                if (m_HandIKWeight > 0f)
                {
                    PositionHands();
                    RotateNonDominantHand();
                }
            }
        }
    }

    void LookAtTarget() {
       
        Vector3 targetPosition = lookPoint;
        // Reset each pass, so when not aiming the look and hand weights ease back to zero.
        m_LookAtForwardWeight = 0.0f;

        if (activity.IsAim)
        {
            animator.SetLookAtPosition(targetPosition);

            Vector3 playerRootForward = transform.forward;
            // Both directions are flattened to the horizontal plane, so only yaw affects the dot
            // product.
            Vector3 lookPointOffset = (targetPosition - m_Head.position).normalized;
            lookPointOffset.y = 0.0f;
            playerRootForward.y = 0.0f;
            float dot = Vector3.Dot(transform.forward.normalized, lookPointOffset.normalized);

            // With clamp 0.35, num ≈ 2.857, and the weight is clamp01(num * (dot + 1)): dot -1
            // (target straight behind) gives 0, dot -0.65 gives 1, and anything further forward
            // stays 1.
            float num = 1f / this.m_LookAtClampWeight;
            this.m_LookAtForwardWeight = Mathf.Lerp(0f,1f, Mathf.Clamp01(num * dot + num));
        }
        m_LookAtWeight = Mathf.Lerp(m_LookAtWeight, m_LookAtForwardWeight, m_LookAtIKAdjustmentSpeed * Time.deltaTime);
        // Body weight eases toward the aim value (0.4) or the non-aim value (0.2).
        m_LookAtBodyWeightAdjustment = Mathf.Lerp(m_LookAtBodyWeightAdjustment, !activity.IsAim ? m_LookAtBodyWeight : m_LookAtAimBodyWeight, m_LookAtIKAdjustmentSpeed * Time.deltaTime);
        animator.SetLookAtWeight(m_LookAtWeight,m_LookAtBodyWeightAdjustment,m_LookAtHeadWeight,m_LookAtEyesWeight,m_LookAtClampWeight);
    }

    void RotateDominantHand() {
        float weight = 0f;
        AvatarIKGoal ikGoal = AvatarIKGoal.RightHand;

        if (activity.IsAim) {
            weight = 1f;
            // Aims the hand along the hand-to-look-point direction, then combines that with the
            // animator's inverse root rotation and the hand's current angles.
            Vector3 target = (lookPoint - animator.GetIKPosition(ikGoal)).normalized;
            Vector3 angle = animator.GetIKRotation(ikGoal).eulerAngles;
            angle += m_HandIKOffset;
            animator.SetIKRotation(ikGoal, Quaternion.LookRotation(target) * Quaternion.Inverse(animator.transform.rotation) * Quaternion.Euler(angle));
        }

        // Target is weight times forward weight, so hand rotation fades out when not aiming or
        // when the look point is behind.
        rightHandRotationWeight = Mathf.Lerp(rightHandRotationWeight, weight * m_LookAtForwardWeight, m_HandIKAdjustmentSpeed * Time.deltaTime);
        animator.SetIKRotationWeight(ikGoal, rightHandRotationWeight * m_HandIKWeight);
    }

    void RotateNonDominantHand() {
        float weight = 0f;
        AvatarIKGoal ikGoal = AvatarIKGoal.LeftHand;

        if (activity.IsAim)
        {
            weight = 1f;
            Vector3 target = (lookPoint - animator.GetIKPosition(ikGoal)).normalized;
            Vector3 angle = animator.GetIKRotation(ikGoal).eulerAngles;
            angle += m_HandIKOffset;
            animator.SetIKRotation(ikGoal, Quaternion.LookRotation(target) * Quaternion.Inverse(animator.transform.rotation) * Quaternion.Euler(angle));

        }
        leftHandRotationWeight = Mathf.Lerp(leftHandRotationWeight, weight * m_LookAtForwardWeight, m_HandIKAdjustmentSpeed * Time.deltaTime);
        animator.SetIKRotationWeight(ikGoal, leftHandRotationWeight * m_HandIKWeight);
    }

    void PositionHands() {

        AvatarIKGoal ikGoal = AvatarIKGoal.LeftHand;
        Chiji.Game.Weapon.CtiBaseCombatWeapon currentWeapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();

        if (currentWeapon != null)
        {
            Transform mOtherHandPoint = currentWeapon.GetView().mOtherHandPoint;
            // Without a grip point, the position weight keeps its last value this pass.
            if (mOtherHandPoint == null) return;

            animator.SetIKPosition(ikGoal, mOtherHandPoint.transform.position);
            // The left hand reaches the grip fully only while the forward weight is high.
            m_HandPositionWeight = Mathf.Lerp(m_HandPositionWeight, m_LookAtForwardWeight, m_HandIKAdjustmentSpeed * Time.deltaTime);
            animator.SetIKPositionWeight(ikGoal, m_HandPositionWeight * m_HandIKWeight);
        }
    }
}
