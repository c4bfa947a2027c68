using UnityEngine;
using Chiji.Util;

namespace com.ootii.Networking
{
    /// <summary>
    /// The part of an actor's animation state that travels in a snapshot word (CtiSnapShotData.param1): the motion
    /// phase, form and parameter of the animator's base layer and the phase and parameter of its upper layer
    /// (the Motion Controller's L0*/L1* animator parameters), and whether the actor stands on the ground.
    /// The owner reads it from its animator (GetAnimatorParam) and packs it (ToInt32); the other clients unpack it
    /// (FromInt32) and apply it to their copy of the actor (SetAnimatorParam).
    /// </summary>
    public class ActorNetworkState
    {
        const int c_phase_bits = 12;
        const int c_form_bits = 4;
        const int c_parameter_bits = 5;
        const int c_upper_phase_bits = 6;
        const int c_upper_parameter_bits = 4;

        /// <summary>Time the state was taken or received.</summary>
        public float Time;

        public int L0MotionPhase;
        public int L0MotionForm;
        public int L0MotionParameter;
        public int L1MotionPhase;
        public int L1MotionParameter;
        public bool IsGrounded = true;

        /// <summary>Takes the state from the animator that the owner's motions drive.</summary>
        public void GetAnimatorParam(Animator animator, bool syncMotionPhase, bool syncActorParams, bool syncAnimatorParams)
        {
            if (animator == null)
            {
                return;
            }
            if (syncMotionPhase)
            {
                L0MotionPhase = animator.GetInteger("L0MotionPhase");
                L0MotionForm = animator.GetInteger("L0MotionForm");
                L0MotionParameter = animator.GetInteger("L0MotionParameter");
            }
            if (syncAnimatorParams)
            {
                L1MotionPhase = animator.GetInteger("L1MotionPhase");
                L1MotionParameter = animator.GetInteger("L1MotionParameter");
            }
            if (syncActorParams)
            {
                IsGrounded = animator.GetBool("IsGrounded");
            }
        }

        /// <summary>Gives the state to a copy of the actor.</summary>
        public void SetAnimatorParam(ActorEntityWrapper wrapper, bool syncMotionPhase, bool syncActorParams, bool syncAnimatorParams)
        {
            Animator animator = wrapper != null ? wrapper.ActorAnimator : null;
            if (animator == null)
            {
                return;
            }
            if (syncMotionPhase)
            {
                animator.SetInteger("L0MotionPhase", L0MotionPhase);
                animator.SetInteger("L0MotionForm", L0MotionForm);
                animator.SetInteger("L0MotionParameter", L0MotionParameter);
            }
            if (syncAnimatorParams)
            {
                animator.SetInteger("L1MotionPhase", L1MotionPhase);
                animator.SetInteger("L1MotionParameter", L1MotionParameter);
            }
            if (syncActorParams)
            {
                animator.SetBool("IsGrounded", IsGrounded);
            }
        }

        public int ToInt32()
        {
            int r = 0;
            int offset = 0;
            BitfieldOp.BitToI32(c_phase_bits, (1 << c_phase_bits) - 1, L0MotionPhase, ref r, ref offset);
            BitfieldOp.BitToI32(c_form_bits, (1 << c_form_bits) - 1, L0MotionForm, ref r, ref offset);
            BitfieldOp.BitToI32(c_parameter_bits, (1 << c_parameter_bits) - 1, L0MotionParameter, ref r, ref offset);
            BitfieldOp.BitToI32(c_upper_phase_bits, (1 << c_upper_phase_bits) - 1, L1MotionPhase, ref r, ref offset);
            BitfieldOp.BitToI32(c_upper_parameter_bits, (1 << c_upper_parameter_bits) - 1, L1MotionParameter, ref r, ref offset);
            BitfieldOp.BitToI32(1, 1, IsGrounded ? 1 : 0, ref r, ref offset);
            return r;
        }

        /// <summary>Unpacks a received state and gives it to the actor's copy.</summary>
        public void FromInt32(int value, ActorEntityWrapper wrapper)
        {
            int offset = 0;
            L0MotionPhase = BitfieldOp.BitFromI32(c_phase_bits, (1 << c_phase_bits) - 1, value, ref offset);
            L0MotionForm = BitfieldOp.BitFromI32(c_form_bits, (1 << c_form_bits) - 1, value, ref offset);
            L0MotionParameter = BitfieldOp.BitFromI32(c_parameter_bits, (1 << c_parameter_bits) - 1, value, ref offset);
            L1MotionPhase = BitfieldOp.BitFromI32(c_upper_phase_bits, (1 << c_upper_phase_bits) - 1, value, ref offset);
            L1MotionParameter = BitfieldOp.BitFromI32(c_upper_parameter_bits, (1 << c_upper_parameter_bits) - 1, value, ref offset);
            IsGrounded = BitfieldOp.BitFromI32(1, 1, value, ref offset) != 0;
            if (wrapper != null)
            {
                SetAnimatorParam(wrapper, wrapper.SyncMotionPhase, wrapper.SyncActorParams, wrapper.SyncAnimatorParams);
            }
        }
    }
}
