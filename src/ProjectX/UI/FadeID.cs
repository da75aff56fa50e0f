/*
 * Names fade targets; Total, valued three, counts the members before it.
 */
using UnityEngine;

namespace ProjectX.UI
{
	public enum FadeID
	{
		None = 0,
		FadeAll,
		FadeHUD,
		Total
	};
}
