/*
 * Maps gameplay EventID values to environment event definitions loaded from a serialized asset.
 * Awake fills a dictionary once from the asset's list, keyed by each definition's EventType, and
 * later calls only read that dictionary. GetEnvironmentEventForEventID converts the ID, then looks
 * up the type, so an unmapped ID or an undefined type both end in a logged error and null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectX.EventSystem
{
  public class EnvironmentEventManager : SELDELOR.Utils.Singleton<EnvironmentEventManager>
  {
    [SerializeField]
    private EnvironmentEventDefinitions eventDefinitionsSO = null;

    /// <summary>
    /// Filled only in Awake, with one definition per type; it stays empty when no asset is linked,
    /// so every lookup then returns null.
    /// </summary>
    private Dictionary<EnvironmentEventType, EnvironmentEvent> environmentEvents = new Dictionary<EnvironmentEventType, EnvironmentEvent>();

    protected void Awake()
    {
      // Keeps the manager alive across scene loads so the dictionary built here is kept.
      DontDestroyOnLoad( this );

      if( eventDefinitionsSO != null )
      {
        for( int i = 0; i < eventDefinitionsSO.environmentEvents.Count; ++i )
        {
          EnvironmentEvent toAdd = eventDefinitionsSO.environmentEvents[i];
          // Dictionary.Add throws on a duplicate key, so two definitions sharing an EventType stop
          // the loop and leave later entries unregistered.
          environmentEvents.Add( toAdd.EventType, toAdd );
        }
      }
      else
      {
        Debug.LogErrorFormat( "GameEventManager::Awake - No event definitions SO linked!" );
      }
    }

    public EnvironmentEvent GetEnvironmentEventForEventID( EventID eventID )
    {
      EnvironmentEventType envEventType = ConvertToEnvironmentEventType( eventID );
      // NONE means the conversion already logged an error, so the lookup is skipped rather than
      // logging a second one.
      if( envEventType == EnvironmentEventType.NONE )
      {
        return null;
      }
      return GetEnvironmentEventForType( envEventType );
    }

    public EnvironmentEvent GetEnvironmentEventForType( EnvironmentEventType eventType )
    {
      EnvironmentEvent toReturn;
      if( environmentEvents.TryGetValue( eventType, out toReturn ) == true )
      {
        return toReturn;
      }
      else
      {
        Debug.LogErrorFormat( "GameEventManager::GetEnvironmentEventForType - No EnvironmentEvent defined for {0}.", eventType.ToString() );
      }

      return null;
    }

    public EnvironmentEventType ConvertToEnvironmentEventType( EventID toConvert )
    {

      switch( toConvert )
      {
        case EventID.Idle:
          return EnvironmentEventType.PlayerIdle;

        case EventID.Walking:
          return EnvironmentEventType.PlayerWalking;

        case EventID.FastWalking:
          return EnvironmentEventType.PlayerFastWalking;

        case EventID.Running:
          return EnvironmentEventType.PlayerRunning;
          
        case EventID.NPCWalking:
          return EnvironmentEventType.NPCWalking;

        case EventID.NPCFastWalking:
          return EnvironmentEventType.NPCFastWalking;

        case EventID.NPCRunning:
          return EnvironmentEventType.NPCRunning;

        // PlayerKilled, NPCKilled and PlayerStunned all map to this type, so they resolve to one
        // shared definition.
        case EventID.PlayerKilled:
          return EnvironmentEventType.Kill_NOT_USED;

        case EventID.NPCKilled:
          return EnvironmentEventType.Kill_NOT_USED;

        case EventID.PlayerStunned:
          return EnvironmentEventType.Kill_NOT_USED;

        case EventID.Corpse:
          return EnvironmentEventType.Corpse;

        case EventID.Arrested:
          return EnvironmentEventType.PlayerArrested;
          
        case EventID.PickupWeaponComplete:
          return EnvironmentEventType.PickingUpWeapon;

        case EventID.ClueSearch:
          return EnvironmentEventType.SearchingForClue;

        case EventID.Riposte:
          return EnvironmentEventType.Riposte;

        case EventID.HumiliationStarted:
          return EnvironmentEventType.Humiliating;

        case EventID.StartVignette:
          return EnvironmentEventType.Vignetting;

        // An ID with no case logs here and yields NONE, which GetEnvironmentEventForEventID turns
        // into null.
        default:
          Debug.LogErrorFormat( "GameEventManager::ConvertToEnvironmentEventType - no conversion available for {0}!", toConvert.ToString() );
          return EnvironmentEventType.NONE;
      }
    }

  }
}
