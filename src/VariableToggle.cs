using UnityEngine;

/// <summary>
/// Shows a field in the inspector only while the named variable holds the given value.
/// </summary>
public class VariableToggle : PropertyAttribute
{
    public string variableName;
    public object value;

    public VariableToggle(string variableName, object value)
    {
        this.variableName = variableName;
        this.value = value;
    }
}
