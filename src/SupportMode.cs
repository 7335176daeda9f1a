/// <summary>
/// Where support is built, in the order of SlicePanel.GetSupportAreaIndex.
/// </summary>
public enum SupportMode
{
    Everywhere,
    TouchingBuildPlate,
    None,
}
