/// <summary>
/// The slice presets; LoadProfile reads the element of Configure/slice named after the mode.
/// </summary>
public enum SliceMode
{
    Fast,
    Standard,
    Optimal,
    Custom,
}
