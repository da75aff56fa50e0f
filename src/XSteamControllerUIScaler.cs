/*
 * Switches this object's scale between its scene scale and that scale times scaleFactor, depending
 * on whether a Steam controller is in use.
 */
using UnityEngine;
using ProjectX;
using UnityEngine.UI;

public class XSteamControllerUIScaler : MonoBehaviour
{
	public float scaleFactor = 1f;
	private Vector3 originalScale = new Vector3(1,1,1);
	private Vector3 controllerScale = new Vector3(1,1,1); 

	private bool usingController = false;

    void SetScale()
    {
		if (XSteamController.UsingController)
		{
			this.gameObject.transform.localScale = controllerScale;
			usingController = true;
		}
		else
		{
			this.gameObject.transform.localScale = originalScale;
			usingController = false;
		}
    }

    void Update()
    {
		// Rescales only when controller use changes; for example an original scale of (2,2,2) with
		// scaleFactor 1.5 gives (3,3,3).
		if (usingController != XSteamController.UsingController)
		{
			SetScale();
		}
    }

    private void Start()
    {
		originalScale = this.gameObject.transform.localScale;

		controllerScale = originalScale * scaleFactor;

		SetScale();
    }
}
