// Stand-in for the outside slicing engine (a command-line program), written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IxMilia.Stl;

static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Dictionary<string, string> settings = new();
    static readonly StringBuilder body = new();
    static double curX, curY, curZ, layerHeight, width, filamentArea, extruded, time, printSpeed, moveSpeed;

    static double Get(string key, double def) => settings.TryGetValue(key, out string text)
        && double.TryParse(text.Trim(), NumberStyles.Float, Inv, out double value) ? value : def;

    static int Main(string[] args)
    {
        string output = null, input = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-o" && i + 1 < args.Length)
                output = args[++i];
            else if (args[i] == "-s" && i + 1 < args.Length)
            {
                string[] pair = args[++i].Split('=', 2);
                if (pair.Length == 2)
                    settings[pair[0]] = pair[1];
            }
            else if (!args[i].StartsWith("-"))
                input = args[i];
        }
        if (output == null || input == null)
        {
            Console.Error.WriteLine("Usage: SliceEngine -s key=value ... -o OUT.gcode IN.stl");
            return 1;
        }
        try
        {
            Slice(input, output);
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Cannot slice " + input + " to " + output + ": " + ex.Message);
            return 2;
        }
    }

    static void Slice(string input, string output)
    {
        // Triangles as 9 numbers in mm, moved by posx/posy; the cut heights add minZ.
        var tris = new List<double[]>();
        double minZ = double.MaxValue, maxZ = double.MinValue, offX = Get("posx", 0) / 1000, offY = Get("posy", 0) / 1000;
        using (var stream = File.OpenRead(input))
        {
            foreach (var t in StlFile.Load(stream).Triangles)
            {
                tris.Add(new double[] { t.Vertex1.X + offX, t.Vertex1.Y + offY, t.Vertex1.Z,
                    t.Vertex2.X + offX, t.Vertex2.Y + offY, t.Vertex2.Z, t.Vertex3.X + offX, t.Vertex3.Y + offY, t.Vertex3.Z });
                minZ = Math.Min(minZ, Math.Min(t.Vertex1.Z, Math.Min(t.Vertex2.Z, t.Vertex3.Z)));
                maxZ = Math.Max(maxZ, Math.Max(t.Vertex1.Z, Math.Max(t.Vertex2.Z, t.Vertex3.Z)));
            }
        }

        double step = Get("layerThickness", 100) > 0 ? Get("layerThickness", 100) / 1000 : 1;
        double first = Get("initialLayerThickness", 0) > 0 ? Get("initialLayerThickness", 0) / 1000 : step;
        int count = 0;
        while (tris.Count > 0 && first + count * step - (count == 0 ? first : step) / 2 < maxZ - minZ)
            count++;
        var layers = new List<List<double[]>>[count];
        for (int n = 0; n < count; n++)
        {
            layers[n] = Cut(tris, minZ + first + n * step - (n == 0 ? first : step) / 2);
            Progress(1, n + 1, count);
        }

        width = Get("extrusionWidth", 400) / 1000;
        filamentArea = Math.PI * Math.Pow(Get("filamentDiameter", 1750) / 2000, 2);
        printSpeed = Get("printSpeed", 50);
        moveSpeed = Get("moveSpeed", 150);
        for (int n = 0; n < count; n++)
        {
            curZ = first + n * step;
            layerHeight = n == 0 ? first : step;
            body.Append(";LAYER:" + n + "\n");
            if (layers[n].Count > 0)
            {
                var all = layers[n].SelectMany(outline => outline).ToList();
                double[] box = { all.Min(p => p[0]), all.Min(p => p[1]), all.Max(p => p[0]), all.Max(p => p[1]) };
                if (n == 0 && Get("skirtLineCount", 1) >= 1)
                    body.Append(";TYPE:SKIRT\n");
                for (int i = 0; n == 0 && i < Get("skirtLineCount", 1); i++)
                {
                    double d = Get("skirtDistance", 3000) / 1000 + i * width;
                    Loop(new List<double[]> { new[] { box[0] - d, box[1] - d }, new[] { box[2] + d, box[1] - d },
                        new[] { box[2] + d, box[3] + d }, new[] { box[0] - d, box[3] + d } });
                }
                body.Append(";TYPE:WALL-OUTER\n");
                foreach (var outline in layers[n])
                    Loop(outline);
                if (Get("sparseInfillLineDistance", -1) > 0)
                    Fill(layers[n], box, Get("sparseInfillLineDistance", -1) / 1000, n % 2);
            }
            if ((n + 1) % 10 == 0 || n + 1 == count)
                Progress(2, n + 1, count);
        }

        string seconds = Math.Round(time).ToString("F0", Inv);
        string start = settings.GetValueOrDefault("startCode", "").Replace("{print_time}", seconds);
        File.WriteAllText(output, start + "\n" + body + settings.GetValueOrDefault("endCode", "") + "\n");
        Console.WriteLine("Print time: " + seconds);
        Console.WriteLine("Filament: " + extruded.ToString("F2", Inv));
    }

    static void Progress(int stage, int done, int total)
    {
        Console.WriteLine("Progress:" + stage + ":" + done + ":" + total);
        Console.Out.Flush();
    }

    // Points closer than about a micrometre count as the same point.
    static (long, long) Key(double[] p) => ((long)Math.Round(p[0] * 1000), (long)Math.Round(p[1] * 1000));

    // Intersects every triangle with the plane z = h and chains the segments into closed outlines.
    static List<List<double[]>> Cut(List<double[]> tris, double h)
    {
        var segs = new List<double[][]>();
        var ends = new Dictionary<(long, long), List<int>>();
        foreach (var p in tris)
        {
            if (Math.Min(p[2], Math.Min(p[5], p[8])) >= h || Math.Max(p[2], Math.Max(p[5], p[8])) < h)
                continue;
            var seg = new List<double[]>();
            for (int k = 0; k < 3; k++)
            {
                int a = 3 * k, b = 3 * ((k + 1) % 3);
                if (p[a + 2] > p[b + 2])
                    (a, b) = (b, a);
                double f = (h - p[a + 2]) / (p[b + 2] - p[a + 2]);
                if (p[a + 2] < h && p[b + 2] >= h)
                    seg.Add(new[] { p[a] + f * (p[b] - p[a]), p[a + 1] + f * (p[b + 1] - p[a + 1]) });
            }
            if (seg.Count != 2 || Key(seg[0]) == Key(seg[1]))
                continue;
            foreach (var q in seg)
            {
                ends.TryAdd(Key(q), new List<int>());
                ends[Key(q)].Add(segs.Count);
            }
            segs.Add(seg.ToArray());
        }

        var used = new bool[segs.Count];
        var outlines = new List<List<double[]>>();
        for (int s = 0; s < segs.Count; s++)
        {
            // Follow unused segments from end to end; keep the chain if it gets back to its start.
            var chain = new List<double[]>();
            double[] point = segs[s][0];
            for (int c = s; c >= 0 && !used[c]; c = ends[Key(point)].FirstOrDefault(j => !used[j], -1))
            {
                used[c] = true;
                chain.Add(point);
                point = segs[c][Key(segs[c][0]) == Key(point) ? 1 : 0];
            }
            if (chain.Count >= 3 && Key(point) == Key(chain[0]))
                outlines.Add(chain);
        }
        return outlines;
    }

    // Scan lines at multiples of the distance: along X when u is 0, along Y when u is 1.
    static void Fill(List<List<double[]>> outlines, double[] box, double distance, int u)
    {
        int v = 1 - u;
        body.Append(";TYPE:FILL\n");
        for (long k = (long)Math.Ceiling(box[v] / distance); k * distance <= box[v + 2]; k++)
        {
            double line = k * distance;
            var cross = new List<double>();
            foreach (var outline in outlines)
            {
                for (int i = 0; i < outline.Count; i++)
                {
                    double[] a = outline[i], b = outline[(i + 1) % outline.Count];
                    if ((a[v] <= line) != (b[v] <= line))
                        cross.Add(a[u] + (line - a[v]) * (b[u] - a[u]) / (b[v] - a[v]));
                }
            }
            cross.Sort();
            for (int i = 0; i + 1 < cross.Count; i += 2)
            {
                Move(u == 0 ? new[] { cross[i], line } : new[] { line, cross[i] }, false);
                Move(u == 0 ? new[] { cross[i + 1], line } : new[] { line, cross[i + 1] }, true);
            }
        }
    }

    // A travel to the first point, then extrusions to the others and back to the first.
    static void Loop(List<double[]> points)
    {
        Move(points[0], false);
        for (int k = 1; k <= points.Count; k++)
            Move(points[k % points.Count], true);
    }

    static void Move(double[] p, bool extrude)
    {
        double length = Math.Sqrt((p[0] - curX) * (p[0] - curX) + (p[1] - curY) * (p[1] - curY));
        double speed = extrude ? printSpeed : moveSpeed;
        time += length / speed;
        extruded += extrude ? length * layerHeight * width / filamentArea : 0;
        curX = p[0];
        curY = p[1];
        string format = extrude ? "G1 F{0} X{1:F3} Y{2:F3} E{3:F5}\n" : "G0 F{0} X{1:F3} Y{2:F3} Z{4:F3}\n";
        body.Append(string.Format(Inv, format, (int)(speed * 60), curX, curY, extruded, curZ));
    }
}
