using System;

/// <summary>
/// Marks a method that the inspector shows as a button.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EditorButtonAttribute : Attribute
{
}
