using UnityEngine;

/// <summary>
/// Inspector marker: the field is shown but can't be edited.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
