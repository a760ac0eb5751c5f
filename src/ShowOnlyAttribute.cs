using UnityEngine;

/// <summary>
/// Marks a serialized field that the inspector shows read-only: the value is watched while the
/// game runs, never edited by hand. It changes nothing at run time.
/// </summary>
public class ShowOnlyAttribute : PropertyAttribute
{
}
