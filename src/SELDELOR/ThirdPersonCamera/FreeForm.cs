using UnityEngine;
using Rewired;

namespace SELDELOR.ThirdPersonCamera
{
	/// <summary>
	/// Turns the camera it sits on from the look input while cameraEnabled: the mouse axes
	/// ("Mouse X", "Mouse Y") and the joystick look actions, each scaled by its sensitivity. Yaw
	/// and pitch are read back from the camera's rotation each frame, so a rotation set from
	/// outside (a reset, the death camera) is kept. CameraController then places the camera
	/// around its target.
	/// </summary>
	public class FreeForm : MonoBehaviour
	{
		[Tooltip("Turn the camera from the look input.")]
		public bool						cameraEnabled		= true;
		[Tooltip("Keep the pitch between MinPitch and MaxPitch.")]
		public bool						limitPitch			= true;
		public bool						mouseInvertX		= false;
		public bool						mouseInvertY		= false;
		public bool						controllerInvertY	= false;
		[Tooltip("Degrees turned per unit of mouse axis at sensitivity 1.")]
		public float					mouseLookSpeed		= 5.0f;
		[Tooltip("Degrees per second turned at full joystick deflection at sensitivity 1.")]
		public float					controllerLookSpeed	= 120.0f;

		[SerializeField] private float	minPitch			= -60.0f;
		[SerializeField] private float	maxPitch			= 70.0f;

		private Vector2					defaultMouseSensitivity			= Vector2.one;
		private Vector2					defaultControllerSensitivity	= Vector2.one;
		private Vector2					mouseSensitivity				= Vector2.one;
		private Vector2					controllerSensitivity			= Vector2.one;
		private float					mouseSetting					= defaultSetting;
		private float					controllerSetting				= defaultSetting;

		/// <summary>
		/// The settings slider (1 to 100) gives the default sensitivity at this value.
		/// </summary>
		private const float				defaultSetting		= 50.0f;

		public float MinPitch
		{
			get { return minPitch; }
			set { minPitch = value; }
		}

		public float MaxPitch
		{
			get { return maxPitch; }
			set { maxPitch = value; }
		}

		public void UpdateDefaultMouseSensitivity(Vector2 sensitivity)
		{
			defaultMouseSensitivity = sensitivity;
			mouseSensitivity = defaultMouseSensitivity * (mouseSetting / defaultSetting);
		}

		/// <summary>
		/// Scales the default mouse sensitivity by the settings value (1 to 100, 50 = default).
		/// </summary>
		public void UpdateMouseSensitivity(float setting)
		{
			mouseSetting = setting;
			mouseSensitivity = defaultMouseSensitivity * (mouseSetting / defaultSetting);
		}

		public void UpdateDefaultControllerSensitivity(Vector2 sensitivity)
		{
			defaultControllerSensitivity = sensitivity;
			controllerSensitivity = defaultControllerSensitivity * (controllerSetting / defaultSetting);
		}

		/// <summary>
		/// Scales the default controller sensitivity by the settings value (1 to 100, 50 = default).
		/// </summary>
		public void UpdateControllerSensitivity(float setting)
		{
			controllerSetting = setting;
			controllerSensitivity = defaultControllerSensitivity * (controllerSetting / defaultSetting);
		}

		void Update()
		{
			if (!cameraEnabled)
				return;

			float yawInput = Input.GetAxis("Mouse X") * mouseSensitivity.x * mouseLookSpeed;
			float pitchInput = Input.GetAxis("Mouse Y") * mouseSensitivity.y * mouseLookSpeed;
			if (mouseInvertX)
				yawInput = -yawInput;
			if (mouseInvertY)
				pitchInput = -pitchInput;

			if (ReInput.isReady)
			{
				Rewired.Player rwPlayer = ReInput.players.GetPlayer(0);
				if (rwPlayer != null)
				{
					float step = controllerLookSpeed * Time.deltaTime;
					float stickPitch = rwPlayer.GetAxis(RewiredConsts.Action.JoystickLookVertical) * controllerSensitivity.y * step;
					yawInput += rwPlayer.GetAxis(RewiredConsts.Action.JoystickLookHorizontal) * controllerSensitivity.x * step;
					pitchInput += controllerInvertY ? -stickPitch : stickPitch;
				}
			}

			Vector3 euler = transform.localRotation.eulerAngles;
			float pitch = euler.x > 180.0f ? euler.x - 360.0f : euler.x;
			float yaw = euler.y + yawInput;

			// Moving the input up looks up, which is a negative pitch.
			pitch -= pitchInput;
			if (limitPitch)
				pitch = Mathf.Clamp(pitch, minPitch, maxPitch);

			transform.localRotation = Quaternion.Euler(pitch, yaw, 0.0f);
		}
	}
}
