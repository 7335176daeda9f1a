using System;

/// <summary>
/// A named, typed setting that a PropertyWidget edits and SliceProfile reads.
/// </summary>
public interface IPropertyItem
{
    int DisplayName { get; }
    bool IsReadOnly { get; }
    Type Type { get; }
    object Value { get; set; }
    event Action ValueChanged;
    object Validate(object value);
}
