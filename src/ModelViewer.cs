/*
 * Shows the output of modelCamera in a RawImage and turns mouse input over it into rays and click
 * events. Update keeps a RenderTexture sized to the pixel rect of the image. GetMouseRay maps the
 * mouse into the pixel space of that texture. A left press and release at the same spot inside the
 * rect raycasts the scene and passes the hit to OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModelViewer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Camera modelCamera;
    public RawImage target;
    private RenderTexture renderTexture;
    private Vector3 down_pos;
    public event Action<RaycastHit> OnClick;

    void Update()
    {
        if (modelCamera == null)
        {
            modelCamera = Camera.main;
        }
        if (target != null)
        {
            var size = target.GetPixelAdjustedRect().size;
            // The texture is rebuilt, and the old one destroyed, only when the pixel size of the
            // image changes.
            if (renderTexture == null || (int)size.x != renderTexture.width || (int)size.y != renderTexture.height)
            {
                Destroy(renderTexture);
                renderTexture = new RenderTexture((int)size.x, (int)size.y, 1);
                modelCamera.targetTexture = renderTexture;
                target.texture = renderTexture;
            }
        }

        // 获取坐标
        RectTransform rt = GetComponent<RectTransform>();
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out pos);
        pos += rt.rect.size / 2;
    }


    void OnDestroy()
    {
        Destroy(renderTexture);
    }

    public Ray GetMouseRay(out bool inside)
    {
        RectTransform rt = GetComponent<RectTransform>();
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out pos);
        inside = rt.rect.Contains(pos);
        // Local points are measured from the pivot. With a centred pivot on an 800 by 600 rect,
        // the bottom-left corner at (-400,-300) becomes (0,0), the bottom-left pixel of the
        // camera.
        pos += rt.rect.size / 2;
        Ray mray = modelCamera.ScreenPointToRay(pos);

        return mray;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (OnClick != null)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (modelCamera != null)
                {
                    down_pos = Input.mousePosition;
                }
            }
        }
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if (OnClick != null)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Any mouse movement between press and release counts as a drag and raises no
                // click.
                if (modelCamera != null && down_pos == Input.mousePosition)
                {
                    Ray mray = GetMouseRay(out var inside);
                    if (inside)
                    {
                        // When nothing is hit, OnClick still fires with a default hit whose
                        // collider is null.
                        Physics.Raycast(mray, out var hit);
                        OnClick(hit);
                    }
                }
            }
        }
    }
}
