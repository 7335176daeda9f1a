/*
 * Drives the STL viewer end to end through the Scene base class's scripted commands (clicks, typed
 * fields, mouse presses and drags, scrolls, file drops, and the paths given to file dialogs), then
 * checks the loaded models, the selected model's transform, the camera stage, the status tip and
 * the saved files. xUnit builds a new instance for every test, so each one starts a fresh scene
 * from the constructor. Most tests open a generated cube, select it with a click on the view, and
 * then work the editors.
 */
using System.IO;
using System.Linq;
using IxMilia.Stl;
using UnityEngine;
using Xunit;

public class ModelTests : Scene
{
    public ModelTests() => Start();

    /// <summary>
    /// Throws when nothing is selected, so use it only after OpenAndSelect.
    /// </summary>
    Transform Selected => StlModel.Selected.transform;

    /// <summary>
    /// Answers the Open dialog with the file, then clicks at (600, 360), near the middle of the
    /// default 1200 by 700 screen, where the new model is expected to be.
    /// </summary>
    void OpenAndSelect(string file) => Run("click Open", file, "mouse 600 360", "click View");

    /// <summary>
    /// Passes when the two points are less than 0.01 apart; Euler angles wrap, so expected values
    /// are written as 330, not -30.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);

    [Fact]
    public void OpenReadsAsciiAndBinaryAndSurvivesCancelAndBrokenFiles()
    {
        Run("click Open", Cube("ascii", ascii: true, from: 5), "click Open", Cube("binary"));
        var models = Models();
        Assert.Equal(new[] { "ascii", "binary" }, models.Select(m => m.name));
        Assert.Equal(new Vector3(-15, -15, -5), models[0].Offset);
        // A 20-unit box centred at height 10 runs from 0 to 20 in z, so the loaded model rests on
        // the bed.
        Assert.Equal(new Bounds(new Vector3(0, 0, 10), Vector3.one * 20), models[0].Bound);
        // 36 vertices is 12 triangles times 3, so no vertex is shared between triangles.
        Assert.Equal(36, models[0].transform.GetChild(0).GetComponent<MeshFilter>().mesh.vertices.Length);

        File.WriteAllText(Path.Combine(Dir, "broken.stl"), "solid broken\nfacet normal 0 0 1\n");
        // The empty answer cancels the first dialog; the broken file logs an exception, and the
        // open that follows still works, giving three models: ascii, binary and after.
        Run("click Open", "", "click Open", Path.Combine(Dir, "broken.stl"), "click Open", Cube("after"));
        Assert.Contains("InvalidDataException", Log.ToString());
        Assert.Equal(3, Models().Length);
    }

    [Fact]
    public void DroppedStlFilesLoadAndOthersAreSkipped()
    {
        var text = Path.Combine(Dir, "notes.txt");
        var broken = Path.Combine(Dir, "broken.stl");
        File.WriteAllText(text, "solid\n");
        File.WriteAllText(broken, "hello");
        // Four paths in one drop: the text file and the malformed STL are skipped, and the two
        // cubes load in drop order.
        Run($"drop {Cube("a")} {text} {broken} {Cube("b", ascii: true)}");
        Assert.Equal(new[] { "a", "b" }, Models().Select(m => m.name));
        Assert.Contains("Not an STL file", Log.ToString());
    }

    [Fact]
    public void AClickSelectsAModelAndEmptySpaceClearsIt()
    {
        OpenAndSelect(Cube("a"));
        Assert.Equal(Models()[0], StlModel.Selected);
        Assert.True(Engine.Find("ModelPanel").activeInHierarchy);
        // (100, 100) misses the model, so the click clears the selection.
        Run("mouse 100 100", "click View");
        Assert.Null(StlModel.Selected);
        Assert.False(Engine.Find("ModelPanel").activeInHierarchy);
    }

    [Fact]
    public void FieldsButtonsAndTheHandleMoveTheModel()
    {
        OpenAndSelect(Cube("a"));
        // X typed as 10, Up twice and Down once give (10, 2, -1), so each button moves one unit.
        Run("type MoveEditor/X 10", "click MoveEditor/Y/Up", "click MoveEditor/Y/Up", "click MoveEditor/Z/Down");
        Assert.Equal(new Vector3(10, 2, -1), Selected.localPosition);
        Run("click MoveEditor/Reset");
        Assert.Equal(Vector3.zero, Selected.localPosition);

        // A 50-pixel drag on the view moves the model in the bed plane only, and the X field shows
        // the result with two decimals.
        Run("mouse 600 360", "press 0 View", "mouse 650 360", "release 0 View");
        var moved = Selected.localPosition;
        Assert.True(new Vector2(moved.x, moved.y).magnitude > 10 && System.Math.Abs(moved.z) < 0.01f, moved.ToString());
        Assert.Equal(moved.x.ToString("F2"), Get<UnityEngine.UI.InputField>("MoveEditor/X").text);
        // A drag that starts on TipTitle rather than the view must leave the model where it was.
        Run("mouse 1300 360", "press 0 TipTitle", "mouse 1350 360", "release 0 TipTitle");
        Assert.Equal(moved, Selected.localPosition);
    }

    [Fact]
    public void FieldsAndARingRotateTheModel()
    {
        OpenAndSelect(Cube("a"));
        // Z 90 then X -30 gives Euler angles (330, 0, 90); the field shows the wrapped 330.00.
        Run("click Rotate", "type RotateEditor/Z 90", "type RotateEditor/X -30");
        Near(new Vector3(330, 0, 90), Selected.localEulerAngles);
        Assert.Equal("330.00", Get<UnityEngine.UI.InputField>("RotateEditor/X").text);
        Run("click RotateEditor/Reset");
        Assert.Equal(Quaternion.identity, Selected.localRotation);

        // In the top view this drag turns the model's local X axis onto ±Y with no z part, a
        // quarter turn about the vertical axis.
        Run("click ViewTop", "mouse 600 438", "press 0 View", "mouse 688 350", "release 0 View");
        var turned = Selected.localRotation * Vector3.right;
        Assert.Equal(0, turned.z, 3);
        Assert.InRange(System.Math.Abs(turned.y), 0.98f, 1);
    }

    [Fact]
    public void FactorsSizesLockResetAndMaxScaleTheModel()
    {
        OpenAndSelect(Cube("a"));
        // A Y size of 50 giving a factor of 2.5 means a 20-unit cube, so an X factor of 2 shows a
        // size of 40.
        Run("click Scale", "type ScaleEditor/X 2", "type ScaleEditor/SizeY 50");
        Assert.Equal(new Vector3(2, 2.5f, 1), Selected.localScale);
        Assert.Equal("40.00", Get<UnityEngine.UI.InputField>("ScaleEditor/SizeX").text);
        // With the lock on, typing one factor sets all three.
        Run("click LockScale", "type ScaleEditor/Z 3");
        Assert.Equal(Vector3.one * 3, Selected.localScale);
        Run("click ScaleEditor/Reset");
        Assert.Equal(Vector3.one, Selected.localScale);
        Run("click Max");
        // For this 20-unit cube, Max scales it uniformly by 9.
        Assert.Equal(Vector3.one * 9, Selected.localScale);
    }

    [Fact]
    public void FloorLaysTheClickedFaceOnTheBed()
    {
        OpenAndSelect(Cube("a"));
        Run("click Floor", "click View");
        Assert.True(StlModel.Selected.MarkFloor);
        // After Floor and a click on a face, the model's local Z axis ends up horizontal.
        Assert.Equal(0, (Selected.localRotation * Vector3.forward).z, 3);
        Assert.Equal(TipOf(10112, 10121), Tip());
    }

    [Fact]
    public void DeleteRemovesTheSelectedModel()
    {
        // Delete with nothing selected shows a different tip from the one after a real deletion.
        Run("click Delete");
        Assert.Equal(TipOf(10102, 10104), Tip());
        OpenAndSelect(Cube("a"));
        Run("click Delete");
        Assert.Equal(TipOf(10102, 10103), Tip());
        Assert.Empty(Models());
        // The slice panel's list must also drop the deleted model.
        Assert.Empty(Get<SlicePanel>("SlicePanel").StlModels);
    }

    [Fact]
    public void SaveWritesAllModelsIntoOneBinaryStl()
    {
        Run("click Save");
        // Save with no models must not open the Save dialog at all.
        Assert.DoesNotContain("Save STL File", Output.ToString());
        OpenAndSelect(Cube("a", from: 5));
        Run("type MoveEditor/X 30", "click Open", Cube("b"), "click Save", Path.Combine(Dir, "all"));
        Assert.Equal(TipOf(10098, 10100), Tip());
        StlFile saved;
        using (var stream = File.OpenRead(Path.Combine(Dir, "all.stl"))) saved = StlFile.Load(stream);
        // Two cubes of 12 triangles each end up in one file; ".stl" is added to the path "all".
        Assert.Equal(24, saved.Triangles.Count);
        var bounds = StlUtil.GetBounds(saved);
        Assert.Equal(new Vector3(-40, -10, 0), bounds.min);
        Assert.Equal(new Vector3(10, 10, 20), bounds.max);

        // A path into a folder that does not exist shows a failure tip and does not throw.
        Run("click Save", Path.Combine(Dir, "missing", "all.stl"));
        Assert.Equal(TipOf(10098, 10101), Tip());
    }

    [Fact]
    public void TheMouseAndTheViewButtonsMoveTheCamera()
    {
        var stage = Engine.Find("Stage").transform;
        // A 30-pixel right-button drag yaws the stage to 330, so one degree per pixel.
        Run("click ViewFront", "mouse 600 350", "press 1 View", "mouse 630 350", "release 1 View");
        Near(new Vector3(0, 330, 0), stage.localEulerAngles);
        // A middle-button drag of 10 pixels each way moves the stage by (10, 10, 0).
        Run("press 2 View", "mouse 640 360", "release 2 View");
        Assert.Equal(new Vector3(10, 10, 0), stage.localPosition);
        var scale = stage.localScale.x;
        Run("scroll 10");
        // Scrolling 10 multiplies the scale by e to the power 0.2, that is 0.02 per scroll unit.
        Assert.Equal(scale * Mathf.Exp(0.2f), stage.localScale.x, 4);
        Run("click ViewTop");
        Near(new Vector3(270, 0, 0), stage.localEulerAngles);
        Run("click ViewSide");
        Near(new Vector3(0, 90, 0), stage.localEulerAngles);
        Run("click ViewDefault");
        Assert.Equal(Vector3.zero, stage.localPosition);
        Near(new Vector3(355, 335, 0), stage.localEulerAngles);
    }

    [Fact]
    public void MeshesFaceOutwardAndSplitAt65535Vertices()
    {
        using (var stream = File.OpenRead(Cube("a", from: -10)))
        {
            foreach (var mesh in StlUtil.ToMesh(StlFile.Load(stream), Vector3.zero))
            {
                for (int i = 0; i < mesh.triangles.Length; i += 3)
                {
                    Vector3 a = mesh.vertices[i], b = mesh.vertices[i + 1], c = mesh.vertices[i + 2];
                    // The test cube is centred on the origin, and a+b+c is three times the
                    // triangle's centre, so a positive dot with the normal means the face points
                    // outward.
                    Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c) > 0);
                }
            }
        }
        var big = new StlFile();
        // 21846 triangles need 65538 vertices, which split into one mesh of 65535 (21845
        // triangles) and one of 3.
        big.Triangles.AddRange(Enumerable.Repeat(new StlTriangle(default, default, default, default), 21846));
        Assert.Equal(new[] { 65535, 3 }, StlUtil.ToMesh(big, Vector3.zero).Select(m => m.vertices.Length));
    }
}
