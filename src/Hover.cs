using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Swaps target's colour (this object's Graphic unless another is set) while the pointer is over
/// it. On exit it restores the colour seen on enter.
/// </summary>
public class Hover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Graphic target;
    public Color color;
    private Color oldcolor;

    void Awake()
    {
        if (target == null) target = GetComponent<Graphic>();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        oldcolor = target.color;
        target.color = color;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        target.color = oldcolor;
    }
}
