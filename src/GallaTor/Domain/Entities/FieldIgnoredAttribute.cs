namespace GallaTor.Domain.Entities;

/// <summary>
/// Leaves the property out of the table mapping.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class FieldIgnoredAttribute : Attribute
{
}
