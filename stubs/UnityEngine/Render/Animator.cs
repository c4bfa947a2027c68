// Stand-in for Unity's UnityEngine.Animator and its companions (AnimatorStateInfo, AnimatorTransitionInfo,
// AnimatorCullingMode, RuntimeAnimatorController, AvatarIKGoal, HumanBodyBones). No clips are evaluated: the
// animator keeps its parameters, the state each layer was told to play, with time
// running from Time.time (each state lasts one second of animation).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw, UpperChest = 54, LastBone = 55
    }

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController() { }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;

        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
    }

    public struct AnimatorTransitionInfo
    {
        internal int m_FullPath;
        internal float m_NormalizedTime;

        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public class Animator : Behaviour
    {
        private const float StateLength = 1f;

        private class StateRecord
        {
            public int fullPath;
            public float startTime;
            public float startNormalized;
        }

        private class LayerRecord
        {
            public StateRecord current = new StateRecord();
        }

        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly Dictionary<int, LayerRecord> m_Layers = new Dictionary<int, LayerRecord>();
        private readonly Dictionary<AvatarIKGoal, Vector3> m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>();
        private readonly Dictionary<AvatarIKGoal, Quaternion> m_IKRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        private readonly Dictionary<AvatarIKGoal, float> m_IKPositionWeights = new Dictionary<AvatarIKGoal, float>();
        private readonly Dictionary<AvatarIKGoal, float> m_IKRotationWeights = new Dictionary<AvatarIKGoal, float>();
        private Vector3 m_LookAtPosition;
        private float m_LookAtWeight;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }

        // The animator is ready while it is enabled on an active object.
        public bool isInitialized { get { return isActiveAndEnabled; } }

        // A stable hash of a name: the CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name ?? "");
            for (int i = 0; i < bytes.Length; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        // ---- parameters
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }

        // Moves the parameter toward the value, covering deltaTime / dampTime of the way.
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            m_Floats[id] = dampTime > 0f ? current + (value - current) * Mathf.Clamp01(deltaTime / dampTime) : value;
        }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// No transition consumes a trigger in this stub, so it stays set until ResetTrigger.
        /// </summary>
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        // ---- states
        private LayerRecord Layer(int layer)
        {
            if (layer < 0) layer = 0;
            LayerRecord rec;
            if (!m_Layers.TryGetValue(layer, out rec))
            {
                rec = new LayerRecord();
                m_Layers[layer] = rec;
            }
            return rec;
        }

        private static StateRecord MakeState(string stateName, float normalizedTime)
        {
            var s = new StateRecord();
            s.fullPath = StringToHash(stateName);
            s.startTime = Time.time;
            // The default of negative infinity restarts the state at 0 even if it is already
            // playing, where Unity would keep its current time.
            s.startNormalized = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            return s;
        }

        private static StateRecord MakeState(int stateHash, float normalizedTime)
        {
            var s = new StateRecord();
            s.fullPath = stateHash;
            s.startTime = Time.time;
            s.startNormalized = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            return s;
        }

        private float NormalizedTime(StateRecord s)
        {
            // The animator's current speed scales all the time since the state began, so a change
            // of speed also rescales past progress: after 2 seconds at speed 1, setting speed 0.5
            // drops normalizedTime from 2 to 1.
            return s.startNormalized + (Time.time - s.startTime) * speed / StateLength;
        }

        private AnimatorStateInfo Info(StateRecord s)
        {
            var info = new AnimatorStateInfo();
            if (s == null) return info;
            info.m_FullPath = s.fullPath;
            info.m_NormalizedTime = NormalizedTime(s);
            info.m_Length = StateLength;
            info.m_Speed = 1f;
            return info;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // A layer of -1, the default, plays on layer 0 here, where Unity plays the first state
            // of that name on any layer.
            LayerRecord rec = Layer(layer);
            rec.current = MakeState(stateName, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            LayerRecord rec = Layer(layer);
            rec.current = MakeState(stateNameHash, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // A layer that was never played reports hash 0 and a time counted from time 0, not the
            // controller's default state as in Unity.
            return Info(Layer(layerIndex).current);
        }

        // Blank controllers have no transitions of their own, so no layer is ever between two states.
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return new AnimatorTransitionInfo();
        }

        // ---- bones and IK
        // A bone is the child named after it; a model without that child has all its bones at its root.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // Unity gives null for a bone that is not mapped, but this stub gives the animator's
            // own transform.
            Transform found = FindDeep(transform, humanBoneId.ToString());
            return found != null ? found : transform;
        }

        private static Transform FindDeep(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name) return child;
                Transform deeper = FindDeep(child, name);
                if (deeper != null) return deeper;
            }
            return null;
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPositions[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { Vector3 v; return m_IKPositions.TryGetValue(goal, out v) ? v : transform.position; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { m_IKRotations[goal] = goalRotation; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { Quaternion q; return m_IKRotations.TryGetValue(goal, out q) ? q : transform.rotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_IKPositionWeights[goal] = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { m_IKRotationWeights[goal] = value; }

        public void SetLookAtPosition(Vector3 lookAtPosition) { m_LookAtPosition = lookAtPosition; }

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
        {
            // Only the overall weight is kept, and the body, head, eyes and clamp weights are
            // ignored.
            m_LookAtWeight = weight;
        }
    }
}
