using UnityEngine;

namespace ProjectX.CoreGameLoop
{
	/// <summary>
	/// Each state gets EnterState first, then UpdateState every tick, with GetNextState choosing
	/// what follows. ExitState runs before leaving. Terminate ends the machine with no further
	/// transition.
	/// </summary>
	public interface IGameState
	{
		// This is a command so it can return void and just initialise state
		void				EnterState			();
		// This is a command so it can return void and just update state
		void				UpdateState			(float deltaTime);
		// This is a query (well it mutates the machine to go to the next state, keep it as a query incase logic changes)
		GameState			GetNextState		();
		// When a player connects during this state this is called for a callback
		void				PlayerConnectedDuringState(uint playerID);
		// When a player disconnects during this state this is called for a callback
		void				PlayerDisconnectedDuringState(uint playerID);
		// This is a command so it can return void and initialise the next state
		void				ExitState			();
		// This is a command to shut down (won't be completing another state change anymore). Returns void
		void				Terminate			();
	};
}
