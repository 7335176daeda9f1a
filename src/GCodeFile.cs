/*
 * Parses sliced G-code into layers of point paths for drawing. ;LAYER comments split layers, and
 * ;TYPE comments open a path of the named kind. Each matching G0 move starts a new one-point path,
 * and each matching G1 move adds a point to the newest path. Heights come only from the Z of G0
 * moves and carry over to later points. Load is lazy, so the caller reads the file one layer at a
 * time as it enumerates and must keep the reader open meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Vector3 = System.Numerics.Vector3;

public class GCodeFile
{
    public enum PathType
    {
        Wall_Outer,
        Wall_Inner,
        Skin,
        Skirt,
        Fill,
        First,
        Support,
    }

    /// <summary>
    /// A run of points sharing one path type.
    /// </summary>
    public class LayerPath
    {
        public PathType Type;
        public List<Vector3> Points = new List<Vector3>();
    }

    /// <summary>
    /// A layer is yielded when the next ;LAYER marker appears, and the final layer at the end of the
    /// file.
    /// </summary>
    public static IEnumerable<IEnumerable<LayerPath>> Load(StreamReader reader)
    {
        // Coordinates need a decimal point to match, e.g. X12.5 matches but X12 does not. G0 must
        // start the line and its Z is optional, while G1 may appear anywhere in the line.
        var reLayer = new Regex(@";LAYER:(-?\d+)");
        var reType = new Regex(@";TYPE:(\S*)");
        var reG0 = new Regex(@"^G0.*X(-?\d+\.\d+)\sY(-?\d+\.\d+)(\sZ(\d+\.\d+))?");
        var reG1 = new Regex(@"G1.*X(-?\d+\.\d+)\sY(-?\d+\.\d+)");

        var typeStrTable = new Dictionary<string, PathType>();
        typeStrTable.Add("SKIRT", PathType.Skirt);
        typeStrTable.Add("WALL-INNER", PathType.Wall_Inner);
        typeStrTable.Add("WALL-OUTER", PathType.Wall_Outer);
        typeStrTable.Add("SKIN", PathType.Skin);
        typeStrTable.Add("FILL", PathType.Fill);
        typeStrTable.Add("SUPPORT", PathType.Support);

        var currentHeight = 0.0f;
        var layer = new List<LayerPath>();

        while (true)
        {
            var line = reader.ReadLine();

            // The end of the file closes the last layer as a marker would.
            var m = reLayer.Match(line ?? ";LAYER:-1");
            if (m != null && m.Success)
            {
                // Paths with no points are dropped. A one-point path that is not last is dropped
                // too, and if the next path has another type, its point first moves to that path's
                // front. E.g. G0 to A, then ;TYPE:FILL, then G1 to C leaves FILL as A to C.
                if (layer != null && layer.Count > 0)
                {
                    for (int i = 0; i < layer.Count;)
                    {
                        if (layer[i].Points.Count == 0)
                        {
                            layer.RemoveAt(i);
                        }
                        else if (layer[i].Points.Count == 1 && i < layer.Count - 1)
                        {
                            if(layer[i +1].Type != layer[i].Type)
                            {
                                layer[i+1].Points.Insert(0, layer[i].Points.First());
                            }
                            layer.RemoveAt(i);
                        }
                        else
                        {
                            ++i;
                        }
                    }

                    // A layer whose paths were all dropped is not yielded.
                    if (layer.Count > 0)
                    {
                        yield return layer;
                    }
                }
                if (line == null)
                {
                    yield break;
                }

                layer = new List<LayerPath>();
                // Each layer opens with an empty First path, so G0 and G1 lines before any ;TYPE
                // have a path to use.
                layer.Add(new LayerPath() { Type = PathType.First });
            }

            m = reType.Match(line);
            if (m != null && m.Success)
            {
                // A type name not listed in the table is drawn as First, the type a layer starts with.
                layer.Add(new LayerPath() { Type = typeStrTable.TryGetValue(m.Groups[1].Value, out var type) ? type : PathType.First });

            }

            m = reG0.Match(line);
            if (m != null && m.Success)
            {
                var groups = m.Groups;
                float f;
                // Group 4 is empty when the G0 has no Z, so TryParse fails and the previous height
                // is kept.
                if (float.TryParse(groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    currentHeight = f;
                }
                // The travel path takes the type of the newest path.
                var path = new LayerPath(){ Type = layer.Last().Type};
                var p = new Vector3(float.Parse(groups[1].Value, CultureInfo.InvariantCulture), float.Parse(groups[2].Value, CultureInfo.InvariantCulture), currentHeight);
                path.Points.Add(p);
                layer.Add(path);
            }

            m = reG1.Match(line);
            if (m != null)
            {
                if (m.Success)
                {
                    var p = new Vector3(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), currentHeight);
                    var last = layer.Last();
                    last.Points.Add(p);
                }
            }
        }
    }
}
