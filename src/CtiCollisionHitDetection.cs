/*
 * Forwards collision and trigger entries to registered sensors whose layer mask includes the other
 * collider's layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class CtiCollisionHitDetection : MonoBehaviour
{
	List<ICollisionSensor> m_sensors = new List<ICollisionSensor>();

	public void AddSensor(ICollisionSensor sensor)
	{
		if (sensor != null && !m_sensors.Contains(sensor))
		{
			m_sensors.Add(sensor);
		}
	}

	public void RemoveSensor(ICollisionSensor sensor)
	{
		if (sensor != null)
		{
			m_sensors.Remove(sensor);
		}
	}

	void OnCollisionEnter(Collision col)
	{
		Notify(col.collider);
	}

	void OnTriggerEnter(Collider other)
	{
		Notify(other);
	}
	
	public void Notify(Collider col)
	{
		for (int i = 0; i < m_sensors.Count; i++)
		{
			ICollisionSensor sn = m_sensors[i];
			// Example: a collider on layer 8 tests bit 256 of the sensor's mask.
			if (sn != null && (sn.layerMask & (1 << col.gameObject.layer)) != 0)
			{
				sn.OnCollided(col);
			}
		}
	}

}
