/*
 * Map marker for one actor: it keeps the actor reference, labels itself with type and network id,
 * and tints its label and dot by actor type.
 */
using UnityEngine;
using ProjectX.Characters;
using UnityEngine.UI;

namespace ProjectX.Utils.DebugMap
{
	/// <summary>
	/// Displayed for each object which is needed to be shown on the map
	/// </summary>
	public class DM_UIMapActor : MonoBehaviour
	{
		XActor refActor = null;
		
		[SerializeField]
		Text actorName;
		[SerializeField]
		Image actorDot;

		public XActor RefActor
		{
			get
			{
				return refActor;
			}
		}

		/// <summary>
		/// The floor map calls this once, right after instantiating the marker, so RefActor is set
		/// before any drawing; the label is written only here.
		/// </summary>
		internal void SetDataForActor( XActor inActor )
		{
			actorName.text = string.Format( "[{0}]{1}", inActor.GetActorType().ToString(), inActor.netId );
			refActor = inActor;

			UpdateDataForActor();
		}

		private void UpdateDataForActor()
		{
			switch( refActor.GetActorType() )
			{
				// None, Total and unknown types leave the prefab's colours unchanged.
				case XActor.XActorTypes.None:
					break;
				case XActor.XActorTypes.NPC:
					SetCol( Color.white );
					break;
				case XActor.XActorTypes.Guard:
					SetCol( Color.yellow );
					break;
				case XActor.XActorTypes.Player:
					SetCol( Color.green );
					break;
				case XActor.XActorTypes.Bot:
					SetCol( Color.cyan );
					break;
				case XActor.XActorTypes.Total:
					break;
				default:
					break;
			}
		}

		void SetCol( Color newCol )
		{
			if( newCol != actorName.color )
			{
				actorName.color = newCol;
			}
			if( newCol != actorDot.color )
			{
				actorDot.color = newCol;
			}
		}
	}
}
