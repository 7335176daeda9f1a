/// <summary>
/// The tab that SlicePanel.Show opens.
/// </summary>
public static class PrintMode
{
    public const int OneKey = 0;
    public const int Custom = 1;
}
