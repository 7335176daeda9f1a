using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using IxMilia.Stl;
using UnityEngine;
using Xunit;

// The scene and the engine are one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the player's scene for each test and drives it with typed commands, as the start command
/// does; what the program prints and logs is kept.
/// </summary>
public abstract class Scene : IDisposable
{
    static readonly JsonElement Texts = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "languages.json"))).RootElement;
    protected readonly string Dir = Directory.CreateTempSubdirectory("scene").FullName;
    protected readonly StringWriter Output = new StringWriter(), Log = new StringWriter();
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;

    protected Scene()
    {
        Console.SetOut(Output);
        Console.SetError(Log);
        Player.Build();
        Engine.Frame();
        Engine.Frame();
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Console.SetError(stderr);
        Directory.Delete(Dir, true);
    }

    /// <summary>Runs the lines as the player reads them: commands, and the dialogs' answers.</summary>
    protected void Run(params string[] lines)
    {
        Console.SetIn(new StringReader(string.Join("\n", lines)));
        string line;
        while ((line = Console.In.ReadLine()) != null && !Player.Execute(line))
        {
        }
    }

    protected void Start(string machine = "打印机 S200", string material = "PLA") => Run("click " + machine, "click " + material);

    protected static string Text(int id, int language = 0) =>
        Texts.GetProperty("text").EnumerateArray().First(t => t.GetProperty("id").GetInt32() == id).GetProperty("strings")[language].GetString();

    protected static string Shown(string name) => Engine.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    protected static (string, string) Tip() => (Shown("TipTitle"), Shown("TipContent"));

    protected static (string, string) TipOf(int title, int content, int language = 0) => (Text(title, language), Text(content, language));

    protected static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();

    protected static StlModel[] Models()
    {
        var root = Engine.Find("Models").transform;
        return Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).GetComponent<StlModel>()).ToArray();
    }

    protected string Screen()
    {
        var w = new StringWriter();
        Engine.PrintScreen(w);
        return w.ToString();
    }

    /// <summary>A cube of the given size from (from, from, from), written as STL.</summary>
    protected string Cube(string name, float size = 20, bool ascii = false, float from = 0)
    {
        var file = new StlFile { SolidName = name };
        var p = Enumerable.Range(0, 8).Select(i => new StlVertex(from + size * (i & 1), from + size * (i >> 1 & 1), from + size * (i >> 2))).ToArray();
        foreach (var f in new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 1, 3, 7, 1, 7, 5, 3, 2, 6, 3, 6, 7, 2, 0, 4, 2, 4, 6 }.Chunk(3))
            file.Triangles.Add(new StlTriangle(default, p[f[0]], p[f[1]], p[f[2]]));
        var path = Path.Combine(Dir, name + ".stl");
        using (var stream = File.Create(path)) file.Save(stream, ascii);
        return path;
    }
}
