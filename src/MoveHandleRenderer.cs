/*
 * Lets the left mouse button drag target within the z = 0 plane of space, and draws the drag as
 * two lines after the camera renders. On each frame of the press, the mouse ray from viewer is cut
 * with that plane. The hit, in the local coordinates of space, is compared with the hit from the
 * first frame.
 */
using UnityEngine;

public class MoveHandleRenderer : MonoBehaviour
{
    public ModelViewer viewer;
    public Transform space;
    public Transform target;

    Vector3 pos;

    public Vector3 point1 { get; private set; }
    public Vector3 point2 { get; private set; }
    public bool isPressed { get; private set; }

    Material material;
    void Awake()
    {
        Shader shader = Shader.Find("Hidden/Internal-Colored");
        material = new Material(shader);
        material.hideFlags = HideFlags.HideAndDontSave;
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        material.SetInt("_ZWrite", 0);
        material.SetInt("_ZTest", 0);
    }

    void OnDestroy()
    {
        Destroy(material);
    }

    void OnPostRender()
    {
        // A release, or a missing space or target, ends the drag, so the next press records a new
        // start.
        if (material == null || space == null || target == null || !Input.GetMouseButton(0))
        {
            isPressed = false;
            return;
        }

        var ray = viewer.GetMouseRay(out var inside);

        var plane = space.localToWorldMatrix.TransformPlane(new Plane(new Vector3(0, 0, 1), new Vector3(0, 0, 0)));
        // The return value is unused. Unity still sets enter to the signed distance when the plane
        // is behind the ray, and to zero when the ray is parallel, which leaves point2 at the ray
        // origin.
        plane.Raycast(ray, out var enter);
        point2 = space.worldToLocalMatrix.MultiplyPoint(ray.origin + ray.direction * enter);
        // On the first frame of a press, the start position and start hit are recorded. Later
        // frames move target by the offset from that start, so the model does not jump to the
        // cursor. A press outside the viewer starts no drag.
        if (!isPressed)
        {
            if (!inside) return;
            isPressed = true;
            pos = target.localPosition;
            point1 = point2;
        }

        target.localPosition = pos + (point2 - point1);

        material.SetPass(0);
        // The red line shows the X offset and the green line the Y offset from the start position,
        // both lifted slightly off the plane.
        float z = 0.001f;

        GL.PushMatrix();
        GL.MultMatrix(space.localToWorldMatrix);
        GL.Begin(GL.LINES);
        GL.Color(new Color(1, 0, 0));
        GL.Vertex3(pos.x, pos.y, z);
        GL.Vertex3(pos.x + point2.x - point1.x, pos.y, z);
        GL.End();

        GL.Begin(GL.LINES);
        GL.Color(new Color(0, 1, 0));
        GL.Vertex3(pos.x, pos.y, z);
        GL.Vertex3(pos.x, pos.y + point2.y - point1.y, z);
        GL.End();

        GL.PopMatrix();
    }
}
