using System;

public delegate void OnValueChanged(ValueContainer oldValues, CVar cvar);

/// <summary>
/// Flags combine by OR, e.g. Archive | ReadOnly is 3; test each with a bitwise AND.
/// </summary>
[Flags]
public enum CVarFlags
{ 
    /// <summary>Command is none</summary>
    None = 0,
    /// <summary>Should be saved when .archive is called</summary>
    Archive = 1 << 0,
    /// <summary>Can't be changed</summary>
    ReadOnly = 1 << 1,
    /// <summary>Cheats only</summary>
    Cheat = 1 << 2,
    /// <summary>Single Player Only</summary>
    SP_Only = 1 << 3,
    /// <summary>Multi Player Only</summary>
    MP_Only = 1 << 4,
}

/// <summary>
/// A console variable. It registers itself with UConsoleDB when made; its value is read as an int,
/// a float or a string, and every change through SetValue raises CVarValueChanged with the old values
/// unless the caller asks for no notification (as a change handler does when it reverts a bad value).
/// </summary>
public class CVar
{
    public readonly string alias;
    public readonly string description;
    public readonly CVarFlags flags;

    private readonly string defaultValue;

    public int iVal { get; private set; }
    public float fVal { get; private set; }
    public string sVal { get; private set; }

    public event OnValueChanged CVarValueChanged;

    public CVar(string alias, string description, int defaultValue, CVarFlags flags = CVarFlags.None)
    {
        this.alias = alias;
        this.description = description;
        this.flags = flags;
        this.defaultValue = defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Assign(this.defaultValue);
        UConsoleDB.Register(this);
    }

    public string DefaultValue { get { return defaultValue; } }

    public void SetValue(int value, bool notify = true)
    {
        SetValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), notify);
    }

    /// <summary>
    /// Sets the value from text: "2" gives iVal 2 and fVal 2, "0.5" gives fVal 0.5 and iVal 0.
    /// </summary>
    public void SetValue(string value, bool notify = true)
    {
        ValueContainer oldValues = new ValueContainer(iVal, fVal, sVal);
        Assign(value);
        if (notify && CVarValueChanged != null)
            CVarValueChanged(oldValues, this);
    }

    public void Unregister()
    {
        UConsoleDB.Unregister(this);
    }

    private void Assign(string value)
    {
        sVal = value ?? string.Empty;
        float f;
        fVal = float.TryParse(sVal, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : 0f;
        int i;
        iVal = int.TryParse(sVal, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i) ? i : (int)fVal;
    }

    public override string ToString()
    {
        return string.Format("{0} = \"{1}\" (default \"{2}\") - {3}", alias, sVal, defaultValue, description);
    }
}
