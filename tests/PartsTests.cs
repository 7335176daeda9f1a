/*
 * Checks UI setting items and the G-code reader inside the scene that Scene loads. The first test
 * binds PropertyItem instances to instantiated setting prefabs and expects changes on either side
 * to reach the other. The second parses an in-memory G-code text under a German culture and checks
 * how it splits into layers and typed paths.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class PartsTests : Scene
{
    [Fact]
    public void BoolAndDoubleSettingItemsShowTheirPropertysValue()
    {
        var canvas = Engine.Find("Canvas").transform;
        var flag = new PropertyItem { Name = "flag", DisplayName = 10126, Type = typeof(bool), Value = true };
        var number = new PropertyItem { Name = "number", DisplayName = 10005, Type = typeof(double), Value = 0.25 };
        var boolItem = Object.Instantiate(Get<BoolSettingItem>("BoolSetting"), canvas);
        var doubleItem = Object.Instantiate(Get<DoubleSettingItem>("DoubleSetting"), canvas);
        boolItem.Property = flag;
        doubleItem.Property = number;
        Run("frames 1");
        Assert.Equal((true, "0.25"), (boolItem.valueText.isOn, doubleItem.valueText.text));
        Assert.Equal(Text(10005), doubleItem.GetComponent<TMPro.TextMeshProUGUI>().text);
        // No frame runs here, so the assertions below expect the items to follow a property change
        // at once.
        flag.Value = false;
        number.Value = 1.5;
        Assert.Equal((false, "1.5"), (boolItem.valueText.isOn, doubleItem.valueText.text));

        var name = new PropertyItem { Name = "name", DisplayName = 10005, Type = typeof(string), Value = "a" };
        Object.Instantiate(Get<PropertyWidget>("PropertyWidget"), canvas).Property = name;
        // Object.Instantiate names the copy with a (Clone) suffix, so this path reaches the new
        // widget; typing b into its Text child must write back to the property.
        Run("frames 1", "type PropertyWidget(Clone)/Text b");
        Assert.Equal("b", name.Value);
    }

    [Fact]
    public void GCodeLayersEndAtTheFileAndJoinLoneTravelPoints()
    {
        var text = ";LAYER:0\n;TYPE:SKIRT\nG0 F9000 X1.000 Y1.000 Z0.300\nG1 F3000 X2.000 Y1.000 E0.1\n;TYPE:WALL-OUTER\n" +
            "G0 F9000 X5.000 Y5.000\n;TYPE:FILL\nG1 F3000 X6.000 Y5.000 E0.2\n;LAYER:1\n;TYPE:SUPPORT-INTERFACE\nG0 F9000 X1.000 Y1.000 Z0.600\nG1 X3.000 Y1.000 E0.3\n";
        var culture = CultureInfo.CurrentCulture;
        // Under a decimal-comma culture, values such as 1.000 and 0.300 would read differently, so
        // the expected results show that the reader parses them with a dot. The layers are forced
        // into lists before the culture is restored.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        var layers = GCodeFile.Load(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text)))).Select(l => l.ToList()).ToList();
        CultureInfo.CurrentCulture = culture;
        Assert.Equal(2, layers.Count);
        Assert.Equal(new[] { GCodeFile.PathType.Skirt, GCodeFile.PathType.Fill }, layers[0].Select(p => p.Type));
        // The WALL-OUTER section holds only a G0 move, so that lone point opens the FILL path,
        // keeping the Z 0.3 set by the skirt's first move.
        Assert.Equal(new System.Numerics.Vector3(5, 5, 0.3f), layers[0][1].Points[0]);
        // The final layer has no closing marker, so the end of the file must end it; the G1
        // without Z keeps 0.6 from the G0 before it.
        Assert.Equal(new[] { 0.6f, 0.6f }, layers[1].Single().Points.Select(p => p.Z));
    }
}
