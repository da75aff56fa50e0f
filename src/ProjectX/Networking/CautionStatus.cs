namespace ProjectX.Networking
{
	public enum CautionStatus
	{
		None,
		GuardSleeping,
		GuardChasing,
		GuardArresting,
		GuardWatching,
	}

	/// <summary>
	/// Available modes for random player-spawning positions.
	/// </summary>
	public enum SpawnMode
	{
		/// <summary>
		/// The explicit numbers fix each mode's value, so reordering the members changes nothing.
		/// </summary>
		Random = 0,
		Sequence = 1,
		Furthest = 2,
	}
}
