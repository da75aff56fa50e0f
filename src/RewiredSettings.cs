/*
 * Manages the rebinding of a single Rewired player's controls and saves or loads joystick settings
 * as controllers connect and disconnect. The component survives scene loads, saves or loads
 * per-controller data through Rewired's user data store on connection events, and passes connects
 * and disconnects on to the game's event system. Rebinding is driven by events. An add or remap
 * request stores the target action id, opens a popup and starts Rewired's InputMapper with a
 * context built from the selected controller's map. The mapper's mapped, conflict and stopped
 * callbacks then close or open popups and ask the settings UI to refresh. SetSelectedController
 * should run first, because every map lookup goes through the controller chosen there, for player
 * 0 and the Default category and layout.
 */
using System.Collections.Generic;
using SELDELOR.UI;
using ProjectX.EventSystem;
using UnityEngine;
using Rewired;
using SELDELOR.Utils;

/// <summary>
/// This class is responsible for listening to and processing 
/// the rewired input events fired.
/// </summary>
public class RewiredSettings : SELDELOR.Utils.Singleton<RewiredSettings>
{
    /// <summary>
    /// Static switches, so they apply to every instance and keep their value across scene loads;
    /// each one only gates DebugLog calls and never changes behaviour.
    /// </summary>
    public static bool debug = false;							// Debugging this class   
	/// <summary>
	/// Gates the per-element logging in GetInputActionKeyCode and GetInputActionName, kept apart
	/// from the general flag because those methods may be called often while the UI draws bindings.
	/// </summary>
	public static bool debugGetInputAction = false;				// Debugging the Input for an Action
    /// <summary>
    /// Gates DebugOutputControllerInfo, which is called on joystick selection, connection and
    /// pre-disconnect.
    /// </summary>
    public static bool debugControllerInfo = false;			    // Debug controller info

    // Input Action Map
    public class InputActionMap
    {
        /// <summary>
        /// The Rewired action id, stored as an int cast from the RewiredConsts.Action enum so it
        /// can be passed straight to the map lookups and to the add and remap events.
        /// </summary>
        public int actionId;
        public InputActionMap(int actionId)
        {
            this.actionId = actionId;
        }
    }

    /// <summary>
    /// Copied into inputMapper.options.timeout in Awake, so changing it after Awake has no effect
    /// on the mapper.
    /// </summary>
    [SerializeField]
    [Tooltip("Timeout whilst assigning input (secs).")]
    private float inputAssignmentTimeout = 5.0f;				// Input assignment timeout in seconds
    /// <summary>
    /// Shown while the mapper is listening, for both a new binding and a reassignment; its second
    /// button cancels listening.
    /// </summary>
    [SerializeField]
    [Tooltip("Popup data for the Input Add Assignment popup.")]
    private PopupData inputAddAssignmentPopupData;				// Input add assignment popup data	
    /// <summary>
    /// Shown first when an existing binding is clicked; its three buttons map to remove, reassign
    /// and cancel.
    /// </summary>
    [SerializeField]
    [Tooltip("Popup data for the Input Remap Assignment popup.")]
    private PopupData inputRemapAssignmentPopupData;			// Input remap assignment popup data
    /// <summary>
    /// Shown when the mapper reports a conflict; only its first two buttons are wired, to replace
    /// and add.
    /// </summary>
    [SerializeField]
    [Tooltip("Popup data for the Input Resolve Conflict popup.")]
    private PopupData resolveConflictAssignmentPopupData;		// Input resolve conflict popup data

    // Input categories and layouts
    private const string category = "Default";
    /// <summary>
    /// Together with category these select which controller map GetMap returns, so every read and
    /// edit here affects only the Default category's Default layout.
    /// </summary>
    private const string layout = "Default";

    // Selected controller
    private ControllerType selectedControllerType;
    /// <summary>
    /// The id used with selectedControllerType to find the controller: the first joystick's id for
    /// joysticks, -1 if none was found, and 0 for any other type.
    /// </summary>
    private int selectedControllerId;

    // The list of available control actions
    private Dictionary<string, InputActionMap> controlActionIDs = new Dictionary<string, InputActionMap>() 
    {
        { "inputMoveForward", new InputActionMap ((int)RewiredConsts.Action.MoveForward) },
        { "inputMoveBack", new InputActionMap ((int)RewiredConsts.Action.MoveBack) },
        { "inputMoveRight", new InputActionMap ((int)RewiredConsts.Action.MoveRight) },
        { "inputMoveLeft", new InputActionMap ((int)RewiredConsts.Action.MoveLeft) },
        { "inputSprint", new InputActionMap ((int)RewiredConsts.Action.Sprint) },
        { "inputFastWalk", new InputActionMap ((int)RewiredConsts.Action.Fast_Walk) },
        { "inputAttack", new InputActionMap ((int)RewiredConsts.Action.Attack_Target) },
        { "inputInteract", new InputActionMap ((int)RewiredConsts.Action.Interact) },
        { "inputAbility1", new InputActionMap((int)RewiredConsts.Action.Ability_1) },
        { "inputAbility2", new InputActionMap((int)RewiredConsts.Action.Ability_2) },
        { "inputGameMenu", new InputActionMap((int)RewiredConsts.Action.Menu) },
        { "inputScoreboard", new InputActionMap((int)RewiredConsts.Action.Show_Scoreboard) },
        { "inputFavourTable", new InputActionMap((int)RewiredConsts.Action.Show_Favour) },
        { "inputCloseHints", new InputActionMap((int)RewiredConsts.Action.Close_Hint) },
        { "inputChat", new InputActionMap((int)RewiredConsts.Action.Chat) },
    };

    // The Player
    private Player player
    {
        get
        {
            // The player is looked up again on every access rather than cached, and it is always
            // player 0, so only that player's maps are edited.
            return ReInput.players.GetPlayer(0);
        }
    }

	// The input mapper
	private InputMapper inputMapper = new InputMapper();

    // Selected controller map
    private ControllerMap controllerMap
    {
        get
        {
            // Without a resolved controller there is no map. Callers that enumerate controllerMap
            // directly expect SetSelectedController to have picked a controller that exists.
            if (controller == null)
            {
                return null;
            }
            // Looks the map up again on every read, so after SetSelectedController changes type or
            // id the next access edits the new controller's map.
            return player.controllers.maps.GetMap(controller.type, controller.id, RewiredSettings.category, RewiredSettings.layout);
        }
    }

    // Selected controller
    private Controller controller
    {
        get
        {
            // Resolves through player 0's own controllers, so a joystick that is connected but not
            // assigned to player 0 does not resolve here.
            return player.controllers.GetController(this.selectedControllerType, this.selectedControllerId);
        }
    }

    // Get the input actions
    public Dictionary<string, InputActionMap> ControlActionIDs
    {
        get
        {
            // Returns the live dictionary instance, so entries added or removed by a caller change
            // what every other caller sees.
            return controlActionIDs;
        }
    }

    // Can we change the controls
    public bool canChangeControls
    {
        // Only read by CanChangeControls, which gates the add and remap requests; Awake sets it
        // true and other code may turn it off to block rebinding.
        get;
        set;
    }

    // Is a joystick connected    
    public bool IsJoystickConnected
    {
        get
        {
            // Guards against a missing player or controller collection so the property can be read
            // before Rewired has players, returning false in that case.
            if ( this.player != null && this.player.controllers != null)
            {
                return this.player.controllers.joystickCount > 0;
            }

            return false;
        }
    }

    // Store the current input action
    private InputMapper.InputMappedEventData inputMappedEventData;
    private InputMapper.ConflictFoundEventData conflictFoundEventData;
    /// <summary>
    /// -1 means no action is being edited. It is set by the add and remap requests and reset by
    /// cancel and remove, and the start methods read it to find the action.
    /// </summary>
    private int currentInputActionID = -1;

    // Action element map to replace when remapping buttons
    private ActionElementMap elementMapToReplace;

    // -----------------------------------------------------

    // Awake
    protected void Awake()
    {
        // Awake runs before any other method, so the mapper options and event subscriptions below
        // are in place before the UI can request a rebinding.
        if ( debug )
        {
            DebugLog.Log(this, "Awake");
        }

        // Don't destroy this
        Object.DontDestroyOnLoad(this);
        
        // Register for the joystick connected and disconnected events
        ReInput.ControllerConnectedEvent += JoystickConnected;
        // PreDisconnect fires while the controller is still present, so its data can be saved
        // before it goes; Disconnected only notifies listeners.
        ReInput.ControllerPreDisconnectEvent += JoystickPreDisconnect;
        ReInput.ControllerDisconnectedEvent += JoystickDisconnected;

       	// Register for events
		inputMapper.options.timeout = inputAssignmentTimeout;
        // Mouse movement on X and Y is not taken as an assignment, so only buttons, keys and other
        // axes can be bound while the mapper listens.
        inputMapper.options.ignoreMouseXAxis = true;
        inputMapper.options.ignoreMouseYAxis = true;
		// These three callbacks are the only way the mapper reports back: a binding made, a
		// conflict needing an answer, or listening ended.
		inputMapper.InputMappedEvent += OnInputMapperInputMapped;
        inputMapper.ConflictFoundEvent  += OnInputMapperConflictFound;
		inputMapper.StoppedEvent += OnInputMapperStopped;

        // Register all of the event system callbacks
        Opsive.ThirdPersonController.EventHandler.RegisterEvent<string, int>(Events.GetEventIDString(EventID.AddInputControl), OnAddInputControl);
        // Both requests carry the action name and the Rewired action id. Registration here pairs
        // with UnregisterEvent in OnDestroy using the same id strings and handlers.
        Opsive.ThirdPersonController.EventHandler.RegisterEvent<string, int>(Events.GetEventIDString(EventID.RemapInputControl), OnRemapInputControl);

        // Set that we can change our controls
        canChangeControls = true;
    }

    // On destroy
    protected override void OnDestroy()
    {
        // Unregister the joystick events
        ReInput.ControllerConnectedEvent -= JoystickConnected;
        // Removing the same handler methods detaches this instance from the static Rewired events,
        // which would otherwise keep invoking a destroyed component.
        ReInput.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
        ReInput.ControllerDisconnectedEvent -= JoystickDisconnected;

       	// Unregister for events
		inputMapper.RemoveAllEventListeners();

        // The same generic signature, event id string and method as in Awake are needed for the
        // handler to be removed.
        Opsive.ThirdPersonController.EventHandler.UnregisterEvent<string, int>(Events.GetEventIDString(EventID.AddInputControl), OnAddInputControl);
        Opsive.ThirdPersonController.EventHandler.UnregisterEvent<string, int>(Events.GetEventIDString(EventID.RemapInputControl), OnRemapInputControl);

        // Called last so the singleton base can release its instance after this component's own
        // listeners are gone.
        base.OnDestroy();
    }

    // ---------------------- Public ---------------------

    // Reset the controller maps 
    public void LoadDefaultMaps()
    {
        if (debug)
        {
            DebugLog.Log(this, "LoadDefaultMaps");
        }

        // Each link is checked because the player property may return null before Rewired is
        // ready; in that case nothing is reset.
        if(player != null && player.controllers != null && player.controllers.maps != null)
        {
            // Reloads the defaults for all three controller types of player 0, dropping any edits
            // made through the mapper; the maps are not saved here.
            player.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Joystick);
            player.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Keyboard);
            player.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Mouse);
        }
    }

    // ---------------------- Controls ---------------------

    // Check if we can change controls
    private bool CanChangeControls()
    {
        // A method wrapper around canChangeControls, used as the single check at the start of the
        // add and remap handlers.
        return canChangeControls;
    }

    // Get the input action identifier name from the current control map
    private string GetInputActionIdentifierName(int actionId, AxisRange actionRange)
    {
        string name = string.Empty;
        // Takes the first element map whose ShowInField accepts the given range, so with a
        // positive and a negative binding on one axis action, the range picks which name is
        // returned.
        foreach (ActionElementMap elementMap in controllerMap.ElementMapsWithAction(actionId))
        {
            if ( debug )
            {
                DebugLog.Log(this, string.Format("GetInputActionIdentifierName - Action ID: {0}, Axis Range: {1}, Element Id Name: {2}", 
                    actionId, elementMap.axisRange, elementMap.elementIdentifierName));
            }

            // If we can show it in a field
            if (elementMap.ShowInField(actionRange))
            {
				name = elementMap.elementIdentifierName;
	
                if ( debug )
                {
                    DebugLog.Log(this, string.Format("GetInputActionIdentifierName - Found - Action ID: {0}, Name: {1}", actionId, name));
                }

				break;
			}		
        }

        // Returns an empty string when no element map matches the range or the action has no
        // binding on the selected controller.
        return name;
    }

    // Get the key code of the input action
    public KeyCode GetInputActionKeyCode(int actionId)
    {
		KeyCode keyCode = KeyCode.None;

		// Only the first element map bound to the action is used, so an action bound to two keys
		// reports only the first one.
		foreach(ActionElementMap elementMap in controllerMap.ElementMapsWithAction(actionId)) 
		{
            if ( debugGetInputAction )
            {
                DebugLog.Log(this, string.Format("GetInputActionKeyCode - Controller Map: {0}, Action ID: {1}, Element Id Name: {2}, Element Identifier Id: {3}, Element Index: {4}", 
                    controllerMap.hardwareGuid.ToString(), actionId, elementMap.elementIdentifierName, elementMap.elementIdentifierId, elementMap.elementIndex));
            }

            // keyCode is a Unity KeyCode, meaningful for keyboard elements; for other element
            // types whatever the map holds is returned.
            keyCode = elementMap.keyCode;

            if ( debugGetInputAction )
            {
                DebugLog.Log(this, string.Format("GetInputActionKeyCode - Found - Action ID: {0}, Key Code: {1}", actionId, keyCode));
            }

            break;
		}

        // KeyCode.None when the action has no element map on the selected controller.
        return keyCode;
    }

    // Get the name of the input action
    public string GetInputActionName(int actionId)
    {
		string name = string.Empty;

		// Like GetInputActionKeyCode, only the first element map counts, and the axis range is not
		// checked, unlike GetInputActionIdentifierName.
		foreach(ActionElementMap elementMap in controllerMap.ElementMapsWithAction(actionId)) 
		{
            if ( debugGetInputAction )
            {
                DebugLog.Log(this, string.Format("GetInputActionName - Controller Map: {0}, Action ID: {1}, Element Id Name: {2}, Element Identifier Id: {3}, Element Index: {4}", 
                    controllerMap.hardwareGuid.ToString(), actionId, elementMap.elementIdentifierName, elementMap.elementIdentifierId, elementMap.elementIndex));
            }

            name = elementMap.elementIdentifierName;

            if ( debugGetInputAction )
            {
                DebugLog.Log(this, string.Format("GetInputActionName - Found - Action ID: {0}, Name: {1}", actionId, elementMap.elementIdentifierName));
            }

			break;
		}

        // Empty when the action has no binding on the selected controller map.
        return name;
    }

    // Set the selected controller
    public bool SetSelectedController(ControllerType controllerType)
    {
        if (debug)
        {
            DebugLog.Log(this, string.Format("SetSelectedController - Controller Type: {0}", controllerType));
        }

        // Is this a joystick type
        if (controllerType == ControllerType.Joystick && !this.IsJoystickConnected )
        {
            // A joystick request with none connected returns false and leaves the current type and
            // id untouched.
            return false;
        }

        // The result is true if either the type or the resolved id differs. For example, moving
        // from Keyboard with id 0 to Joystick with a first joystick of id 3 returns true, while
        // asking for Keyboard again returns false.
        bool changed = false;

        // Changed controller types
        if (controllerType != this.selectedControllerType)
        {
            // The type is stored before the id is resolved, because the branch below reads
            // selectedControllerType.
            this.selectedControllerType = controllerType;
            changed = true;
        }

        // Save the Id
        int oldId = this.selectedControllerId;

        // Get controller id
        if (this.selectedControllerType == ControllerType.Joystick)
        {
            // The first joystick in player 0's list is always chosen; other joysticks cannot be
            // selected through this method.
            if (this.player.controllers.joystickCount > 0)
            {
                this.selectedControllerId = this.player.controllers.Joysticks[0].id;
                DebugOutputControllerInfo(0);
            }
            else
            {
                if( debug )
                {
                   DebugLog.Log(this, "SetSelectedController - No Controllers!");
                }

                // -1 matches no controller, so controller and controllerMap resolve to null until
                // a joystick is selected again.
                this.selectedControllerId = -1;
            }
        }
        else
        {
            // Keyboard and mouse are taken to have id 0 for player 0.
            this.selectedControllerId = 0;
        }

        // Check for id change
        if (this.selectedControllerId != oldId)
        {
            // With an unchanged type, an id change still counts, e.g. a different joystick
            // becoming first in the list after a reconnect.
            changed = true;
        }

        // True tells the caller the controller map may differ, so bindings shown from it should be
        // read again.
        return changed;
    }

    // When a joystick is reconnected
    void JoystickConnected(ControllerStatusChangedEventArgs args)
    {
        if (debug)
        {
            DebugLog.Log(this, "JoystickConnected");
        }

        // Load controller save data
        if (ReInput.userDataStore != null)
        {
            // Is the joystick assigned to a player?
            if (ReInput.controllers.IsControllerAssigned(args.controllerType, args.controllerId))
            {
                // Load assigned player
                foreach (Player player in ReInput.players.AllPlayers)
                {
                    // Every player holding the controller gets its own saved data loaded, so a
                    // shared controller loads once per player.
                    if (player.controllers.ContainsController(args.controllerType, args.controllerId))
                    {
                        if (debug)
                        {
                            DebugLog.Log(this, string.Format("JoystickConnected - Loading Controller Data - PID: {0}, Name: {1}, Type: {2}, ID: {3}", 
                                player.id, args.name, args.controllerType.ToString(), args.controllerId));
                        }

                        // Loads the data saved for this player and controller, restoring bindings
                        // stored by the pre-disconnect handler or by the store itself.
                        ReInput.userDataStore.LoadControllerData(player.id, args.controllerType, args.controllerId);
                    }
                }
            }
            else
            {
                // An unassigned controller gets the general data for its type and id, with no
                // player attached.
                if (debug)
                {
                    DebugLog.Log(this, string.Format("JoystickConnected - Loading General Controller Data - Name: {0}, Type: {1}, ID: {2}", 
                        args.name, args.controllerType.ToString(), args.controllerId));
                }

                // Load without assigning to a player
                ReInput.userDataStore.LoadControllerData(args.controllerType, args.controllerId);
            }
        }

        // Send out the event
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent<string>(Events.GetEventIDString(EventID.JoystickConnected), args.name);

        // Logs player 0's first joystick, which may be a different joystick from the one just
        // connected.
        DebugOutputControllerInfo(0);
    }

    // Before a joystick is disconnected
    void JoystickPreDisconnect(ControllerStatusChangedEventArgs args)
    {
        if (debug)
        {
            DebugLog.Log(this, "JoystickPreDisconnect");
        }

        // Save controller save data
        if (ReInput.userDataStore != null)
        {
            // Is the joystick assigned to a player?
            if (ReInput.controllers.IsControllerAssigned(args.controllerType, args.controllerId))
            {
                // Save assigned player
                foreach (Player player in ReInput.players.AllPlayers)
                {
                    // Mirrors the loading loop in JoystickConnected so that each player holding
                    // the controller saves its own copy.
                    if (player.controllers.ContainsController(args.controllerType, args.controllerId))
                    {
                        if ( debug )
                        {
                            DebugLog.Log(this, string.Format("JoystickPreDisconnect - Saving Controller Data - PID: {0}, Name: {1}, Type: {2}, ID: {3}", 
                                player.id, args.name, args.controllerType.ToString(), args.controllerId));
                        }

                        // Saving here, before the disconnect completes, lets the next connection
                        // load the same bindings back.
                        ReInput.userDataStore.SaveControllerData(player.id, args.controllerType, args.controllerId);
                    }
                }
            }
            else
            {
                if ( debug )
                {
                    DebugLog.Log(this, string.Format("JoystickPreDisconnect - Saving General Controller Data - Name: {0}, Type: {1}, ID: {2}", 
                        args.name, args.controllerType.ToString(), args.controllerId));
                }

                // Save without assigning to a player
                ReInput.userDataStore.SaveControllerData(args.controllerType, args.controllerId);
            }
        }

        // Logs player 0's first joystick while the leaving one may still be listed.
        DebugOutputControllerInfo(0);
    }

    // When a joystick is disconnected
    void JoystickDisconnected(ControllerStatusChangedEventArgs args)
    {
        if (debug)
        {
            DebugLog.Log(this, "JoystickDisconnected");
        }

        // Send out the event
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent<string>(Events.GetEventIDString(EventID.JoystickDisconnected), args.name);
    }

    // ---------------------- Input Mapper ---------------------

    // When the input mapper has mapped to an input
    private void OnInputMapperInputMapped(InputMapper.InputMappedEventData data)
    {
        // Close all popups
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsIgnoreBack));
        // Two events are sent in this order: the settings UI is first told to ignore the back
        // action, then the listening popup is closed.
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));

        // Kept until OnInputMapperStopped clears it; here it is only read for logging.
        this.inputMappedEventData = data;

        if ( debug && this.inputMappedEventData.actionElementMap != null )
        {
            DebugLog.Log(this, string.Format("OnInputMapperInputMapped - Action ID: {0}, Element ID Name: {1}, Axis Contrib: {2}, Axis Range: {3}", 
                this.inputMappedEventData.actionElementMap.actionId,
                this.inputMappedEventData.actionElementMap.elementIdentifierName,
                this.inputMappedEventData.actionElementMap.axisContribution,
                this.inputMappedEventData.actionElementMap.axisRange));
        }

        // Asks the settings screen to reread the bindings, which now include the new assignment.
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsUpdateControls));
    }

    // When a conflict in input has been found
    private void OnInputMapperConflictFound(InputMapper.ConflictFoundEventData data)
    {
        // Close all popups
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));

        // Stored so the popup button handlers can answer later through ResolveInputMapperConflict;
        // the mapper waits for that answer.
        this.conflictFoundEventData = data;

        if ( debug && this.conflictFoundEventData != null && this.conflictFoundEventData.assignment != null 
            && this.conflictFoundEventData.assignment.elementDisplayName != null )
        {
            DebugLog.Log(this, string.Format("OnInputMapperConflictFound - Conflict Name: {0}", 
                this.conflictFoundEventData.assignment.elementDisplayName));
        }

        // Open resolve conflict popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent<PopupData, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate>(
            Events.GetEventIDString(EventID.SettingsPopupOpen),
			this.resolveConflictAssignmentPopupData,
			OnResolveConflictPopupReplace,
			OnResolveConflictPopupAdd,
            null);
	}

    // When the input mapper has stopped
    private void OnInputMapperStopped(InputMapper.StoppedEventData data)
    {
		if ( debug )
		{
			DebugLog.Log(this, "OnInputMapperStopped");
		}

        // Clearing the stored data makes later conflict responses no-ops, since
        // ResolveInputMapperConflict only calls back when conflict data is held.
        this.inputMappedEventData = null;
        this.conflictFoundEventData = null;
    }

    // Respond to the current input mapper conflict
    private void ResolveInputMapperConflict(InputMapper.ConflictResponse response)
    {
        if (debug)
        {
            DebugLog.Log(this, string.Format("ResolveInputMapperConflict - Response: {0}", response));
        }

        // Guards against a popup button pressed after the mapper has stopped, when no conflict is
        // pending.
        if (this.conflictFoundEventData != null)
        {
            this.conflictFoundEventData.responseCallback(response);
        }
	}

    // Set the add context
    private InputMapper.Context SetInputManagerAddContext(InputAction action, AxisRange actionRange)
    {
        if (debug)
        {
            DebugLog.Log(this, string.Format("SetInputManagerAddContext - Action ID: {0}, Action Range: {1}", 
                action, actionRange.ToString()));
        }

        // Add context: no element map to replace is given, so the mapper creates a new binding for
        // the action on the selected map.
        InputMapper.Context context = new InputMapper.Context
        {
            actionId = action.id,
            actionRange = actionRange,
            controllerMap = this.controllerMap
        };

        return context;
    }

    // Set the replace context
    private InputMapper.Context SetInputManagerReplaceContext(InputAction action, AxisRange actionRange, ActionElementMap elementMap)
    {
        if (debug && elementMap != null)
        {
            DebugLog.Log(this, string.Format("SetInputManagerReplaceContext - Action ID: {0}, Action Range: {1}, Map: {2}", 
                action, actionRange.ToString(), elementMap.elementIdentifierName));
        }

        // Replace context: the given element map is swapped for the captured input; if it is null
        // the mapper has nothing to replace.
        InputMapper.Context context = new InputMapper.Context
        {
            actionId = action.id,
            actionRange = actionRange,
            controllerMap = this.controllerMap,
            actionElementMapToReplace = elementMap
        };

        return context;
    }

    // -------------------- Event Handlers --------------------

    // When an add input control is requested
    private void OnAddInputControl(string actionName, int actionID)
    {
        // Check if we can change controls
        if (!CanChangeControls())
        {
            // Returns before the action id is stored or a popup opened, so a blocked request
            // leaves any current edit untouched.
            return;
        }

        if (debug)
        {
            DebugLog.Log(this, string.Format("OnAddInputControl - Action Name: {0}, Action ID: {1}", actionName, actionID));
        }

        // Remember the mapping id
        this.currentInputActionID = actionID;

		// Open the add controls popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent<PopupData, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate>(
            Events.GetEventIDString(EventID.SettingsPopupOpen),
			this.inputAddAssignmentPopupData,
            null,
			OnInputAssignmentPopupCancel,
            null);

        // Start adding the new control
        StartAddControl();
    }

    // When a remap input control is requested
    private void OnRemapInputControl(string actionName, int actionID)
    {
        // Check if we can change controls
        if (!CanChangeControls())
        {
            // Same gate as for adding; when changes are blocked the remap popup never opens.
            return;
        }

        if ( debug )
        {
            DebugLog.Log(this, string.Format("OnRemapInputControl - Action Name: {0}", actionName));
        }
 
        // Remember the mapping id
        this.currentInputActionID = actionID;

        // Open remap controls popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent<PopupData, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate>(
            Events.GetEventIDString(EventID.SettingsPopupOpen),
			this.inputRemapAssignmentPopupData,
			OnInputRemapAssignmentPopupRemove,	// Remove
			OnInputRemapAssignmentPopupReassign,	//Reassign
			OnInputAssignmentPopupCancel);
    }

    // When input assigment is canceled from the popup
    private void OnInputAssignmentPopupCancel(object output)
   	{
        if (debug)
        {
            DebugLog.Log(this, "OnInputAssignmentPopupCancel");
        }

        // Reset
        this.currentInputActionID = -1;

        // Stop listening for input
        inputMapper.Stop();

        // Close popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));
    }
    
    // When input assignment reassignment clicked
    private void OnInputRemapAssignmentPopupReassign(object output)
    {
        if (debug)
        {
            DebugLog.Log(this, "OnInputRemapAssignmentPopupReassign");
        }

		// Close current popup
		Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));

		// Open input assignment popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent<PopupData, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate>(
            Events.GetEventIDString(EventID.SettingsPopupOpen),
			this.inputAddAssignmentPopupData,
			null,
			OnInputAssignmentPopupCancel,
            null);

        // Runs after the popup swap, reusing the action id stored by OnRemapInputControl.
        StartRemapControl();	
    }

    // When input assignment removal clicked
    private void OnInputRemapAssignmentPopupRemove(object output)
    {
        if (debug)
        {
            DebugLog.Log(this, "OnInputRemapAssignmentPopupRemove");
        }

		// Skips deletion when no action is being edited, e.g. if a cancel already reset the id.
		if (this.currentInputActionID >= 0)
		{
            if ( debug )
            {
                DebugLog.Log(this, string.Format("OnInputRemapAssignmentPopupRemove - Deleting Element Map With Action ID: {0}", this.currentInputActionID)); 
            }

			// Deletes every element map bound to the action on the selected map, not just the
			// first one shown, so an action with two keys loses both.
			controllerMap.DeleteElementMapsWithAction(this.currentInputActionID);
		}

		// Reset
		this.currentInputActionID = -1;

		// Close popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));
        // Sent after closing so the settings screen shows the action as unbound.
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsUpdateControls));
	}

	// When conflict resolution popup replace clicked
	private void OnResolveConflictPopupReplace(object output)
	{
		if ( debug )
		{
			DebugLog.Log(this, "OnResolveConflictPopupReplace");
		}

		// Answers the pending conflict so the new input takes over the conflicting binding; the
		// popup then closes and the controls refresh.
		ResolveInputMapperConflict(InputMapper.ConflictResponse.Replace);

		// Close popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsUpdateControls));
	}

	// When conflict resolution popup add clicked
	private void OnResolveConflictPopupAdd(object output)
	{
		if ( debug )
		{
			DebugLog.Log(this, "OnResolveConflictPopupAdd");
		}

		// Answers the pending conflict so the new input is bound in addition, leaving the
		// conflicting binding in place.
		ResolveInputMapperConflict(InputMapper.ConflictResponse.Add);

		// Close popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsUpdateControls));
	}

	// When conflict resolution popup cancel clicked
	private void OnResolveConflictPopupCancel(object output)
	{
		if ( debug )
		{
			DebugLog.Log(this, "OnResolveConflictPopupCancel");
		}

		// Answers the pending conflict with Cancel, which leaves the bindings unchanged, then
		// closes the popup without a refresh.
		ResolveInputMapperConflict(InputMapper.ConflictResponse.Cancel);

		// Close popup
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsPopupClose));
	}

    // Start adding a new input
    private void StartAddControl()
    {
        if (debug)
        {
            DebugLog.Log(this, string.Format("StartAddControl - Action ID: {0}", currentInputActionID));
        }
        
        // Positive is used when the action has no binding yet. Otherwise the first existing
        // binding's range is copied, so a new key for a negative axis binding also maps to the
        // negative side.
        AxisRange actionRange = AxisRange.Positive;

        // Find the action
        foreach(ActionElementMap elementMap in controllerMap.ElementMapsWithAction(this.currentInputActionID))
        {
            if ( debug )
            {
            	DebugLog.Log(this, string.Format("StartAddControl - Action ID: {0}, Axis Range: {1}, Element Id Name: {2}", 
                    currentInputActionID, elementMap.axisRange, elementMap.elementIdentifierName));
            }
            
            actionRange = elementMap.axisRange;
            
            if ( debug )
            {
                DebugLog.Log(this, string.Format("StartAddControl - Found - Action ID: {0}, Name: {1}", currentInputActionID, elementMap.elementIdentifierName));
            }

            break;
        }

        // Searches all Rewired actions for the stored id; if none matches, the mapper never starts
        // and the add popup stays open until cancelled.
        foreach (InputAction action in ReInput.mapping.Actions)
        {
            if (action.id == this.currentInputActionID)
            {
                if ( debug )
                {
                    DebugLog.Log(this, string.Format("StartAddControl - Found - Action ID: {0}, Action Name: {1}", action.id, action.name));
                }

                // Set up the context
                InputMapper.Context context = SetInputManagerAddContext(action, actionRange);

                // Start the input mapping
                inputMapper.Start(context);

                break;
            } 
        }
    }

    // Start replacing an input
    private void StartRemapControl()
    {
        if (debug)
        {
            DebugLog.Log(this, string.Format("StartRemapControl - Action ID: {0}", currentInputActionID));
        }

        // mapId stays -1 if the action has no binding, in which case GetElementMap gets -1 and the
        // replace context may carry no map.
        AxisRange actionRange = AxisRange.Positive;
        int mapId = -1;

        // Find the action
        foreach(ActionElementMap elementMap in controllerMap.ElementMapsWithAction(this.currentInputActionID))
        {
            if ( debug )
            {
            	DebugLog.Log(this, string.Format("StartRemapControl - Action ID: {0}, Axis Range: {1}, Element Id Name: {2}", 
                    currentInputActionID, elementMap.axisRange, elementMap.elementIdentifierName));
            }

            actionRange = elementMap.axisRange;
            // Only the first binding's id is kept, so with several bindings the first one is the
            // one replaced.
            mapId = elementMap.id;
            
            if ( debug )
            {
                DebugLog.Log(this, string.Format("StartRemapControl - Found - Action ID: {0}, Name: {1}", currentInputActionID, elementMap.elementIdentifierName));
            }

            break;
        }

        foreach (InputAction action in ReInput.mapping.Actions)
        {
            if (action.id == this.currentInputActionID)
            {
                if ( debug )
                {
                    DebugLog.Log(this, string.Format("StartRemapControl - Found - Action ID: {0}, Action Name: {1}", action.id, action.name));
                }
                
                // Looks the element map up again by id on the current selected map rather than
                // keeping the enumerated instance.
                ActionElementMap map = controllerMap.GetElementMap(mapId);

                // Set up the context
                InputMapper.Context context = SetInputManagerReplaceContext(action, actionRange, map);

                // Start the input mapping
                inputMapper.Start(context);

                break;
            } 
        }
    }

    // -------------------- Input Checking --------------------

    // Was a button pressed down?
    public bool GetButtonDown(int actionID)
    {
        // Returns false rather than throwing when player 0 is not available.
        if ( this.player != null )
        {
            return this.player.GetButtonDown(actionID);
        }
        
        return false;
    }

    // Debug joystick
    private void DebugOutputControllerInfo(int controllerNum)
    {
        if (debugControllerInfo)
        {
            // Checks the index against the joystick count so that calls with no joysticks, or an
            // index past the end, log nothing.
            if (this.player != null && this.player.controllers != null && controllerNum < this.player.controllers.Joysticks.Count)
            {
                DebugLog.Log(this, string.Format("[Controller] ID: {0}, Name: {1}, HW Name: {2}, HW ID: {3}, Tag: {4}, Connected: {5}, Map Type: {6}, Enabled: {7}",
                    this.player.controllers.Joysticks[controllerNum].id, 
                    this.player.controllers.Joysticks[controllerNum].name,
                    this.player.controllers.Joysticks[controllerNum].hardwareName,
                    this.player.controllers.Joysticks[controllerNum].hardwareIdentifier,
                    this.player.controllers.Joysticks[controllerNum].tag,
                    this.player.controllers.Joysticks[controllerNum].isConnected,
                    this.player.controllers.Joysticks[controllerNum].mapTypeString,
					this.player.controllers.Joysticks[controllerNum].enabled));
            }          
        }
    }
}
