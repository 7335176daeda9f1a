/*
 * Draws the layers of a parsed G-code file as coloured line strips in immediate mode after the
 * attached camera has rendered. Each entry of layers holds the paths of one layer. Only layers
 * MinDisplayLayer through MaxDisplayLayer are drawn, and each path is its own strip, coloured by
 * its PathType.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;

public class GCodeRenderer : MonoBehaviour
{
    Material material;
    public List<IEnumerable<GCodeFile.LayerPath>> layers = new List<IEnumerable<GCodeFile.LayerPath>>();
    public Vector3 modelOffset;
    public Transform modelRoot;

    public int MaxDisplayLayer = 0;
    public int MinDisplayLayer = 0;

    /// <summary>
    /// Blends by source alpha, draws both faces and writes no depth, so the lines add nothing to
    /// the depth buffer.
    /// </summary>
    void Awake()
    {
        Shader shader = Shader.Find("Hidden/Internal-Colored");
        material = new Material(shader);
        material.hideFlags = HideFlags.HideAndDontSave;
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        material.SetInt("_ZWrite", 0);
    }

    void OnDestroy()
    {
        Destroy(material);
    }

    /// <summary>
    /// Every PathType that reaches OnPostRender needs an entry here, because the dictionary indexer
    /// throws for a missing key.
    /// </summary>
    static readonly Dictionary<GCodeFile.PathType, Color> m_mapColor = new Dictionary<GCodeFile.PathType, Color>()
    {
        { GCodeFile.PathType.First, new Color32(112, 200, 0, 255) },
        { GCodeFile.PathType.Skin, new Color32(112, 200, 0, 255) },
        { GCodeFile.PathType.Skirt, new Color32(112, 200, 0, 255) },
        { GCodeFile.PathType.Wall_Inner, new Color32(0, 12, 200, 255) },
        { GCodeFile.PathType.Wall_Outer, new Color32(0, 12, 200, 255) },
        { GCodeFile.PathType.Fill, new Color32(200, 0, 12, 255) },
        { GCodeFile.PathType.Support, new Color32(200, 0, 12, 255) },
    };

    void OnPostRender()
    {
        if (material == null || layers == null || layers.Count == 0) return;

        // The clamps write back into the public fields. With 10 layers, a Max of 15 and a Min of
        // 12 both become 9, so only the last layer is drawn.
        MaxDisplayLayer = Mathf.Clamp(MaxDisplayLayer, 0, layers.Count - 1);
        MinDisplayLayer = Mathf.Clamp(MinDisplayLayer, 0, MaxDisplayLayer);
        GL.PushMatrix();
        material.SetPass(0);

        if (modelRoot != null)
        {
            // Each vertex is first offset by modelOffset, then turned -90 degrees about X, then
            // placed by modelRoot. For example, (0,0,5) after the offset becomes (0,5,0).
            GL.MultMatrix(
                modelRoot.localToWorldMatrix *
                Matrix4x4.Rotate(Quaternion.Euler(-90, 0, 0)) *
                Matrix4x4.Translate(modelOffset));
        }
        for (int i = MinDisplayLayer; i <= MaxDisplayLayer; i++)
        {
            foreach (var p in layers[i])
            {
                Color color = m_mapColor[p.Type];
                GL.Begin(GL.LINE_STRIP);
                GL.Color(color);
                foreach (var vertex in p.Points)
                {
                    Vector3 vec = StlUtil.VEC(vertex);
                    GL.Vertex3(vec.x, vec.y, vec.z);
                }
                GL.End();
            }
        }

        GL.PopMatrix();
    }
}
