using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lists a type's public static fields of one exact type, keyed by field name, for an inspector
/// dropdown.
/// </summary>
public class InspectorDropdownAttribute : PropertyAttribute
{
	private Type attributeFieldType;
	private Dictionary<string, object> dropdownFields;

	public InspectorDropdownAttribute(Type fieldType, Type typeToGetFieldValues)
	{
		attributeFieldType = fieldType;

		// Fill the list out using reflection on initialisation - ideally would do this using a static method or something to fill it
		// out at edit time, but at the moment it seems to be necessary for it to be filled in in the constructor.
		dropdownFields = typeToGetFieldValues.GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.FieldType == attributeFieldType).ToDictionary(f => f.Name, f => f.GetValue(null));
	}

	/// <summary>
	/// Gets the type of the attribute field.
	/// </summary>
	/// <value>The type of the attribute field.</value>
	public Type AttributeFieldType
	{
		get{ return attributeFieldType; }
	}

	/// <summary>
	/// Gets the dropdown fields.
	/// </summary>
	/// <value>The dropdown fields.</value>
	public Dictionary<string, object> DropdownFields
	{
		get{ return dropdownFields; }
	}
}
