/*
 * Provides the base lifecycle for window-owned UI pieces, a pooled UI event record and an
 * invisible touch catcher. Initialize stores the window, runs the Init hook, and on success
 * registers the component and its localization widgets with the window before calling
 * RegisterListener and OnEndOfInit. Close undoes the listeners and drops the window.
 * UIExceptTouchArea reports touches that land outside its exempt rects, then hides itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Chiji.Gameplay.UI {
	/// <summary>
	/// UICell 基类
	/// </summary>
	public class UICell : UIComponent {
        public virtual void SetCell(object obj){}
        public virtual void OnRecycle(){}
    }

    /// <summary>
    /// UI基类
    /// </summary>
    public class UIComponent : MonoBehaviour { 
        protected UIWindow m_window;
		private PanelType panelType;
		/// <summary>
		/// Each set, even to the same value, registers this component with ReturnPanelContainer for
		/// return-key handling.
		/// </summary>
		public PanelType PanelType {
			get{ 
				return panelType;
			}
			set{ 
				panelType = value;				    
				//返回键功能处理
				ReturnPanelContainer.GetInstance ().AddComonReturn (this);
			}
		}

        protected bool m_isActive;
        public bool IsActive { get { return m_isActive; } }
        protected bool m_isInitialized;

        /// <summary>
        /// 一个frame 中所有 component Initialize 结束后执行，子类需要实现
        /// </summary>
        public void Initialize(UIWindow window) {
            // After a successful call, later calls return here, so the component joins its window
            // only once.
            if (m_isInitialized) {
                return;
            }

            this.m_window = window;
            // activeSelf reads the GameObject's own flag, ignoring inactive parents.
            this.m_isActive = gameObject.activeSelf;

            if (Init()) {
                m_isInitialized = true;
                window.AddChildComponent(this);

                // Passing true includes inactive children; widgets with skip set are neither
                // initialized nor added to the window.
                LocalizationWidget[] localizationWidget = gameObject.GetComponentsInChildren<LocalizationWidget>(true);
                if (localizationWidget != null && localizationWidget.Length > 0)
                {
                    for (int i = 0; i < localizationWidget.Length; i++)
                    {
                        if(!localizationWidget[i].skip)
                        {
                            localizationWidget[i].Initialize(window);
                            this.m_window.AddLocalizationWidget(localizationWidget[i]);
                        }
                    }
                }
                RegisterListener();
                OnEndOfInit();
            }
            else {
                Debug.LogError("Error: Initialize Failed!!!   " + GetType());
                // On failure only this component is destroyed, not its GameObject.
                Close();
                GameObject.Destroy(this);
            }
        }

        protected virtual bool Init() { return true; }
        protected virtual void OnEndOfInit() { }

		protected virtual void RegisterListener() { }
        protected virtual void RemoveListener() { }

        public virtual void OnWindowAppear() { }
        public virtual void OnWindowHide() { }

        public virtual void SetActive(bool isActive) {
            m_isActive = isActive;

			MonoExtension.SetActiveSafely (gameObject, isActive);
        }

        public virtual void Close() {
            RemoveListener();

            this.m_window = null;
        }
    }


    /// <summary>
    /// UIEvent
    /// </summary>
	public class UIEvent : AbstractSmartObj {
        public EventID m_eventId;
		public GameObject m_widget;
		public UnityEngine.EventSystems.PointerEventData m_eventData;
        public object m_extraParam;
		/// <summary>
		/// Every field is reset so a reused instance carries nothing from earlier use.
		/// </summary>
		public override void OnRelease() { m_eventId = EventID.None; m_widget = null; m_extraParam = null; m_eventData = null; }
	}


	public class UIExceptTouchArea : Image {
		public System.Action OnTouched;
		public System.Collections.Generic.List<RectTransform> exceptList = new System.Collections.Generic.List<RectTransform>();

		public override bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			// Only touch input counts: with zero touches, as with mouse-only input, nothing fires.
			if (RectTransformUtility.RectangleContainsScreenPoint (rectTransform, sp, eventCamera) && Input.touchCount > 0) {
				bool ret = true;
				// A point inside any excepted rect cancels the callback; with an empty list every
				// touch inside the area fires it.
				for (int i = 0; i < exceptList.Count; ++i) {
					if (RectTransformUtility.RectangleContainsScreenPoint (exceptList [i], sp, eventCamera)) {
						ret = false;
						break;
					}
				}
				if(ret && OnTouched != null)
				{
					OnTouched ();
					MonoExtension.SetActiveSafely (gameObject, false);
				}
			}
			
			// Always false, so raycasts pass through to the UI beneath.
			return false;
		}

		protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
		{
			// The cleared mesh draws nothing, yet raycast checks still run.
			vh.Clear ();
		}
    }
}
