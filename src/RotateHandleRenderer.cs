/*
 * Draws three coloured rings around a target in its local space and lets the user turn the target
 * by dragging on one of them. Update maps the viewer's mouse ray into the target's local frame and
 * picks a ring while the button is up. On each frame the button is held, it turns the ray's hit on
 * that ring's plane into an incremental change of target.localRotation. OnPostRender draws the
 * rings with immediate-mode GL and shows the selected one in yellow.
 */
using UnityEngine;

public class RotateHandleRenderer : MonoBehaviour
{
    public ModelViewer viewer;
    public Transform target;
    /// <summary>
    /// 0 means no ring; 1, 2 and 3 select the ring around local X, Y and Z, indexing NORMALS at
    /// selectAxis - 1.
    /// </summary>
    public int selectAxis = 0;
    private static readonly Vector3[] NORMALS = { new Vector3(1,0,0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
    /// <summary>
    /// Ring radius in the target's local units; the same value scales the drawn rings and sets the
    /// hit band in GetRotateType.
    /// </summary>
    public float size = 70;
    public Vector3 point1 { get; private set; }
    public Vector3 point2 { get; private set; }
    private Vector3 lastPoint = Vector3.zero;
    private Material material;
    private Vector2[] circle;

    public bool isPressed { get; private set; } = false;

    private void Awake()
    {
        Shader shader = Shader.Find("Hidden/Internal-Colored");
        material = new Material(shader);
        material.hideFlags = HideFlags.HideAndDontSave;
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        // With alpha blending, culling off and depth writes off, the rings draw as an overlay seen
        // from either side.
        material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        material.SetInt("_ZWrite", 0);
        // 101 points make 100 segments: point 100 lands on angle 2π, equal to point 0, which
        // closes the line strip.
        circle = new Vector2[101];
        for (int i = 0; i < 101; ++i)
        {
            var x = Mathf.Sin(i * 2 * Mathf.PI / 100);
            var y = Mathf.Cos(i * 2 * Mathf.PI / 100);
            circle[i] = new Vector2(x, y);
        }
    }

    /// <summary>
    /// Returns 1-3 for the first ring whose plane the ray hits within 10% of the ring radius, e.g.
    /// 63 to 77 when the radius is 70; returns 0 if none.
    /// </summary>
    static int GetRotateType(Ray ray, float radius)
    {
        int ret = 0;
        // The loop stops at the first hit, so where the bands overlap, X wins over Y and Y wins
        // over Z.
        for (int i = 0; i < 3 && ret == 0; ++i)
        {
            var plane = new Plane(NORMALS[i], Vector3.zero);
            if (plane.Raycast(ray, out float raydist))
            {
                var p = ray.GetPoint(raydist);
                var dis = p.magnitude / radius;
                if (dis > 0.9f && dis < 1.1f)
                {
                    ret = i + 1;
                }
            }
        }
        return ret;
    }

    private void Update()
    {
        if (target == null)
        {
            return;
        }
        var ray = viewer.GetMouseRay(out var inside);
        // In local space the rings lie on planes through the origin with the NORMALS as normals,
        // which both GetRotateType and the drag code rely on.
        var localtransform = target.worldToLocalMatrix;
        ray.origin = localtransform.MultiplyPoint(ray.origin);
        ray.direction = localtransform.MultiplyVector(ray.direction).normalized;
        if (!isPressed)
        {
            // The selection is frozen while pressed, so a drag keeps its axis even after the
            // cursor leaves the ring.
            selectAxis = inside ? GetRotateType(ray, size) : 0;
        }
        if (selectAxis != 0 && Input.GetMouseButton(0))
        {
            var dir = NORMALS[selectAxis - 1];
            var plane = new Plane(dir, Vector3.zero);
            plane.Raycast(ray, out float dist);
            // The hit is normalised onto the unit circle, since only its direction from the centre
            // matters for the angle.
            point2 = ray.GetPoint(dist).normalized;
            if (!isPressed)
            {
                point1 = point2;
                lastPoint = point2;
                isPressed = true;
            }
            else
            {
                // Projecting both points onto the ring plane makes FromToRotation turn only about
                // the chosen axis.
                var last = Vector3.ProjectOnPlane(lastPoint, dir);
                var curr = Vector3.ProjectOnPlane(point2, dir);
                // Applying the step since the previous frame, rather than since the press, lets
                // the rotation accumulate smoothly. The point is kept in the target's turned frame,
                // where the next frame's ray is taken.
                var step = Quaternion.FromToRotation(last, curr);
                target.localRotation *= step;
                lastPoint = Quaternion.Inverse(step) * point2;
            }
        }
        else
        {
            isPressed = false;
        }
        
    }

    void OnDestroy()
    {
        Destroy(material);
    }

    /// <summary>
    /// Unity calls OnPostRender only on scripts attached to a camera, after that camera renders.
    /// </summary>
    void OnPostRender()
    {
        if (material == null || target == null)
        {
            return;
        }
        GL.PushMatrix();
        material.SetPass(0);
        if (target != null)
        {
            // Scaling by size maps the unit-circle points onto rings of radius size in the
            // target's frame.
            GL.MultMatrix(target.localToWorldMatrix * Matrix4x4.Scale(Vector3.one * size));
        }

        GL.Begin(GL.LINE_STRIP);
        GL.Color(selectAxis == 1 ? new Color(1, 1, 0) : new Color(1, 0, 0));
        for (int i = 0; i < circle.Length; ++i)
        {
            // The X ring lies in the YZ plane (red), the Y ring in XZ (green) and the Z ring in XY
            // (blue).
            GL.Vertex3(0, circle[i].x, circle[i].y);
        }
        GL.End();

        GL.Begin(GL.LINE_STRIP);
        GL.Color(selectAxis == 2 ? new Color(1, 1, 0) : new Color(0, 1, 0));
        for (int i = 0; i < circle.Length; ++i)
        {
            GL.Vertex3(circle[i].x, 0, circle[i].y);
        }
        GL.End();

        GL.Begin(GL.LINE_STRIP);
        GL.Color(selectAxis == 3 ? new Color(1, 1, 0) : new Color(0, 0, 1));
        for (int i = 0; i < circle.Length; ++i)
        {
            GL.Vertex3(circle[i].x, circle[i].y, 0);
        }
        GL.End();

        GL.PopMatrix();
    }
}
