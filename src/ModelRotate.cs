/*
 * Lets the first touch spin a 3D model. When a touch begins, a ray is cast from this object's
 * camera to pick the hit object. Horizontal drags then rotate that object around its Y axis, and
 * lifting the finger releases it.
 */
using UnityEngine;

public class ModelRotate : MonoBehaviour {

	private GameObject obj;
	private Camera cameraObj;

	// Use this for initialization
	void Start () {
		cameraObj= gameObject.GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.touchCount > 0)
		{
			if(Input.GetTouch(0).phase == TouchPhase.Ended){
				ResetTarget();
			}
			if(Input.GetTouch(0).phase == TouchPhase.Began) {
				SetTarget(Input.GetTouch (0).position);
			}
			if(Input.GetTouch(0).phase == TouchPhase.Moved) {
				// Drag pixels are multiplied by -100 and then scaled by frame time in
				// UpdateRotate, so dragging right turns the model the negative way around Y.
				UpdateRotate(Input.GetTouch (0).deltaPosition.x * speedRotatePhone);
			}
		}

	}
	
	private void ResetTarget() {
		obj = null;
	}
	
	private void SetTarget(Vector3 pos) {
		Ray ray = cameraObj.ScreenPointToRay(pos);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit))
		{
			obj = hit.collider.gameObject;
		}
	}

	private float speedRotate = -300;
	private float speedRotatePhone = -100;
	private void UpdateRotate(float rotate) {
		if (obj != null) {
			obj.transform.Rotate(new  Vector3(0, rotate * Time.deltaTime, 0));
		}
	}
}
