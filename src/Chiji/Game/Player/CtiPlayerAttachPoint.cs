/*
 * Resolves attach-point indices to bone roots on the owner's entity handler: 0 and 1 are the left
 * and right hand, 2 and 3 the left and right back, 4 and 5 the left and right waist.
 * CtiAbstractPlayer creates it by default with itself as owner.
 */
using Chiji.Game.Entity;
using UnityEngine;

namespace Chiji.Game.Player
{
    public class CtiPlayerAttachPoint : IEntityAttachPoint
    {
        public CtiPlayerAttachPoint(IEntity owner)
        {
            m_master = owner;
        }

        // 武器挂点。
        public Transform GetAttachPoint(int index)
        {
            // A missing owner or handler, or any index outside 0 to 5, yields null.
            if (m_master != null && m_master.entityHandler != null)
            {
                if (index == 0)
                    return m_master.entityHandler.leftHandRoot.transform;
                if (index == 1)
                    return m_master.entityHandler.rightHandRoot.transform;
                if (index == 3)
                    return m_master.entityHandler.rightBackRoot.transform;
                if (index == 2)
                    return m_master.entityHandler.leftBackRoot.transform;
                if (index == 5)
                    return m_master.entityHandler.rightWaistRoot.transform;
                if (index == 4)
                    return m_master.entityHandler.leftWaistRoot.transform;
            }
            return null;
        }

        public IEntity master
        {
            get { return m_master; }
        }

        protected IEntity m_master;
    }
}
