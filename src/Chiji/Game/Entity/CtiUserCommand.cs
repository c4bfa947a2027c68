/*
 * Carries one player input frame as a pooled object whose fields are CtiCryptValue wrappers, plus
 * a pooled hit record for each shot target. A command's lifetime runs from a pool fetch, through
 * filling its fields, to Release, which calls OnRelease. OnRelease releases every hit record the
 * command owns and empties both lists, so a recycled command starts with empty lists. Clone
 * fetches another command from the same pool and copies every field into it, giving the copy fresh
 * hit records so two commands never share a CtiShootTarget instance.
 */
using System;
using System.Collections.Generic;

namespace Chiji.Game.Entity
{
    /// <summary>
    /// Records one hit on a target; it owns no lists or other objects, so OnRelease has nothing to
    /// undo.
    /// </summary>
    public class CtiShootTarget : AbstractSmartObj
    {
        public CtiCryptValue targetUId;
        public CtiCryptValue hitOffset;
        public CtiCryptValue hitPart;

        public override void OnRelease()
        {
        }
    }

    /// <summary>
    /// 玩家操作指令对象
    /// </summary>
    public class CtiUserCommand : AbstractSmartObj
    {
        /// <summary>
        /// 按键状态掩码
        /// </summary>
        public CtiCryptValue buttonState;
        /// <summary>
        /// 动作
        /// </summary>
        public CtiCryptValue actionButton;
        /// <summary>
        /// 降落伞模式
        /// </summary>
        public CtiCryptValue parachuteMode;
        /// <summary>
        /// 速度
        /// </summary>
        public CtiCryptValue velocity;
        public CtiCryptValue upmoveVelocity;
        /// <summary>
        /// 俯仰角和方位角
        /// </summary>
        public CtiCryptValue viewDir;
        /// <summary>
        /// 朝向四元数
        /// </summary>
        public CtiCryptValue quat;
        /// <summary>
        /// 形体动作状态
        /// </summary>
        public CtiCryptValue motionState;
        /// <summary>
        /// 射击方向
        /// </summary>
        public CtiCryptValue[] shootDir;

        /// <summary>
        /// Owned by this command: each entry is released in OnRelease, so an entry must not also
        /// sit in another command's list, which is why Clone builds new entries.
        /// </summary>
        public System.Collections.Generic.List<CtiShootTarget> targetList = new System.Collections.Generic.List<CtiShootTarget>();
        public CtiCryptValue uid;
        public CtiCryptValue packageUid;
        public CtiCryptValue rid;
        public CtiCryptValue count;
        public CtiCryptValue weaponSlot;
        public CtiCryptValue equipmentSlot;
        public CtiCryptValue typeIndex;
        public CtiCryptValue[] position;
        public CtiCryptValue[] direction;
        public CtiCryptValue spawnSeq;
        public CtiCryptValue vehicleUid;
        public CtiCryptValue vehicleImpactVel;
        /// <summary>
        /// Unlike targetList, these entries are not released, only removed from the list in
        /// OnRelease.
        /// </summary>
        public System.Collections.Generic.List<CtiCryptValue> vehicleHitTargetList = new System.Collections.Generic.List<CtiCryptValue>();
        public CtiCryptValue shootLerpDeltaTime;
        public bool flag;
        public bool isOpenScope;
        public bool unmergable;

        public CtiCryptValue weaponSlotIndex;

        public CtiCryptValue powerLevel;

        public CtiCryptValue explodePos;

        public CtiCryptValue vehicleShootDir;

        /// <summary>
        /// Hit records are released before the clear, since clearing alone would drop them without
        /// passing them through Release. Scalar fields and the arrays are not reset here.
        /// </summary>
        public override void OnRelease()
        {
            for (int i = 0; i < targetList.Count; ++i)
            {
                targetList[i].Release();
            }
            targetList.Clear();
            vehicleHitTargetList.Clear();
        }

        /// <summary>
        /// Returns a separate pooled command; the caller owns it and must release it independently
        /// of this one.
        /// </summary>
        public CtiUserCommand Clone()
        {
            CtiUserCommand cmd = Singleton<SmartReferencePool>.instance.Fetch<CtiUserCommand>(32, 4);
            cmd.buttonState = this.buttonState;
            cmd.actionButton = this.actionButton;
            cmd.parachuteMode = this.parachuteMode;
            cmd.velocity = this.velocity;
            cmd.upmoveVelocity = this.upmoveVelocity;
            cmd.viewDir = this.viewDir;
            cmd.quat = this.quat;
            cmd.motionState = this.motionState;
            // The clone's array is allocated only when it has none, so a recycled command reuses
            // its previous array; when this command's array is null or empty, the clone's array is
            // left as it was.
            if (this.shootDir != null && this.shootDir.Length > 0)
            {
                if (cmd.shootDir == null)
                {
                    cmd.shootDir = new CtiCryptValue[this.shootDir.Length];
                }

                for (int i = 0; i < this.shootDir.Length; ++i)
                {
                    cmd.shootDir[i] = this.shootDir[i];
                }
            }
            cmd.uid = this.uid;
            cmd.packageUid = this.packageUid;
            cmd.rid = this.rid;
            cmd.count = this.count;
            cmd.weaponSlot = this.weaponSlot;
            cmd.equipmentSlot = this.equipmentSlot;
            cmd.typeIndex = this.typeIndex;

            // Same reuse rule as shootDir: allocate only when the clone has no array, then copy
            // element by element.
            if (this.position != null && this.position.Length > 0)
            {
                if (cmd.position == null)
                {
                    cmd.position = new CtiCryptValue[this.position.Length];
                }

                for (int i = 0; i < this.position.Length; ++i)
                {
                    cmd.position[i] = this.position[i];
                }
            }

            // Same reuse rule as shootDir and position.
            if (this.direction != null && this.direction.Length > 0)
            {
                if (cmd.direction == null)
                {
                    cmd.direction = new CtiCryptValue[this.direction.Length];
                }

                for (int i = 0; i < this.direction.Length; ++i)
                {
                    cmd.direction[i] = this.direction[i];
                }
            }

            cmd.spawnSeq = this.spawnSeq;
            // Each hit record is rebuilt in a freshly fetched CtiShootTarget, with its values
            // passed through Int32 conversions, so releasing either command releases only its own
            // records. Entries are appended, relying on OnRelease having emptied the fetched
            // command's list.
            for (int i = 0; i < targetList.Count; ++i)
            {
                CtiShootTarget target = Singleton<SmartReferencePool>.instance.Fetch<CtiShootTarget>(32, 4);
                target.targetUId = (Int32)targetList[i].targetUId;
                target.hitPart = (Int32)targetList[i].hitPart;
                target.hitOffset = (Int32)targetList[i].hitOffset;
                cmd.targetList.Add(target);
            }

            // Elements are added one by one into the clone's own list, so later adds or removals
            // on either list do not affect the other.
            for (int i = 0; i < vehicleHitTargetList.Count; ++i)
            {
                cmd.vehicleHitTargetList.Add(vehicleHitTargetList[i]);
            }
            cmd.flag = flag;
            cmd.isOpenScope = isOpenScope;
            cmd.vehicleUid = this.vehicleUid;
            cmd.vehicleImpactVel = this.vehicleImpactVel; 
            cmd.unmergable = unmergable;
            cmd.shootLerpDeltaTime = this.shootLerpDeltaTime;

            cmd.powerLevel = this.powerLevel;

            cmd.explodePos = this.explodePos;

            cmd.weaponSlotIndex = this.weaponSlotIndex;

            cmd.vehicleShootDir = this.vehicleShootDir;
            return cmd;
        }
    }
}
