/*
 * Turns pointer drags and the scroll wheel into rotation, panning and scaling of target, and sets
 * preset views. A drag only counts after a pointer-down on this object, and releasing both buttons
 * ends it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ModelController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Camera camera;
    public float speed = 1;
    public Transform target;

    private bool isDragging;
    private Vector2 lastpos;

    public void OnPointerDown(PointerEventData eventData)
    {
        lastpos = eventData.position;
        isDragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;
    }

    void Update()
    {
        // Mouse button 1(右键) 来旋转对象
        // Mouse button 2(中键) 来平移对象
        if (Input.GetMouseButton(1))
        {
            if (!isDragging)
            {
                return;
            }
            // 右键
            Vector2 pos = Input.mousePosition;
            Vector2 diff = pos - lastpos;

            // Rotation is about world axes. Vertical mouse motion pitches about X and horizontal
            // motion yaws about Y, each pixel worth speed degrees.
            target.Rotate(diff.y * speed, -diff.x * speed, 0, Space.World);

            lastpos = pos;
        }
        else if (Input.GetMouseButton(2))
        {
            if (!isDragging)
            {
                return;
            }
            // 中键
            Vector2 pos = Input.mousePosition;
            Vector2 diff = pos - lastpos;

            // Panning moves one world unit per pixel along the camera's up and right axes, and it
            // ignores speed.
            target.Translate(camera.transform.up * diff.y + camera.transform.right * diff.x, Space.World);

            lastpos = pos;
        }
        else
        {
            isDragging = false;
        }

        if (Input.mouseScrollDelta.y != 0)
        {
            // Scaling by exp(delta/50) keeps the scale positive and makes opposite scrolls cancel
            // out. One notch up multiplies the scale by about 1.02.
            target.localScale = Vector3.Scale(target.localScale, Vector3.one * Mathf.Exp(Input.mouseScrollDelta.y / 50));
        }
    }

    public void SetCamera(int mode)
    {

        switch (mode)
        {
            case 0:
                // 默认视图
                target.rotation = Quaternion.Euler(-5, -25, 0);
                target.localPosition = Vector3.zero;
                // 设置合适的大小, 保证三边之和在 360 左右
                Vector3 s = ConfigureData.Instance.GetPrintBound().size;
                // A print bound of 200 by 200 by 200 gives 360/600, which is a scale of 0.6. The
                // other modes change only the rotation, and unknown modes do nothing.
                float rscale = 360f / (s.x + s.y + s.z);
                target.localScale = new Vector3(rscale, rscale, rscale);
                break;
            case 1:
                // 顶视图
                target.rotation = Quaternion.Euler(-90, 0, 0);
                break;
            case 2:
                // 前视图
                target.rotation = Quaternion.identity;
                break;
            case 3:
                // 侧视图
                target.rotation = Quaternion.Euler(0, 90, 0);
                break;
        }
    }
}
