namespace SELDELOR.UI
{
public enum NetworkMessageHandler
{
		None,
		TopScreen,
		Secondary,

		/**UNUSED, moved to Secondary*/
		Unused,
	
		/// <summary>
		/// GameEnd is 4 because Unused stays; removing Unused would renumber it to 3.
		/// </summary>
		GameEnd,
		Total
}
}
