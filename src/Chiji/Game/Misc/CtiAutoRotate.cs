/*
 * Turns the object's Y Euler angle by angularVelocity degrees per second each frame, scaled by
 * Time.deltaTime so speed ignores frame rate.
 */
using UnityEngine;


namespace Chiji.Game.Misc
{
	/// <summary>
	/// 控制对象旋转
	/// </summary>
	public class CtiAutoRotate : MonoBehaviour
	{
		//自动旋转，角速度
		public float angularVelocity = 10f;

		void Update()
		{
			Vector3 rotationVector = this.transform.rotation.eulerAngles;
			rotationVector.y += angularVelocity * Time.deltaTime;
			transform.rotation = Quaternion.Euler(rotationVector);
		}
	};
}
