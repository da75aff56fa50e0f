/*
 * Team slots; UNASSIGNED is zero, and MAX_TEAMS is 5, one past FOUR.
 */
namespace ProjectX
{
	public enum Team
	{
		UNASSIGNED,
		ONE,
		TWO,
		THREE,
		FOUR,
		MAX_TEAMS,
	}
}
