/*
 * Counts loading steps toward a total set by StartCount and broadcasts the clamped fraction after
 * every Next. Once the count is reached, it broadcasts LoadFinished and sends a ready packet to
 * the server.
 */
using Chiji.Gameplay.Utilities;
using UnityEngine;
using Chiji.Network;

public class LoadProgress
{
	private int curIndex = 0;
	private int count = 0;

	public void Next(int step=1)
	{
		curIndex += step;
		float percentage = (float)curIndex/(float)count;
		percentage = Mathf.Clamp01(percentage);
		EventManager.instance.BroadCast<float>(EventID.LoadProgressUpdate,percentage);
		// Every call at or past the total repeats both the finish broadcast and the packet.
		if(curIndex >= count)   
		{
            EventManager.instance.BroadCast(EventID.LoadFinished);

            Packet msg = Packet.Empty((int)ClientProtocol.C2SPingReady);
            CtiAsyncClient.instance.Send(msg);
		}
	}

	public void StartCount(int count)
	{
		this.count = count;
		curIndex = 0;
	}

	public void Clear()
	{
		curIndex = 0;
	}
}
