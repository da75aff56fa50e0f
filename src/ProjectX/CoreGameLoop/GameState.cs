/*
 * Lists game-loop states from lobby to scores; TOTAL is eight, one past LobbyChangeMap.
 */
using UnityEngine;

namespace ProjectX.CoreGameLoop
{
	public enum GameState
	{
		LobbyWaiting = 0,
		LobbyCountdownToStart,
		BotCreation,
		GameInProgress,
		GameOver,
		GameShowWinner,
		GameShowScores,
		LobbyChangeMap,
		TOTAL
	};
}
