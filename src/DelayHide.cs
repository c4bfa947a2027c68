/*
 * Shows its object, then hides it again once the given number of seconds has passed; each Enable
 * call restarts the countdown.
 */
using UnityEngine;

public class DelayHide : MonoBehaviour
{
	public float lastTime;

	private float timer;

	private bool enable;

	private void Start()
	{
	}

	public void Enable(float t)
	{
		base.gameObject.SetActiveSafely(true);
		this.timer = 0f;
		this.lastTime = t;
		this.enable = true;
	}

	private void Update()
	{
		if (!this.enable)
		{
			return;
		}
		this.timer += Time.deltaTime;
		if (this.timer > this.lastTime)
		{
			this.enable = false;
			base.gameObject.SetActiveSafely(false);
		}
	}
}
