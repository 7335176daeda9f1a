/*
 * Pins how SliceProfile turns settings into engine options. Options parses each -s "name=value"
 * pair of GetCommandStrings into a dictionary. With starts from a default profile and overwrites
 * named entries of its map before the command is built, so each test sees defaults except for what
 * it sets. The second class checks PropertyItem's clamping, type checks and change notice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ProfileTests
{
    /// <summary>
    /// ToDictionary throws on a repeated name, so every option is expected once in the command.
    /// </summary>
    static Dictionary<string, string> Options(SliceProfile profile) =>
        Regex.Matches(profile.GetCommandStrings(), " -s \"(\\w+)=([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

    static SliceProfile With(params (string name, object value)[] settings)
    {
        var profile = new SliceProfile();
        foreach (var (name, value) in settings) profile.GetProfileMap()[name].Value = value;
        return profile;
    }

    [Fact]
    public void FillDensitySetsInfillSpacing()
    {
        // Zero density turns sparse infill off with -1, and 20% pins the spacing at 2000.
        Assert.Equal("-1", Options(With(("fill_density", 0)))["sparseInfillLineDistance"]);
        Assert.Equal("2000", Options(With(("fill_density", 20)))["sparseInfillLineDistance"]);
        // At 100% the infill lines sit one extrusion width apart and both skin counts are 10000,
        // so the whole fill is solid.
        var solid = Options(With(("fill_density", 100)));
        Assert.Equal(solid["extrusionWidth"], solid["sparseInfillLineDistance"]);
        Assert.Equal("10000", solid["upSkinCount"]);
        Assert.Equal("10000", solid["downSkinCount"]);
    }

    [Fact]
    public void AdhesionChoosesSkirtBrimOrRaft()
    {
        // A brim is emitted as a skirt at distance 0 with brim_line_count lines, and no raft
        // options appear.
        var brim = Options(With(("platform_adhesion", PlatformAdhesion.Brim), ("brim_line_count", 7)));
        Assert.Equal(("0", "7"), (brim["skirtDistance"], brim["skirtLineCount"]));
        Assert.DoesNotContain("raftMargin", brim.Keys);

        var raft = Options(With(("platform_adhesion", PlatformAdhesion.Raft)));
        Assert.Equal(("0", "0"), (raft["skirtDistance"], raft["skirtLineCount"]));
        Assert.Equal("5000", raft["raftMargin"]);
        Assert.Equal("320", raft["raftAirGapLayer0"]);

        // With no adhesion a one-line skirt remains, 3000 away from the model and at least 150000
        // long.
        var skirt = Options(With(("platform_adhesion", PlatformAdhesion.None)));
        Assert.Equal(("3000", "1", "150000"), (skirt["skirtDistance"], skirt["skirtLineCount"], skirt["skirtMinLength"]));
        Assert.DoesNotContain("raftMargin", skirt.Keys);
    }

    [Fact]
    public void SupportAndRetractionCanBeTurnedOff()
    {
        var on = Options(new SliceProfile());
        // Defaults give support everywhere at angle 60 with retraction on. Support that only
        // touches the build plate keeps the angle but clears supportEverywhere. Turning either
        // feature off yields -1.
        Assert.Equal(("60", "1", "4500"), (on["supportAngle"], on["supportEverywhere"], on["retractionAmount"]));
        var touching = Options(With(("support", SupportMode.TouchingBuildPlate)));
        Assert.Equal(("60", "0"), (touching["supportAngle"], touching["supportEverywhere"]));
        var off = Options(With(("support", SupportMode.None), ("retraction_enable", false)));
        Assert.Equal(("-1", "0", "-1"), (off["supportAngle"], off["supportEverywhere"], off["retractionAmount"]));
    }

    [Fact]
    public void ZeroSpeedsUseThePrintSpeed()
    {
        var options = Options(new SliceProfile());
        foreach (var name in new[] { "infillSpeed", "inset0Speed", "insetXSpeed", "skinSpeed" })
        {
            // Each speed left at zero takes the value of printSpeed, while an inset0_speed that is
            // set is passed through as is.
            Assert.Equal(options["printSpeed"], options[name]);
        }
        Assert.Equal("30", Options(With(("inset0_speed", 30)))["inset0Speed"]);
    }

    [Fact]
    public void ZeroLayerHeightSlicesWithOneMillimetre()
    {
        var options = Options(With(("layer_height", 0.0), ("bottom_thickness", 0.0)));
        // A zero layer height is replaced by 1000, one millimetre in these thousandth-scaled
        // options, and fanFullOnLayerNr is expected at 1.
        Assert.Equal(("1000", "0"), (options["layerThickness"], options["initialLayerThickness"]));
        Assert.Equal("1", options["fanFullOnLayerNr"]);
    }

    [Fact]
    public void PresetsReadTheSameInEveryCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // The preset is loaded under a decimal-comma culture; the expected 300 shows its values
        // are still read with a dot.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        var profile = new SliceProfile();
        profile.LoadProfile(SliceMode.Fast);
        CultureInfo.CurrentCulture = culture;
        Assert.Equal("300", Options(profile)["layerThickness"]);
    }

    [Fact]
    public void StartCodeCarriesTheTemperaturesAndPosition()
    {
        var profile = new SliceProfile();
        profile.SetPrintTemperature(215);
        profile.SetBedTemperature(60);
        // 100.7 is expected to come out as 100000, so the fraction is dropped before the value is
        // scaled by 1000.
        profile.SetPrintPos(100.7, 90);
        var options = Options(profile);
        Assert.Contains("M104 S215", options["startCode"]);
        Assert.Contains("M190 S60", options["startCode"]);
        // The print_time placeholder must stay unreplaced in the start code.
        Assert.Contains("{print_time}", options["startCode"]);
        Assert.Equal(("100000", "90000"), (options["posx"], options["posy"]));
    }
}

public class PropertyItemTests
{
    static PropertyItem Item(object min, object max) =>
        new PropertyItem { Name = "n", Type = typeof(int), Value = 5, Minimum = min, Maximum = max };

    [Fact]
    public void ValuesAreClampedOnlyWithinAProperRange()
    {
        var item = Item(0, 10);
        item.Value = 15;
        Assert.Equal(10, item.Value);
        item.Value = -3;
        Assert.Equal(0, item.Value);
        // Equal bounds are not a proper range, so 15 is kept without clamping.
        var open = Item(10, 10);
        open.Value = 15;
        Assert.Equal(15, open.Value);
    }

    [Fact]
    public void WrongTypesAreRejectedAndOnlyChangesAreNoticed()
    {
        var item = Item(0, 10);
        int changes = 0;
        item.ValueChanged += () => changes++;
        item.Value = 7;
        item.Value = 7;
        // The string and the null are ignored, and setting 7 a second time raises no event, so
        // only the first assignment counts.
        item.Value = "8";
        item.Value = null;
        Assert.Equal(7, item.Value);
        Assert.Equal(1, changes);
    }
}
