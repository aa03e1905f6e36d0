using UnityEngine;

/// <summary>
/// Shows a field greyed out in the inspector; its drawer is editor code.
/// </summary>
public class ReadOnly : PropertyAttribute
{
}
