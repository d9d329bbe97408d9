/*
 * Draws a bouncing outline sprite around the UI object the event system currently has selected, on
 * its own overlay canvas that survives scene loads. Init must run first: it builds the canvas, the
 * scaler and the cursor image, and until then Update does nothing and the public visibility
 * methods only log a warning. Each frame, Update compares the selection with the tracked object.
 * When they differ it retargets and fires OnCurrentTrackedObjectChanged, and it then positions and
 * sizes the cursor over the target's corners. Visibility comes from the override if set, otherwise
 * from the target being active and every registered suppressor allowing it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FENLEREN.Input
{
	public class ControllerInputCursor : Singleton<ControllerInputCursor>
	{
		public event System.Action<GameObject> OnCurrentTrackedObjectChanged;

		GameObject m_CurrentTrackedObject = null;
		public GameObject CurrentTrackedObject
		{
			get { return m_CurrentTrackedObject; }
		}

		Canvas m_CursorCanvas = null;
		CanvasScaler m_CanvasScaler = null;
		Image m_CursorImage = null;

		GameObject m_Cursor = null;
		RectTransform m_CursorRectTransform = null;
		RectTransform m_TargetRectTransform = null;
		Vector3 m_PosOffset = Vector3.zero;

		/// <summary>
		/// A full bounce lasts this long, so each ping-pong leg takes half of it, 0.625 seconds,
		/// while m_AnimOffset moves between m_OffsetMin and m_OffsetMax.
		/// </summary>
		float m_BounceDuration = 1.25f;
		float m_OffsetMin = 0.6f;
		float m_OffsetMax = 1f;

		EventSystem m_EventSystem = null;

		List<ICursorSuppressor> m_CursorVisibilitySuppressors = null;

		LTDescr m_CursorTween;
		float m_AnimOffset = 0.0f;

		float m_CursorOffset = 0.0f;
		Vector3[] m_WorldCorners = new Vector3[4];

		/// <summary>
		/// Cached count of the suppressor list, refreshed on each add and remove, so the per-frame
		/// loop reads it instead of the list's Count.
		/// </summary>
		int m_SuppressorsLength = 0;
		bool m_Visible = false;
		bool m_OverrideVisibility = false;
		bool m_OverrideVal = false;

		bool m_Init = false;
		public bool Initialized { get { return m_Init; } }


		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		internal void Init(EventSystem evtSystem, Sprite cursorSprite)
		{
			if (cursorSprite == null)
			{
				Debugging.M.LogWarning(
					$"ControllerInputCursor", 
					"Missing cursor sprite!");
			}

			m_CursorVisibilitySuppressors = new List<ICursorSuppressor>();
			m_EventSystem = evtSystem;
			if (m_EventSystem == null)
				m_EventSystem = EventSystem.current;

			m_CursorCanvas = gameObject.AddComponent<Canvas>();
			m_CursorCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
			m_CursorCanvas.overrideSorting = true;
			// A high sorting order keeps the cursor drawn above overlay canvases with lower
			// orders.
			m_CursorCanvas.sortingOrder = 1000;


			m_CanvasScaler = gameObject.GetComponent<CanvasScaler>();
			if (m_CanvasScaler == null)
			{
				m_CanvasScaler = gameObject.AddComponent<CanvasScaler>();
			}
			m_CanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
			m_CanvasScaler.referencePixelsPerUnit = 60.0f;

			// With 60 reference pixels per unit this gives 60 / 100 * 35 = 21, the extra width and
			// height the cursor gets around its target at full bounce.
			m_CursorOffset = (m_CanvasScaler != null) ? ((m_CanvasScaler.referencePixelsPerUnit / 100.0f) * 35.0f) : 50.0f;


			m_Cursor = new GameObject("Cursor");
			m_Cursor.transform.SetParent(transform);

			m_CursorImage = m_Cursor.AddComponent<Image>();
			m_CursorImage.raycastTarget = false;
			m_CursorImage.sprite = cursorSprite;
			m_CursorImage.type = Image.Type.Sliced;

			m_CursorRectTransform = m_Cursor.GetComponent<RectTransform>();
			m_CursorRectTransform.anchoredPosition = Vector2.zero;
			m_CursorRectTransform.anchorMin = m_CursorRectTransform.anchorMax = Vector2.one * 0.5f;
			m_CursorRectTransform.sizeDelta = new Vector2(100, 100);

			_SetVisible(false);

			Debugging.M.Log("ControllerInputCursor", "Init");
			m_Init = true;
		}

		public void UpdateCurrentEventSystem(EventSystem activeEventSystem)
		{
			this.m_EventSystem = activeEventSystem;
		}

		public void OverrideVisibility(bool overrideVisibility, bool val = false)
		{
			if (!m_Init)
			{
				Debugging.M.LogWarning("ControllerInputCursor", "Not initialized!");
				return;
			}

			m_OverrideVisibility = overrideVisibility;
			m_OverrideVal = val;
		}

		public void AddCursorSuppressor(ICursorSuppressor s)
		{
			if (!m_Init)
			{
				Debugging.M.LogWarning("ControllerInputCursor", "Not initialized!");
				return;
			}

			m_CursorVisibilitySuppressors.Add(s);
			m_SuppressorsLength = m_CursorVisibilitySuppressors.Count;
		}

		public void RemoveCursorSuppressor(ICursorSuppressor s)
		{
			if (!m_Init)
			{
				Debugging.M.LogWarning("ControllerInputCursor", "Not initialized!");
				return;
			}

			m_CursorVisibilitySuppressors.Remove(s);
			m_SuppressorsLength = m_CursorVisibilitySuppressors.Count;
		}

		void _SetVisible(bool visible)
		{
			m_CursorImage.enabled = visible;
		}

		void _SetCursorTarget(GameObject newTarget)
		{
			m_CurrentTrackedObject = newTarget;
			m_TargetRectTransform = null;

			if (m_CurrentTrackedObject != null)
			{
				m_TargetRectTransform = m_CurrentTrackedObject.GetComponent<RectTransform>();
			}
			else
			{
				_SetVisible(false);
			}

			// Offsets are recomputed for the new target's pivot before the bounce restarts from
			// the beginning.
			_AdjustCursor();
			_ResetAnimation();

			if (OnCurrentTrackedObjectChanged != null)
				OnCurrentTrackedObjectChanged(m_CurrentTrackedObject);
		}

		void _InitAnimation(float duration)
		{
			m_CursorTween = LeanTween.value(m_Cursor, (float f) => {
				m_AnimOffset = Mathf.Lerp(m_OffsetMin, m_OffsetMax, f);
			}, 0, 1, duration);
			m_CursorTween.setLoopPingPong();
		}

		void _ResetAnimation()
		{
			if (m_CursorTween != null)
			{
				LeanTween.cancel(m_CursorTween.id);
			}

			_InitAnimation(m_BounceDuration / 2.0f);
		}

		void Update()
		{
			if (m_Init && m_EventSystem != null)
			{
				if (m_EventSystem.currentSelectedGameObject == null)
				{
					_SetVisible(false);
				}

				if (m_EventSystem.currentSelectedGameObject != m_CurrentTrackedObject)
				{
					_SetCursorTarget(m_EventSystem.currentSelectedGameObject);
				}

				_UpdateCursor();
			}
		}

		void _AdjustCursor()
		{
			if (m_CurrentTrackedObject == null || m_TargetRectTransform == null)
				return;

			m_PosOffset = Vector3.zero;
			// A pivot at 0 or 1 pushes the cursor outward by half the offset on that axis, 10.5
			// units with the default 21; a centred pivot, or any other value, leaves that axis at
			// 0.
			if (m_TargetRectTransform.pivot.x == 0.0f)
			{
				m_PosOffset.x = -(m_CursorOffset / 2.0f);
			}
			else if (m_TargetRectTransform.pivot.x == 1.0f)
			{
				m_PosOffset.x = (m_CursorOffset / 2.0f);
			}
			if (m_TargetRectTransform.pivot.y == 0.0f)
			{
				m_PosOffset.y = -(m_CursorOffset / 2.0f);
			}
			else if (m_TargetRectTransform.pivot.y == 1.0f)
			{
				m_PosOffset.y = (m_CursorOffset / 2.0f);
			}

			// Matching pivots make the cursor grow from the same edge as the target.
			m_CursorRectTransform.pivot = m_TargetRectTransform.pivot;
		}

		void _UpdateCursor()
		{
			if (m_CurrentTrackedObject != null && m_TargetRectTransform != null)
			{
				// The offset scales with the bounce, so with the defaults it swings between 6.3
				// and 10.5 units from the target's position.
				m_CursorRectTransform.position = m_TargetRectTransform.position + (m_PosOffset * m_AnimOffset);

				m_TargetRectTransform.GetWorldCorners(m_WorldCorners);

				// Width and height come from the target's world corners, bottom-left to
				// bottom-right and bottom-left to top-left, plus 12.6 to 21 units of bounce.
				m_CursorRectTransform.sizeDelta = new Vector2(
					(m_WorldCorners[3].x - m_WorldCorners[0].x) + (m_CursorOffset * m_AnimOffset),
					(m_WorldCorners[1].y - m_WorldCorners[0].y) + (m_CursorOffset * m_AnimOffset));

				if (!m_OverrideVisibility)
				{
					m_Visible = m_CurrentTrackedObject.activeSelf;
					if (m_Visible)
					{
						for (int i = 0; i < m_SuppressorsLength; i++)
						{
							// One suppressor refusing is enough to hide the cursor, and the
							// remaining suppressors are not asked.
							if (!m_CursorVisibilitySuppressors[i].CanShowCursor())
							{
								m_Visible = false;
								break;
							}
						}
					}
				}
				else
				{
					m_Visible = m_OverrideVal;
				}

				_SetVisible(m_Visible);
			}
		}
	}
}
