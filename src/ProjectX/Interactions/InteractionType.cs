namespace ProjectX.Interactions
{
	/// <summary>
	/// Unique ID's for the different types of interactable possible
	/// </summary>
	public enum InteractionType
	{
		None = 0,              // not an interaction

		//
		// Vignettes
		//
		Vignette_Admire,
		Vignette_Sit,
		Vignette_Toilet,
		Vignette_Urinal,
		Vignette_Drink,
		Vignette_Play_Cards,
		Vignette_Eat,
		Vignette_Lean,
		Vignette_Harmonica,
		Vignette_Sleep,

		//
		// Weapon Pickups
		//
		Weapon_Pickup,

		// NPC Vignettes
		Vignette_Group,
		Vignette_Admire_Group,

		//
		// Player / NPC interactions
		//
		Character_Player,
		Character_NPC,
		/// <summary>
		/// Ragdoll_Corpse is last and no count member follows, so nothing here gives the number of
		/// interaction types.
		/// </summary>
		Ragdoll_Corpse
	};
}
