/// <summary>
/// How the print holds to the bed, in the order of SlicePanel.GetAderionIndex.
/// </summary>
public enum PlatformAdhesion
{
    Brim,
    Raft,
    None,
}
