namespace ProjectX.Interactions
{
	/// <summary>
	/// There is no count member. Off is zero, so it is the default value.
	/// </summary>
	public enum ClueType
	{
		Off = 0, // Nothing is known
		Generic, // Something happened
	};
}
