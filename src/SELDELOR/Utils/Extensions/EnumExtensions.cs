using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace SELDELOR.Utils.Extensions
{
	public static class EnumExtensions
	{
		public static bool ContainsFlag(this Enum self, Enum flag)
		{
			// Ensure both enums are of the same type, and if so, convert this enum to a flag
			if (self.GetType() != flag.GetType())
			{
				throw new ArgumentException("HasFlag : Flag is not of the type of Enum");
			}

			long a = Convert.ToInt64(self);
			long b = Convert.ToInt64(flag);

			return (a & (1 << (int)b)) != 0;
		}

		/// <summary>
		/// True when any bit of flag is set, so a multi-bit flag matches on partial overlap. A flag
		/// of 0 is always false.
		/// </summary>
		public static bool IsFlagSet<T>(this T value, T flag) where T : struct
		{
			CheckIsEnum<T>(false);
			// Convert.ToInt64 throws OverflowException for ulong-backed values above
			// long.MaxValue.
			var lValue = Convert.ToInt64(value);
			var lFlag = Convert.ToInt64(flag);
			return (lValue & lFlag) != 0;
		}

		// Sets a flag into a value
		public static T SetFlag<T>(this T self, T flag, bool on)
		   where T : struct // actually struct can't be limited but only inherited
		{
			// Ensure this is limited to enums only
			CheckIsEnum<T>(false);

			// Convert self and flags to a 64bit integer value
			long a = Convert.ToInt64(self);
			long b = Convert.ToInt64(flag);

			// Set your toggle bool to true
			if (on)
			{
				a |= b;
			}
			else
			{
				a &= ~b;
			}

			// Return your enumeration value
			return (T)Enum.ToObject(typeof(T), a);
		}

		public static T SetFlag<T>(this T value, T flags)
			where T : struct
		{
			return SetFlag<T>(value, flags, true);
		}

		public static T ClearFlags<T>(this T value, T flags)
			where T : struct
		{
			return SetFlag<T>(value, flags, false);
		}

		/// <summary>
		/// Requires [Flags] on T. An empty sequence yields the zero value.
		/// </summary>
		public static T CombineFlags<T>(this IEnumerable<T> flags)
			where T : struct
		{
			CheckIsEnum<T>(true);
			long lValue = 0;
			foreach (var f in flags)
			{
				long lFlag = Convert.ToInt64(f);
				lValue |= lFlag;
			}
			return (T)Enum.ToObject(typeof(T), lValue);
		}

		public static string GetDescription<T>(this T value)
			where T : struct
		{
			CheckIsEnum<T>(false);
			// GetName returns null for combined or undeclared values, and then the method returns
			// null.
			string name = Enum.GetName(typeof(T), value);
			if (name != null)
			{
				FieldInfo field = typeof(T).GetField(name);
				if (field != null)
				{
					DescriptionAttribute attr =
						   (DescriptionAttribute)Attribute.GetCustomAttribute(field,
							typeof(DescriptionAttribute));
					if (attr != null)
					{
						return attr.Description;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// T is only constrained to struct, so whether it is an enum is checked at runtime.
		/// </summary>
		private static void CheckIsEnum<T>(bool withFlags)
		{
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException(string.Format("Type '{0}' is not an enum", typeof(T).FullName));
			}
			if (withFlags && !Attribute.IsDefined(typeof(T), typeof(FlagsAttribute)))
			{
				throw new ArgumentException(string.Format("Type '{0}' doesn't have the 'Flags' attribute", typeof(T).FullName));
			}
		}
	}
}
