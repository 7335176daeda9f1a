// Stand-in for IxMilia.Stl (no registry here serves it): reads and writes ASCII and binary STL files,
// with the members that the scripts and the slicing engine call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IxMilia.Stl
{
    public struct StlVertex
    {
        public float X, Y, Z;
        public StlVertex(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct StlNormal
    {
        public float X, Y, Z;
        public StlNormal(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public class StlTriangle
    {
        public StlNormal Normal;
        public StlVertex Vertex1, Vertex2, Vertex3;

        public StlTriangle(StlNormal normal, StlVertex v1, StlVertex v2, StlVertex v3)
        {
            Normal = normal; Vertex1 = v1; Vertex2 = v2; Vertex3 = v3;
        }
    }

    public class StlFile
    {
        public string SolidName { get; set; }
        public List<StlTriangle> Triangles { get; } = new List<StlTriangle>();
        /// <summary>The path of the FileStream the file was loaded from, else null.</summary>
        public string FileName { get; private set; }

        /// <summary>Reads ASCII or binary STL; throws InvalidDataException on a broken file.</summary>
        public static StlFile Load(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var bytes = data.ToArray();
            var file = new StlFile { FileName = (stream as FileStream)?.Name };
            bool binary = bytes.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length;
            if (binary)
            {
                file.SolidName = Encoding.ASCII.GetString(bytes, 0, 80).TrimEnd('\0', ' ');
                for (int i = 84; i < bytes.Length; i += 50)
                {
                    float F(int k) => BitConverter.ToSingle(bytes, i + 4 * k);
                    file.Triangles.Add(new StlTriangle(new StlNormal(F(0), F(1), F(2)), new StlVertex(F(3), F(4), F(5)),
                        new StlVertex(F(6), F(7), F(8)), new StlVertex(F(9), F(10), F(11))));
                }
                return file;
            }
            file.ReadAscii(Encoding.ASCII.GetString(bytes));
            return file;
        }

        void ReadAscii(string text)
        {
            var lines = text.Split('\n').Select(l => l.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 0).ToList();
            if (lines.Count == 0 || lines[0][0] != "solid" || lines.Last()[0] != "endsolid")
                throw new InvalidDataException("Not an STL file");
            SolidName = string.Join(" ", lines[0].Skip(1));
            float[] Numbers(string[] l, int from, string key)
            {
                if (l.Length != from + 3 || string.Join(" ", l.Take(from)) != key)
                    throw new InvalidDataException("Expected '" + key + "', got '" + string.Join(" ", l) + "'");
                return l.Skip(from).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            }
            int i = 1;
            while (i < lines.Count - 1)
            {
                if (i + 6 >= lines.Count) throw new InvalidDataException("Truncated facet");
                var n = Numbers(lines[i], 2, "facet normal");
                var v = Enumerable.Range(0, 3).Select(k => Numbers(lines[i + 2 + k], 1, "vertex")).ToArray();
                if (lines[i + 1][0] != "outer" || lines[i + 5][0] != "endloop" || lines[i + 6][0] != "endfacet")
                    throw new InvalidDataException("Broken facet");
                Triangles.Add(new StlTriangle(new StlNormal(n[0], n[1], n[2]), new StlVertex(v[0][0], v[0][1], v[0][2]),
                    new StlVertex(v[1][0], v[1][1], v[1][2]), new StlVertex(v[2][0], v[2][1], v[2][2])));
                i += 7;
            }
        }

        public void Save(Stream stream, bool asAscii = true)
        {
            if (asAscii)
            {
                var w = new StreamWriter(stream, Encoding.ASCII);
                string V(float x, float y, float z) => string.Format(CultureInfo.InvariantCulture, "{0:e6} {1:e6} {2:e6}", x, y, z);
                w.WriteLine("solid " + SolidName);
                foreach (var t in Triangles)
                {
                    w.WriteLine("  facet normal " + V(t.Normal.X, t.Normal.Y, t.Normal.Z));
                    w.WriteLine("    outer loop");
                    foreach (var v in new[] { t.Vertex1, t.Vertex2, t.Vertex3 })
                        w.WriteLine("      vertex " + V(v.X, v.Y, v.Z));
                    w.WriteLine("    endloop");
                    w.WriteLine("  endfacet");
                }
                w.WriteLine("endsolid " + SolidName);
                w.Flush();
                return;
            }
            var b = new BinaryWriter(stream);
            var header = new byte[80];
            Encoding.ASCII.GetBytes(SolidName ?? "", 0, Math.Min(80, (SolidName ?? "").Length), header, 0);
            b.Write(header);
            b.Write((uint)Triangles.Count);
            foreach (var t in Triangles)
            {
                foreach (var f in new[] { t.Normal.X, t.Normal.Y, t.Normal.Z, t.Vertex1.X, t.Vertex1.Y, t.Vertex1.Z,
                    t.Vertex2.X, t.Vertex2.Y, t.Vertex2.Z, t.Vertex3.X, t.Vertex3.Y, t.Vertex3.Z })
                    b.Write(f);
                b.Write((ushort)0);
            }
            b.Flush();
        }
    }
}
