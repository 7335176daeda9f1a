using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxMilia.Stl;
using Num = System.Numerics;

/// <summary>
/// Conversions between STL files (right-handed, Z up, millimetres) and Unity's left-handed frame,
/// which differ by the sign of X.
/// </summary>
public static class StlUtil
{
    /// <summary>
    /// Unity meshes index their vertices with 16 bits.
    /// </summary>
    const int MaxVertices = 65535;

    static Num.Vector3 Point(StlVertex v) => new Num.Vector3(v.X, v.Y, v.Z);

    public static Bounds GetBounds(StlFile file)
    {
        var points = file.Triangles.SelectMany(t => new[] { t.Vertex1, t.Vertex2, t.Vertex3 }).Select(v => new Vector3(v.X, v.Y, v.Z));
        var bounds = new Bounds(points.First(), Vector3.zero);
        foreach (var p in points)
        {
            bounds.Encapsulate(p);
        }
        return bounds;
    }

    public static Vector3 VEC(Num.Vector3 v)
    {
        return new Vector3(-v.X, v.Y, v.Z);
    }

    /// <summary>
    /// Meshes of the triangles moved by offset. Negating X mirrors them, so each triangle's winding
    /// is reversed to keep its faces outward.
    /// </summary>
    public static IEnumerable<Mesh> ToMesh(StlFile file, Vector3 offset)
    {
        var move = new Num.Vector3(offset.x, offset.y, offset.z);
        for (int start = 0; start < file.Triangles.Count; start += MaxVertices / 3)
        {
            var vertices = file.Triangles.Skip(start).Take(MaxVertices / 3)
                .SelectMany(t => new[] { t.Vertex1, t.Vertex3, t.Vertex2 })
                .Select(v => VEC(Point(v) + move)).ToArray();
            yield return new Mesh() { vertices = vertices, triangles = Enumerable.Range(0, vertices.Length).ToArray() };
        }
    }

    public static StlFile Merge(IEnumerable<StlFile> files, string name)
    {
        var merged = new StlFile() { SolidName = name };
        foreach (var file in files)
        {
            merged.Triangles.AddRange(file.Triangles);
        }
        return merged;
    }

    public static Matrix4x4 CreateMatrix(Vector3 localPosition, Vector3 localEulerAngles, Vector3 localScale)
    {
        return Matrix4x4.TRS(localPosition, Quaternion.Euler(localEulerAngles), localScale);
    }

    /// <summary>
    /// The triangles moved by offset, then by the matrix in Unity's frame, back in STL coordinates.
    /// </summary>
    public static StlFile Bake(StlFile file, Vector3 offset, Matrix4x4 matrix)
    {
        var move = new Num.Vector3(offset.x, offset.y, offset.z);
        Num.Vector3 Apply(StlVertex v)
        {
            var p = matrix.MultiplyPoint(VEC(Point(v) + move));
            return new Num.Vector3(-p.x, p.y, p.z);
        }
        var baked = new StlFile() { SolidName = file.SolidName };
        foreach (var t in file.Triangles)
        {
            Num.Vector3 a = Apply(t.Vertex1), b = Apply(t.Vertex2), c = Apply(t.Vertex3);
            var n = Num.Vector3.Normalize(Num.Vector3.Cross(b - a, c - a));
            baked.Triangles.Add(new StlTriangle(new StlNormal(n.X, n.Y, n.Z), new StlVertex(a.X, a.Y, a.Z), new StlVertex(b.X, b.Y, b.Z), new StlVertex(c.X, c.Y, c.Z)));
        }
        return baked;
    }
}
