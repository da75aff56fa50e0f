/// <summary>
/// A snapshot of a CVar's values, handed to OnValueChanged as the values before the change.
/// </summary>
public class ValueContainer
{
    public int iVal;
    public float fVal;
    public string sVal;

    public ValueContainer(int iVal, float fVal, string sVal)
    {
        this.iVal = iVal;
        this.fVal = fVal;
        this.sVal = sVal;
    }
}
