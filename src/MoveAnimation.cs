/*
 * Slides a UI element along one axis at constant speed over a fixed time, and reports through
 * isEnd when it has finished. Init records the starting anchored position. Each Move call stores
 * the current position as the new start and sets a per-second velocity. Update places the element
 * at start plus velocity times elapsed time.
 */
using UnityEngine;

public class MoveAnimation : MonoBehaviour {
	private RectTransform trans;

	private Vector2 deltaPlace;

	private Vector2 resourcePlace;

	private float remainTime;

	private float totalTime;

	public bool isEnd = true;

	public void Init()
	{
		trans = gameObject.GetComponent<RectTransform>();
		resourcePlace = trans.anchoredPosition;
		deltaPlace = Vector2.zero;
	}

	public void MoveRight(float length, float time) {
		if (time <= 0)
			return;
		isEnd = false;
		remainTime = totalTime = time;
		resourcePlace = trans.anchoredPosition;
		// Velocity is in units per second: 30 over 0.12 s gives 250, so after 0.12 s the offset is
		// 30.
		deltaPlace = new Vector2(length / time, 0);
	}

	public void MoveLeft(float length, float time) {
		MoveRight(-length, time);
	}

	public void MoveDown(float length, float time) {
		MoveUp(-length, time);
	}

	public void MoveUp(float length, float time) {
		if (time <= 0)
			return;
		isEnd = false;
		remainTime = totalTime = time;
		resourcePlace = trans.anchoredPosition;
		deltaPlace = new Vector2(0, length / time);
	}

	private bool oscillation = false;
	public void ToggleAnima(bool isRight)
	{
		ToggleAnima(isRight, 30, 0.12f);
	}

	public void ToggleAnima(bool isRight, float length, float time)
	{
		// Repeated requests in the same direction are ignored, so toggling right twice moves only
		// once; the state starts as left.
		if (isRight == oscillation)
			return;
		oscillation = isRight;
		if (isRight)
			MoveRight(length, time);
		else
			MoveLeft(length, time);
	}
	private void Update()
	{

		// Once time runs out, the element is set to the exact end offset, which corrects the
		// overshoot from the last step. Before any move, totalTime is 0, so the element holds its
		// start position.
		if(remainTime <= 0) {
			isEnd = true;
			trans.anchoredPosition = resourcePlace + deltaPlace * totalTime;
		}
        else
        {
            if (totalTime > remainTime)
                isEnd = false;
			else
                isEnd = true;
            
			remainTime -= Time.deltaTime;
			trans.anchoredPosition = resourcePlace + deltaPlace * (totalTime - remainTime);
        }
	}
}
