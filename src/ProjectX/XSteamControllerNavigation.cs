/*
 * Turns Steam controller menu-select actions into Unity UI events. UpdateSelectStates samples the
 * MenuSelect1 and MenuSelect2 edges from XSteamController into four flags. SendClicksToSelectable
 * then converts those flags into the event each selectable type expects, using a pointer event
 * rebuilt at most once per frame at the mouse position. GetComponentByTraversal finds the
 * Selectable that owns a raycast hit by walking up the hierarchy.
 */
using SELDELOR.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ProjectX;
using SELDELOR;
using ProjectX.Player;

namespace ProjectX
{
	/// <summary>
	/// Steam controller navigation.  Used to control the emergency menu using a Steam controller.
	/// </summary>
	public class XSteamControllerNavigation : Singleton<XSteamControllerNavigation>
	{
		public static bool debug = false;

		/// <summary>
		/// Edge flags for MenuSelect1 and MenuSelect2, refreshed by UpdateSelectStates from
		/// XSteamController's just-pressed and just-released queries.
		/// </summary>
		bool onSelectDown;
		bool onSelect2Down;
		bool onSelectUp;
		bool onSelect2Up;

		bool onSelect
		{
			get
			{
				return onSelectDown || onSelect2Down || onSelectUp || onSelect2Up;
			}
		}

		UnityEngine.EventSystems.PointerEventData m_pointerData;

		/// <summary>
		/// Rebuilt at most once per Time.time value, so every handler in one frame shares one event
		/// object, with pointerId -1 and the current mouse position.
		/// </summary>
		UnityEngine.EventSystems.PointerEventData PointerData 
		{
			get
			{
				if (pointerDataTime != Time.time || m_pointerData == null)
				{
					m_pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
					m_pointerData.pointerId = -1;
					m_pointerData.position = Input.mousePosition;
					pointerDataTime = Time.time;
				}

				return m_pointerData;
			}
		}

		float pointerDataTime;

		public static XSteamControllerNavigation Create()
		{
			return XSteamControllerNavigation.Instance;
		}

		public static void SetSelected(Selectable selectable)
		{
		}

		public static bool SelectableSelected(Selectable selectable)
		{
			if (XSteamController.ControllerCount > 0)
			{
				if (XSteamController.GetDigitalActionJustPressed("MenuSelect1"))
				{
				}
			}

			return false;
		}

		/// <summary>
		/// Walks from the object up through its parents and returns the first T found, so a hit on
		/// a child graphic finds the enclosing Selectable; returns null when there is none.
		/// </summary>
		T GetComponentByTraversal<T>(GameObject startingObject) where T : class
		{
			while (startingObject != null)
			{
				T t = startingObject.GetComponent<T>();
				if (t != null)
					return t;

				if (startingObject.transform.parent != null)
				{
					startingObject = startingObject.transform.parent.gameObject;
				}
				else
				{
					startingObject = null;
				}
			}

			return null;
		}

		void SendOnClickDown(Button uiButton)
		{
			uiButton.onClick.Invoke();

			if (debug) Debug.Log("Sent OnClick to " + uiButton.gameObject.name);
		}

		void SendOnClickUp(Button uiButton)
		{
		}

		void SendOnRightClickDown(Button uiButton)
		{
		}

		void SendOnRightClickUp(Button uiButton)
		{
		}

		void DoInventoryActions()
		{
			if (XSteamController.GetDigitalActionJustPressed("MenuDropItem"))
			{
				List<RaycastResult> results = new List<RaycastResult>();

				foreach (RaycastResult r in results)
				{
				}
			}
		}

		void UpdateSelectStates()
		{
			onSelectDown = XSteamController.GetDigitalActionJustPressed("MenuSelect1");
			onSelect2Down = XSteamController.GetDigitalActionJustPressed("MenuSelect2");

			onSelectUp = XSteamController.GetDigitalActionJustReleased("MenuSelect1");
			onSelect2Up = XSteamController.GetDigitalActionJustReleased("MenuSelect2");
		}

		void SendClicksToSelectable(Selectable uiSelectable)
		{
			if (uiSelectable)
			{
				// Matches the exact runtime type name, so a subclass of these controls matches no
				// case.
				switch (uiSelectable.GetType().Name)
				{
				case "InputField":
					break;
				case "Button":
					Button buttonSelectable = uiSelectable.gameObject.GetComponent<Button>();
					
					// Down takes precedence over up; only the primary down path invokes onClick.
					if (onSelectDown)
					{
						SendOnClickDown(buttonSelectable);
					}
					else if (onSelectUp)
					{
						SendOnClickUp(buttonSelectable);
					}
					
					if (onSelect2Down)
					{
						SendOnRightClickDown(buttonSelectable);
					}
					else if (onSelect2Up)
					{
						SendOnRightClickUp(buttonSelectable);
					}
					break;
				case "Slider":
					Slider sliderSelectable = uiSelectable.gameObject.GetComponent<Slider>();
					// Sliders, scrollbars and toggles react only to the primary select press.
					if (onSelectDown)
					{
						sliderSelectable.OnPointerDown(PointerData);
					}
					break;
				case "Scrollbar":
					Scrollbar scrollBarSelectable = uiSelectable.gameObject.GetComponent<Scrollbar>();
					if (onSelectDown)
					{
						scrollBarSelectable.OnPointerDown(PointerData);
					}
					break;
				case "Toggle":
					Toggle toggleSelectable = uiSelectable.gameObject.GetComponent<Toggle>();
					if (onSelectDown)
					{
						toggleSelectable.OnPointerClick(PointerData);
					}
					break;
				}
			}
		}

		void UpdateSelectFromPointerPosition()
		{
			List<RaycastResult> results = new List<RaycastResult>();

			if (results.Count > 0)
			{
				// Only the first raycast result is used.
				RaycastResult r = results[0];
				
				Selectable currentSelectable = GetComponentByTraversal<Selectable>(r.gameObject);

				if (currentSelectable)
				{
					if (debug) Debug.Log("Sending clicks to " + currentSelectable.gameObject.name + " of type =" + currentSelectable.GetType().Name);

					SendClicksToSelectable(currentSelectable);
				}
			}
		}

		void Update()
		{
		}
	}
}
