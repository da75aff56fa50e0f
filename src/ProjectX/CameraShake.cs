/*
 * Adds two-axis Perlin noise to this transform's local position each LateUpdate while a shake is
 * active. ShakeScreen starts or restarts a shake with the inspector defaults or with given values.
 * LateUpdate then scales the noise by a magnitude that fades over the duration and ends the shake
 * once the elapsed time passes it.
 */
using UnityEngine;
using SELDELOR.Utils;

namespace ProjectX
{
	namespace Camera
	{

		public class CameraShake : MonoBehaviour {

			[SerializeField] float defualtMagnitude = 1.0f;
			[SerializeField] float defualtFrequency = 10.0f;
			float magnitude = 1.0f;
			float frequency = 10.0f;
			float duration = 1.0f;

			float shakeTime = 0.0f;
			bool shakeActive = false;

			public void ShakeScreen(float shakeDuration)
			{
				ShakeScreen(shakeDuration, defualtMagnitude, defualtFrequency);
			}

			public void ShakeScreen(float shakeDuration, float shakeMagnitude, float shakeFequency)
			{
				shakeActive = true;
				duration = shakeDuration;
				magnitude = shakeMagnitude;
				frequency = shakeFequency;

				shakeTime = 0.0f;
			}

			Vector2 PerlinShake()
			{

				Vector2 perlin;

				float nFrequency = Time.time * frequency;

				// Each component is noise minus 0.5, so it sits near -0.5 to 0.5. The two
				// components read different lines of the noise field so they move independently,
				// and frequency sets how fast time moves the sample point.
				perlin.x = Mathf.PerlinNoise (nFrequency, 0.0f) - 0.5f;
				perlin.y = Mathf.PerlinNoise (0.0f, nFrequency) - 0.5f;

				return perlin;
			}

			void LateUpdate() 
			{
				if (shakeActive) {

					shakeTime += Time.deltaTime;

					if (shakeTime > duration) {
						shakeTime = duration;
						shakeActive = false;
					}

					// Magnitude fades linearly to zero; e.g. 1.0 over 2 s is 0.5 after 1 s. A
					// duration of 0 goes straight to magnitude 0.
					float nMagnitude = Mathf.Lerp (magnitude, 0.0f, duration > 0.0f ? shakeTime / duration : 1.0f);
					Vector2 perlin = PerlinShake () * nMagnitude;

					Vector3 cameraPos = transform.localPosition;

					cameraPos += transform.right * perlin.x;
					cameraPos += transform.up * perlin.y;

					transform.localPosition = cameraPos;

				} else {
					shakeTime = 0.0f;
				}
			}

		}
	}
}
