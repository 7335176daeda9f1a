/// <summary>
/// How the print holds to the bed, in the order of SlicePanel.GetAdhesionIndex.
/// </summary>
public enum PlatformAdhesion
{
    Brim,
    Raft,
    None,
}
