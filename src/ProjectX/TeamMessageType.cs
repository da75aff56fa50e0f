namespace ProjectX
{
	/// <summary>
	/// team message type. Used for requests from one player to their team.
	/// </summary>
	public enum TeamMessageType
	{
		/// <summary>
		/// MESSAGE_TOTAL is a count of the types above, not a message. Add new types before it.
		/// </summary>
		MESSAGE_NONE,
		MESSAGE_LOCATION,
		MESSAGE_ENEMY_SPOTTED,
		MESSAGE_FOLLOW,
		MESSAGE_HELP,
		MESSAGE_WATCH,
		MESSAGE_ACK,
		MESSAGE_GOING_TO_ROOM,
		MESSAGE_MEET_IN_ROOM,
		MESSAGE_VIP_TO_ROOM,
		MESSAGE_HOSTILES_IN_ROOM,
		MESSAGE_ENEMY_SPOTTED_IN_ROOM,

		MESSAGE_TOTAL
	};
}
