/*
 * Supplies I2 Localization with parameter values that are input binding names. While the component
 * is enabled it sits in LocalizationManager.ParamManagers, so a localized text that asks for a
 * parameter reaches GetParameterValue. That method asks RewiredUtils for the action name stored
 * under "Input/" plus the parameter name. The serialized controller type narrows the lookup to
 * keyboard or mouse; otherwise no controller type is passed. OnDisable takes the component out of
 * the list again.
 */
using UnityEngine;
using I2.Loc;

using ProjectX.Controls;

namespace ProjectX.Localisation
{
    public class KeybindingLocalisationParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public static bool debug = false;

        private enum InputControllerType
        {
            None = 0,
            Keyboard,
            Mouse,
            
            Total
        };

        [Tooltip("Set to specific controller type if this keybinding is only for a specific Rewired controller type.")]
        [SerializeField]
        private InputControllerType inputControllerType;

        private void OnEnable()
        {
            if(debug)
            {
                Debug.LogFormat("KeybindingLocalisationParameters - OnEnable - Name: {0}", name);
            }

            // The Contains check keeps a second OnEnable from adding the same manager twice, so
            // the single Remove in OnDisable is enough to unregister it.
            if(!LocalizationManager.ParamManagers.Contains(this))
            {
                if(debug)
                {
                    Debug.LogFormat("KeybindingLocalisationParameters - OnEnable - Add - Name: {0}", name);
                }

                LocalizationManager.ParamManagers.Add(this);
            }
        }

        private void OnDisable()
        {
            if (debug)
            {
                Debug.LogFormat("KeybindingLocalisationParameters - OnDisable - Name: {0}", name);
            }

            LocalizationManager.ParamManagers.Remove(this);
        }

        public string GetParameterValue(string paramName)
        {
            if(debug)
            {
                Debug.LogFormat("KeybindingLocalisationParameters - GetParameterValue - Name: {0}, Param: {1}, Controller Type: {2}", name, paramName, inputControllerType.ToString());
            }

            // For a parameter "Jump" the key looked up is "Input/Jump". An empty result is turned
            // into null at the end, so callers get null both for a missing binding and for an
            // empty one.
            string actionName = string.Empty;

            // Use the specific controller if it's set, if not try and find one that exists.
            if (inputControllerType == InputControllerType.Keyboard)
            {
                actionName = RewiredUtils.Instance.GetInputActionName("Input/" + paramName, Rewired.ControllerType.Keyboard);
            }
            else if(inputControllerType == InputControllerType.Mouse)
            {
                actionName = RewiredUtils.Instance.GetInputActionName("Input/" + paramName, Rewired.ControllerType.Mouse);
            }
            else
            {
                // None and Total both take this branch and look up the binding without a
                // controller type.
                actionName = RewiredUtils.Instance.GetInputActionName("Input/" + paramName);
            }
            
            if (!string.IsNullOrEmpty(actionName))
            {
                if (debug)
                {
                    Debug.LogFormat("KeybindingLocalisationParameters - GetParameterValue - Input Param - Name: {0}, Param: {1}, Action Name: {2}", name, paramName, actionName);
                }

                return actionName;
            }

            return null;
        }
    }
}
