/*
 * A finite state machine for the server's game flow. The constructor builds one IGameState object
 * for each playable GameState value, stores them in a dictionary, and currentState picks the
 * active one. UpdateGameState updates the active state, asks it for its successor, and on a change
 * exits the old state and enters the new one. Player connect and disconnect events go to whichever
 * state is active. CleanUp must be called to drop those subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// Values run from LobbyWaiting = 0 upward. Count is not a state; it only sizes the dictionary.
    /// </summary>
    public enum GameState
    {
        LobbyWaiting = 0,
        LobbyCountdownToStart,
        BotCreation,
        GameInProgress,
        GameOver,
        GameShowWinner, // this screen shows who won with some rpg stats about the character
        GameShowScores, // this screen offers some money stats
        LobbyChangeMap,
        Count
    };

    /// <summary>
    /// The game state manager
    /// </summary>
    public class GameStateManager
    {
        public static bool debug = false;

        GameState currentState = GameState.LobbyWaiting;

        /// <summary>
        /// The capacity is preset to Count, which is eight entries.
        /// </summary>
        Dictionary<GameState, IGameState> states = new Dictionary<GameState, IGameState>((int)GameState.Count);

        public GameStateManager()
        {
            if (debug)
            {
                Debug.Log("GameStateManager::Constructor - creating game states.");
            }

            // Without the config manager the constructor returns early. The dictionary stays
            // empty, no state is entered, and no events are registered.
            if (ServerConfigList.ServerConfigManager.Instance == null)
            {
                Debug.LogError("GameStateManager::Constructor - failed to start because ServerConfigManager doesn't exist!");
                return;
            }


            LobbyWaiting lWaiting = new LobbyWaiting();
            states.Add(GameState.LobbyWaiting, lWaiting);

            LobbyCountdownToStart lCountdown = new LobbyCountdownToStart();
            states.Add(GameState.LobbyCountdownToStart, lCountdown);


            BotCreation botCreation = new BotCreation();
            states.Add(GameState.BotCreation, botCreation);


            GameInProgress gInProgress = new GameInProgress();
            states.Add(GameState.GameInProgress, gInProgress);


            GameOver gameOver = new GameOver();
            states.Add(GameState.GameOver, gameOver);

            GameShowWinner gameWinner = new GameShowWinner();
            states.Add(GameState.GameShowWinner, gameWinner);


            GameShowScores gScores = new GameShowScores();
            states.Add(GameState.GameShowScores, gScores);

            ChangingMap cMap = new ChangingMap();
            states.Add(GameState.LobbyChangeMap, cMap);

            if (debug)
            {
                Debug.LogFormat("GameStateManager::Constructor - entering {0} state.", currentState.ToString());
            }

            // The starting state, LobbyWaiting, is entered before the player events are
            // subscribed.
            states[currentState].EnterState();


            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
        }

        public GameState CurrentState
        {
            get
            {
                return currentState;
            }
        }

        /// <summary>
        /// Returns the state object for the current enum value; callers cast it to the concrete
        /// type they need.
        /// </summary>
        public IGameState GetCurrentState
        {
            get
            {
                return states[currentState];
            }
        }
        /// <summary>
        /// Unsubscribes first, then terminates only the active state without calling its ExitState,
        /// then empties the dictionary.
        /// </summary>
        public void CleanUp()
        {
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            states[currentState].Terminate();
            states.Clear();

        }

        /// <summary>
        /// Each call makes at most one transition, and the new state's UpdateState first runs on
        /// the next call. For example, BotCreation with 0 bots moves to GameInProgress on the first
        /// update after it is entered.
        /// </summary>
        public void UpdateGameState(float deltaTime)
        {
            states[currentState].UpdateState(deltaTime);


            GameState nextState = states[currentState].GetNextState();

            if (nextState != currentState)
            {
                if (debug)
                {
                    Debug.LogFormat("GameStateManager::UpdateGameState - changing state from {0} to {1}.", currentState.ToString(), nextState.ToString());
                }

                // change states
                states[currentState].ExitState();

                currentState = nextState;

                states[currentState].EnterState();
            }
        }

        // --------------------------------------------------------------------
        // Forwarding of class calls

        /// <param name="playerID"></param>
        private void PlayerConnected(uint playerID)
        {
            // The event goes to whichever state is active at that moment.
            states[currentState].PlayerConnectedDuringState(playerID);
        }

        private void PlayerDisconnected(uint playerID)
        {
            states[currentState].PlayerDisconnectedDuringState(playerID);
        }
    }
}
