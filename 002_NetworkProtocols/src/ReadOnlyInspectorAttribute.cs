using System;

/// <summary>
/// Marks a field shown read-only in the editor's inspector; nothing reads it at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ReadOnlyInspectorAttribute : Attribute
{
}
