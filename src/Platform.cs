using System;

/// <summary>
/// The window's drag and drop: the handler set here receives the paths of the files dropped on the
/// window.
/// </summary>
public static class Platform
{
    public static Action<string[]> AcceptFile { get; private set; }

    public static void SetAcceptFile(Action<string[]> handler)
    {
        AcceptFile = handler;
    }
}
