/*
 * Tags a GameObject with an animation category and an optional Avatar, both set in the Inspector.
 */
using UnityEngine;
namespace SELDELOR.Anim
{
    /// <summary>
    /// Members are numbered from 0 in declaration order, so inserting a member changes the
    /// serialized meaning of every later one.
    /// </summary>
    public enum CharacterAnimType
    {
        CHARACTER_ANIM_WAIT,
        CHARACTER_ANIM_DANCE,
        CHARACTER_ANIM_EMOTE,
        CHARACTER_ANIM_COMBAT_EMOTE,
        CHARACTER_ANIM_SPECIAL,
        CHARACTER_ANIM_TELEGUIDED_MOVEMENT,
        CHARACTER_ANIM_ADMIRE,
        CHARACTER_ANIM_SUPER_READY,
        CHARACTER_ANIM_SUPER_START,
        CHARACTER_ANIM_SUPER_PASSIVE,
        CHARACTER_ANIM_SUPER_ATTACK,
        CHARACTER_ANIM_SUPER_END,
        PLAYER_ANIM_TYPE_MALE,
        PLAYER_ANIM_TYPE_MALE_SMALL,
        PLAYER_ANIM_TYPE_FEMALE,
        PLAYER_ANIM_TYPE_FEMALE_SKIRT,
        GUARD_ANIM_TYPE_MALE,
    }

    public class AnimRef : MonoBehaviour
    {
        public CharacterAnimType animType = CharacterAnimType.CHARACTER_ANIM_WAIT;
        public Avatar avatar = null;

		public AnimRef() 
		{

		}
    }
}
