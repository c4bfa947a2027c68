/*
 * Shows a frame-rate and network ping readout, refreshing the frame rate every half second and the
 * ping every frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Util;
using Chiji.Game;
using Chiji.Network;
namespace Chiji.Gameplay.UI
{
	public class FPSPingWidget : UIComponent
	{
		private enum EWidget
		{
			PingValue = 0,
			FPSValue = 1,
		}

		Text pingText;
		Text fpsText;

		const float updateInterval = 0.5f;

		float accum = 0.0f;
		int frames = 0;
		float curTime;
		public float fpsValue = 0;
		public static int sfFPS = 0;

		protected override bool Init()
		{
			var go = GetComponent<GameObjectInventory>();
			pingText = go.GetComponent<Text>((int)EWidget.PingValue);
			fpsText = go.GetComponent<Text>((int)EWidget.FPSValue);


			return base.Init();
		}
		private void Update(){
			curTime += Time.smoothDeltaTime;
			// Each frame adds its momentary rate scaled by timeScale, and dividing by the frame
			// count averages them; for example, 30 frames at 60 sum to 1800, giving 60.
			accum += Time.timeScale / Time.smoothDeltaTime;
			++frames;

			if (curTime > updateInterval){
				sfFPS = (int)accum / frames;
				fpsText.text = Singleton<Chiji.Gameplay.Utilities.NumericStringManager>.instance.GetNumber(sfFPS);
				// Subtracting instead of zeroing keeps the overshoot, so refresh intervals don't
				// drift.
				curTime -= updateInterval;
				accum = 0;
				frames = 0;
			}

			// Ping is capped at 1000 before display.
			pingText.text = Singleton<Chiji.Gameplay.Utilities.NumericStringManager>.instance.GetNumber(Mathf.Min(CtiBaseNetworkClient<CtiAsyncClient>.instance.ping,1000));

		}
	}
}
