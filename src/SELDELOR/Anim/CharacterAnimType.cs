/*
 * Animation types for player characters and guards, starting at zero.
 */
using UnityEngine;

namespace SELDELOR.Anim
{
	public enum CharacterAnimType
	{
		PLAYER_ANIM_TYPE_MALE,
		PLAYER_ANIM_TYPE_MALE_SMALL,
		PLAYER_ANIM_TYPE_FEMALE,
		PLAYER_ANIM_TYPE_FEMALE_SKIRT,
		GUARD_ANIM_TYPE_MALE,
	}
}
