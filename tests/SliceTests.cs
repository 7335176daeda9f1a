/*
 * Slices STL cubes through the scene's own buttons and checks the written G-code, the progress and
 * tip texts, the layer preview and saving. The constructor picks the default machine and material
 * before each test. Slice clicks through the one-key dialog and waits, after which the engine's
 * output is read from tmpGCode.gcode in the temp directory.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SliceTests : Scene
{
    /// <summary>
    /// This path is computed once, when the class is initialized, so a later change to TMPDIR does
    /// not move it.
    /// </summary>
    static readonly string GCode = Path.Combine(Path.GetTempPath(), "tmpGCode.gcode");

    public SliceTests() => Start();

    int LayerMarkers() => File.ReadLines(GCode).Count(l => l.StartsWith(";LAYER:"));

    void Slice(string preset) => Run("click Slice", "click OneKey", "click " + preset, "wait");

    [Fact]
    public void OneKeySliceShowsProgressPrintInfoAndEveryLayer()
    {
        Run("click Open", Cube("a"));
        Slice("Fast");
        // 67 markers for a 20 mm cube fits the 300 µm layer height of the Fast preset.
        Assert.Equal(67, LayerMarkers());
        // These are the X values of the moves right after the first outer-wall marker. A range of
        // 90 to 110 means the cube spans 20 mm centred on X 100.
        var walls = File.ReadLines(GCode).SkipWhile(l => l != ";TYPE:WALL-OUTER").Skip(1).TakeWhile(l => l.StartsWith("G"))
            .Select(l => float.Parse(l.Split(' ').First(w => w.StartsWith("X")).Substring(1), System.Globalization.CultureInfo.InvariantCulture)).ToList();
        Assert.Equal((90, 110), (walls.Min(), walls.Max()));

        Assert.Equal(1, Get<Slider>("Progress").value);
        Assert.Equal(Text(3), Shown("ProgressText"));
        Assert.Equal(TipOf(10105, 10111), Tip());
        // Print info is hours:minutes:seconds, two spaces, then a length in metres with two
        // decimals.
        Assert.Matches(@"^\d+:\d\d:\d\d  \d+\.\d\d m$", Get<Text>("PrintInfo").text);
        Assert.True(Engine.Find("PrintInfo").activeInHierarchy);
        Assert.Equal("67", Get<Text>("LayerCount").text);
        Assert.False(Engine.Find("Models").activeSelf);

        Run("click Back", "click Standard", "wait");
        Assert.Equal(99, LayerMarkers());
        Run("click Back", "click Optimal", "wait");
        Assert.Equal(199, LayerMarkers());
        Assert.Equal("199", Get<Text>("LayerCount").text);
    }

    [Fact]
    public void CustomSettingsAreEditedByTypeAndUsedBySlicing()
    {
        Run("click Open", Cube("a"), "click Slice", "click CustomSlice");
        Assert.True(Get<Toggle>("CustomTab").isOn);
        Assert.Contains("GroupTitle(Clone) \"层\"", Screen());
        string Editor(int setting, string kind) => Text(setting) + "/" + kind;
        // Each setting has editors of several kinds, and only the one that matches its type is
        // active.
        Assert.True(Engine.Find(Editor(10126, "Bool")).activeSelf);
        Assert.True(Engine.Find(Editor(10021, "Enum")).activeSelf);
        Assert.True(Engine.Find(Editor(10005, "Text")).activeSelf);
        Assert.False(Engine.Find(Editor(10005, "Bool")).activeSelf);

        // The test expects 50 to be stored and shown as 10, and expects abc to be refused so that
        // 20 is shown again.
        Run($"type {Editor(10005, "Text")} 50", $"type {Editor(10019, "Text")} abc", $"set {Editor(10021, "Enum")} None", $"click {Editor(10126, "Bool")}");
        var profile = Get<SlicePanel>("SlicePanel").profile.GetProfileMap();
        Assert.Equal((10.0, SupportMode.None, false), ((double)profile["layer_height"].Value, (SupportMode)profile["support"].Value, (bool)profile["retraction_enable"].Value));
        Assert.Equal("10", Get<TMPro.TMP_InputField>(Editor(10005, "Text")).text);
        Assert.Equal("20", Get<TMPro.TMP_InputField>(Editor(10019, "Text")).text);

        Assert.Equal("0", Get<TMPro.TMP_InputField>(Editor(10014, "Text")).text);
        Run($"type {Editor(10005, "Text")} 0.5", $"type {Editor(10009, "Text")} 80", $"type {Editor(10014, "Text")} 30", "click StartCustom", "wait");
        // 0.5 mm layers over the 20 mm cube give 40 markers. The engine options in the log show
        // insetXSpeed, left at zero, following printSpeed 80.
        Assert.Equal(40, LayerMarkers());
        foreach (var option in new[] { "printSpeed=80", "inset0Speed=30", "insetXSpeed=80" }) Assert.Contains(option, Log.ToString());
    }

    [Fact]
    public void SlicingWithNoModelOrAFailingEngineShowsItsMessage()
    {
        // With no model loaded, slicing stops, and message 10132 is shown both as progress text
        // and as the tip.
        Slice("Fast");
        Assert.Equal(Text(10132), Shown("ProgressText"));
        Assert.Equal(TipOf(10105, 10132), Tip());

        // Path.GetTempPath reads TMPDIR on Unix. A directory named like the output file inside Dir
        // makes writing the G-code fail. The scene is rebuilt so that it picks up the new temp
        // path.
        var temp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", Dir);
        try
        {
            Directory.CreateDirectory(Path.Combine(Dir, "tmpGCode.gcode"));
            Player.Build();
            Run("frames 2");
            Start();
            Run("click Open", Cube("a"));
            Slice("Fast");
            Assert.Equal(Text(10070), Shown("ProgressText"));
            Assert.Equal(TipOf(10105, 10070), Tip());
        }
        finally
        {
            // This is restored in finally so that a failed assertion does not leave later tests
            // writing into Dir.
            Environment.SetEnvironmentVariable("TMPDIR", temp);
        }
    }

    [Fact]
    public void ThePreviewShowsOneLayerOrAllUpToItAndLeavesForModels()
    {
        Run("click Open", Cube("a", 3));
        Slice("Fast");
        var renderer = Get<GCodeRenderer>("ModelCamera");
        Assert.Equal(LayerMarkers(), renderer.layers.Count);
        Run("set Layer 5");
        // Layer 5 with all layers shown draws the strips of layers 0 through 5, and Single then
        // draws layer 5 alone.
        Assert.Contains($"GL: {renderer.layers.Take(6).Sum(l => l.Count())} strips", Screen());
        Run("click Single");
        Assert.Contains($"GL: {renderer.layers[5].Count()} strips", Screen());
        Run("click Back");
        Assert.False(Engine.Find("SliceRoot").activeSelf);
        Assert.True(Engine.Find("Models").activeSelf);

        // Opening a model after a slice keeps the preview hidden and keeps the first cube, so two
        // models are listed.
        Run("click Fast", "wait", "click Open", Cube("b"));
        Assert.False(Engine.Find("SliceRoot").activeSelf);
        Assert.Equal(2, Models().Length);
    }

    [Fact]
    public void GCodeCanBeSavedOnlyAfterASlice()
    {
        Run("click Open", Cube("a"), "click Slice", "click OneKey", "click SaveGCode");
        // Before a slice has run, SaveGCode must print nothing containing Save GCode.
        Assert.DoesNotContain("Save GCode", Output.ToString());
        // The next line answers the save dialog with the target path, and the copy must hold the
        // same text as the engine's file.
        Run("click Fast", "wait", "click SaveGCode", Path.Combine(Dir, "out.gcode"));
        Assert.Equal(File.ReadAllText(GCode), File.ReadAllText(Path.Combine(Dir, "out.gcode")));
        Assert.Equal(TipOf(10052, 10119), Tip());
    }

    [Fact]
    public void TheSdCardCopyNeedsARemovableDrive()
    {
        Run("click Open", Cube("a"));
        Slice("Fast");
        Run("click SaveSD");
        // The expected result depends on the machine running the test. Without a removable drive,
        // tip 10116/10117 is expected. Otherwise a.gcode, named after the model, must be on the
        // drive's root.
        var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
        if (drive == null)
            Assert.Equal(TipOf(10116, 10117), Tip());
        else
            Assert.True(File.Exists(Path.Combine(drive.RootDirectory.FullName, "a.gcode")));
    }
}
