/*
 * Replaces %+action_Name% tokens in text with the controller buttons bound to that action, using
 * XSteamController.GetActionAssignment, then GetKeyboardButton, and finally "[unassigned]".
 */
using SELDELOR.Utils;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ProjectX;
using SELDELOR;
using ProjectX.Player;

namespace ProjectX
{
	/// <summary>
	/// Steam controller mapping.  Used to override substitute text in the select dialogs.
	/// </summary>
	public class XSteamControllerMapping : Singleton<XSteamControllerMapping>
	{
		public static bool debug = false;

		public static string GetKeyboardButton(string actionString)
		{
			return string.Empty;
		}

		public static string SubstituteActions(string original)
		{
			if (original == null) return null;

			string output = original;

			var regex = new Regex(@"\%\+action_[A-Za-z0-9]*\%");

			MatchCollection matchedAuthors = regex.Matches(original);

			foreach (var match in matchedAuthors)
			{
				string r = match.ToString();
				// Substring(9) drops the "%+action_" prefix and TrimEnd removes the closing "%",
				// so "%+action_Jump%" gives "Jump". Names containing underscores do not match the
				// pattern and stay as written.
				string s = r.Substring(9).TrimEnd('%');

				string a = XSteamController.GetActionAssignment(s);
				if (a.Length > 0)
				{
					// Replace swaps every copy of the token at once.
					output = output.Replace(r, a);
				}
				else
				{
					a = GetKeyboardButton(s);
					if (a.Length > 0)
					{
						output = output.Replace(r, a);
					}
					else
					{
						output = output.Replace(r, "[unassigned]");
					}
				}

				if (debug)
					Debug.LogFormat("'{0}' '{1}' '{2}' '{3}'", r, s, a, GetKeyboardButton(s));
			}

			if (debug)
				Debug.LogFormat("'{0}'", output);

			return output;
		}
	}
}
