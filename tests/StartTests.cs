/*
 * Checks the start screen: the machine and material picker, what a choice sets on the profile and
 * the bed, the language switch, action tips, the website button and hover highlighting. Assertions
 * read the scene through Screen dumps, found objects and the captured console output.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : Scene
{
    [Fact]
    public void StartListsTheMachinesAndAChoiceSetsUpTheBed()
    {
        Assert.Contains("Name \"打印机 S200\"", Screen());
        Assert.Contains("Name \"打印机 L300\"", Screen());
        // Choosing a machine lists its materials, and choosing one of them closes the picker.
        Run("click 打印机 L300");
        Assert.Contains("Name \"PETG\"", Screen());
        Run("click PETG");

        Assert.False(Engine.Find("MachinePanel").activeSelf);
        var profile = Get<SlicePanel>("SlicePanel").profile.GetProfileMap();
        // The L300 with PETG is expected to set 235 and 75 degrees and to resize the bed, walls
        // and stage.
        Assert.Equal((235, 75), ((int)profile["print_temperature"].Value, (int)profile["print_bed_temperature"].Value));
        Assert.Equal(new Vector3(30, 1, 30), Engine.Find("Bed").transform.localScale);
        Assert.Equal(new Vector3(0, 150, 150), Engine.Find("Wall1").transform.localPosition);
        var stage = Engine.Find("Stage").transform;
        Assert.Equal(Vector3.one * 0.4f, stage.localScale);
        // localEulerAngles are reported in the range 0 to 360, so 355 and 335 are tilts of -5 and
        // -25 degrees.
        Assert.Equal(new Vector3(355, 335, 0), stage.localEulerAngles);
        Assert.Contains("Machine [image l300]", Screen());
    }

    [Fact]
    public void TheMachinePictureOpensThePickerAgain()
    {
        Start();
        Run("click Machine");
        Assert.True(Engine.Find("MachinePanel").activeInHierarchy);
        Assert.Equal(TipOf(10107, 10108), Tip());
        Run("click MachinePanel/Close");
        Assert.False(Engine.Find("MachinePanel").activeInHierarchy);

        Run("click Machine", "click 打印机 L300", "click ABS");
        Assert.False(Engine.Find("MachinePanel").activeInHierarchy);
        // Picking again replaces the temperature, here 240 for ABS on the L300.
        Assert.Equal(240, Get<SlicePanel>("SlicePanel").profile.GetProfileMap()["print_temperature"].Value);
        Assert.Contains("Machine [image l300]", Screen());
    }

    [Fact]
    public void TheLanguageSwitchesEveryTextAndTheNumberFormat()
    {
        // Language 1 switches the texts and the current culture to en-US, and language 0 switches
        // them back to zh-CN.
        Run("set Language 1");
        Assert.Contains("Name \"Printer S200\"", Screen());
        Assert.Equal(TipOf(10107, 10108, 1), Tip());
        Assert.Equal("en-US", CultureInfo.CurrentCulture.Name);
        Run("set Language 0");
        Assert.Contains("Name \"打印机 S200\"", Screen());
        Assert.Equal("zh-CN", CultureInfo.CurrentCulture.Name);
    }

    [Fact]
    public void EachActionShowsItsTipInTheCurrentLanguage()
    {
        Start();
        Run("click Delete");
        Assert.Equal(TipOf(10102, 10104), Tip());
        Run("set Language 1", "click Slice");
        Assert.Equal(TipOf(10105, 10106, 1), Tip());
        Run("click CustomSlice");
        Assert.Equal(TipOf(10105, 10002, 1), Tip());
        Run("click OneKey");
        Assert.Equal(TipOf(10105, 10003, 1), Tip());
        // The empty line answers the open dialog with no file.
        Run("click Open", "");
        Assert.Equal(TipOf(10094, 10095, 1), Tip());
    }

    [Fact]
    public void TheWebsiteButtonOpensTheVendorsPage()
    {
        Run("click Website");
        // OpenURL is written to standard output, which Scene captures in Output.
        Assert.Contains("OpenURL http://www.printer-vendor.example", Output.ToString());
    }

    [Fact]
    public void HoverHighlightsOneControlAtATime()
    {
        // Hovering tints one control and sets the previous one back to white, and a click moves
        // the highlight as well.
        Run("hover Open");
        Assert.NotEqual(Color.white, Get<RawImage>("Open").color);
        Run("hover Save");
        Assert.Equal(Color.white, Get<RawImage>("Open").color);
        Assert.NotEqual(Color.white, Get<RawImage>("Save").color);
        Run("click Delete");
        Assert.Equal(Color.white, Get<RawImage>("Save").color);
        Assert.NotEqual(Color.white, Get<RawImage>("Delete").color);
    }
}
