/*
 * Reports this collider to any CtiCollisionHitDetection it enters, triggering that object's
 * sensors.
 */
using UnityEngine;

public class CtiCollisionHitResponse : MonoBehaviour
{
	Collider m_col;

	void Awake()
	{
		m_col = GetComponent<Collider>();
	}

	void OnTriggerEnter(Collider col)
	{
		CtiCollisionHitDetection detection = col.gameObject.GetComponent<CtiCollisionHitDetection>();
		if (detection != null)
		{
			detection.Notify(m_col);
		}
	}
}
