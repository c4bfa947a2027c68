/*
 * On Start, sets the attached EventSystem's drag threshold, scaling baseTH at basePPI to the
 * screen's DPI.
 */
namespace UnityEngine.UI.Extensions
{
	[RequireComponent (typeof (UnityEngine.EventSystems.EventSystem))]
	[AddComponentMenu("UI/Extensions/DragCorrector")]
	public class DragCorrector : MonoBehaviour {
		
		public int dragTH;
		public int baseTH = 6;
		public int basePPI = 210;
		
		void Start () {
			// Uses integer math, so 420 DPI gives 6*420/210 = 12 pixels, and a Screen.dpi of 0
			// yields 0.
			dragTH = baseTH * (int)Screen.dpi / basePPI;
			UnityEngine.EventSystems.EventSystem standaloneInputModule = this.GetComponent<UnityEngine.EventSystems.EventSystem>();
			 if (standaloneInputModule){
				standaloneInputModule.pixelDragThreshold = dragTH;
			}
		}
	}	
}
