using UnityEngine;

/// <summary>
/// Draws buttons that step a field by the values of the named array.
/// </summary>
public class Incrementor : PropertyAttribute
{
    public string arrayName;
    public string label;
    public bool isRotation;

    public Incrementor(string arrayName, string label, bool isRotation)
    {
        this.arrayName = arrayName;
        this.label = label;
        this.isRotation = isRotation;
    }
}
