using UnityEngine;
using System.Collections;
using System;

namespace SELDELOR.Utils
{
	public class CommandLine : Singleton<CommandLine>
	{		
		public bool useOverride;
		public string[] overrideCommandLine;

		public static bool bDebug = false;

		protected Arguments CommandLineArgs;

		protected void Awake()
		{
			// Keeps the parsed arguments across scene loads.
			UnityEngine.Object.DontDestroyOnLoad (this);

			// HasParam may already have read the arguments on demand before Awake ran.
			if (CommandLineArgs == null) 
			{
				ReadCommandLine ();
			}
		}

		private void ReadCommandLine()
		{
			// The first element is the program path. With no switch before it, the parser skips
			// it. An override set on the component replaces the program's own arguments.
			string[] arguments = useOverride ? overrideCommandLine : Environment.GetCommandLineArgs();
			
			CommandLineArgs = new Arguments(arguments);

			if (bDebug == true)
			{
				Debug.Log(ToString());
			}
		}

		public bool HasParam(string param)
		{
			if (CommandLineArgs == null)
			{
				Debug.LogErrorFormat("CommandLineArgs is NULL - Param: {0}", param);
				ReadCommandLine();
			}

			// StringDictionary keys are case-insensitive, and a missing key returns null.
			if (CommandLineArgs[param] != null)
				return true;

			return false;
		}

		public string GetParamValue(string param)
		{

			// A switch given with no value reads back as "true". A missing switch gives an empty
			// string.
			if (HasParam(param))
			{ 
				return CommandLineArgs[param];
			}

			return string.Empty;
		}

		public void SetParamValue(string param, string value)
		{
			CommandLineArgs[param] = value;
		}

		public void SetParamsFromString( string spaceSeparatedParams )
		{
			if ( !string.IsNullOrEmpty( spaceSeparatedParams ) )
			{
				string[] splitOfferData = spaceSeparatedParams.Split(' ');

				if ( splitOfferData != null && splitOfferData.Length > 0 )
				{
					// The loop stops one token early so that ++i always has a value to read. A
					// switch in the last position is ignored.
					for  (int i = 0 ; i < splitOfferData.Length - 1 ; ++i )
					{
						string param = splitOfferData[ i ];

						// Contains matches substrings, so "-connect", "+connect" and "connect" all
						// match. Each value overwrites the earlier one.
						if ( param.Contains( "connect" ) )
						{
							++i;
							SetParamValue( "connect", splitOfferData[ i ] );

						} 
						else if ( param.Contains( "map" ) )
						{
							++i;
							SetParamValue( "map", splitOfferData[ i ] );
						} 
						else if ( param.Contains( "password" ) )
						{
							++i;
							SetParamValue( "password", splitOfferData[ i ] );
						}
						else if ( param.Contains( "secpass" ) )
						{
							++i;
							SetParamValue( "secpass", splitOfferData[ i ] );
						}
					}
				}
			}
		}

		public override string ToString()
		{
			string ret = "Command Line Args ...\n";

			int count = 0;
			foreach (System.Collections.DictionaryEntry dicEntry in CommandLineArgs.Parameters)
			{
				count++;
				string key = dicEntry.Key as string;
				// Secret values are masked so the debug log never prints them.
				bool isSecret = key == "password" || key == "secpass";
				ret += string.Format("{0}: {1} = {2}\n", count, dicEntry.Key, isSecret ? "****" : dicEntry.Value);
			}

			return ret;
		}
	}

	public class Arguments
	{
		// Variables
		public System.Collections.Specialized.StringDictionary Parameters;
		
		// Constructor
		public Arguments(string[] Args)
		{
			Parameters = new System.Collections.Specialized.StringDictionary();
			// Splits off a leading -, --, / or +, and splits at '='. A count of 3 keeps later '='
			// signs inside the value, so "--map=a=b" gives ["", "map", "a=b"].
			System.Text.RegularExpressions.Regex Spliter = new System.Text.RegularExpressions.Regex(@"^-{1,2}|^/|=|^\+",
			    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			
			// Strips at most one quote from each end.
			System.Text.RegularExpressions.Regex Remover = new System.Text.RegularExpressions.Regex(@"^['""]?(.*?)['""]?$",
			    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			
			string Parameter = null;
			string[] Parts;
			
			// Valid parameters forms:
			// {-,/,+}param{ ,=}((",')value(",'))
			// Examples: 
			// -param1 value1 --param2 /param3="Test-work" 
			//   /param4=happy +param5 '--=nice=--'
			foreach(string Txt in Args)
			{
				// Look for new parameters (-,/ or +) and a
				// possible enclosed value (=)
				Parts = Spliter.Split(Txt,3);
				
				// A value such as "-5" also starts with a switch character, so it becomes a new
				// parameter named "5".
				switch(Parts.Length)
				{
				    // Found a value (for the last parameter 
				    // found (space separator))
				    case 1:
				        if(Parameter != null)
				        {
				            // The first occurrence of a parameter wins, and later duplicates are
				            // dropped.
				            if(!Parameters.ContainsKey(Parameter)) 
				            {
				                Parts[0] = Remover.Replace(Parts[0], "$1");
				                
				                Parameters.Add(Parameter, Parts[0]);
				            }
				            Parameter = null;
				        }
				        // else Error: no parameter waiting for a value (skipped)
				        break;
				    
				    // Found just a parameter
				    case 2:
				        // The last parameter is still waiting. 
				        // With no value, set it to true.
				        if(Parameter != null)
				        {
				            if(!Parameters.ContainsKey(Parameter)) 
				                Parameters.Add(Parameter, "true");
				        }
				        Parameter = Parts[1];
				        break;
				    
				    // Parameter with enclosed value
				    case 3:
				        // The last parameter is still waiting. 
				        // With no value, set it to true.
				        if(Parameter != null)
				        {
				            if(!Parameters.ContainsKey(Parameter)) 
				                Parameters.Add(Parameter, "true");
				        }
				        
				        Parameter = Parts[1];
				        
				        // Remove possible enclosing characters (",')
				        if(!Parameters.ContainsKey(Parameter))
				        {
				            Parts[2] = Remover.Replace(Parts[2], "$1");
				            Parameters.Add(Parameter, Parts[2]);
				        }
				        
				        Parameter = null;
				        break;
				}
			}
			// In case a parameter is still waiting
			if(Parameter != null)
			{
				if(!Parameters.ContainsKey(Parameter)) 
				    Parameters.Add(Parameter, "true");
			}
		}
		
		public string this [string Param] 
		{
			get 
			{
				return(Parameters[Param]);
			}

			set
			{
				// Unlike the constructor, setting a value replaces an existing one, so the last
				// write wins.
				if (!Parameters.ContainsKey(Param))
				{
					Parameters.Add(Param, value);
				}
				else
				{
					Parameters[Param] = value;
				}
			}
		}
	}
}
