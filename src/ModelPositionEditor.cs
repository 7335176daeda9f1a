/*
 * Binds three number inputs to the local position of the selected model in both directions, and
 * shows the move handle while enabled. An edit only marks the editor dirty. The next Update writes
 * all three inputs into the position. Otherwise Update copies the position back into each
 * unfocused input, so typing is not overwritten.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelPositionEditor : MonoBehaviour
{
    public MoveHandleRenderer handleRenderer;
    public FloatUpDown input_x;
    public FloatUpDown input_y;
    public FloatUpDown input_z;

    bool dirty;

    void Awake()
    {
        input_x.onValueChanged += OnValueChanged;
        input_y.onValueChanged += OnValueChanged;
        input_z.onValueChanged += OnValueChanged;
    }

    private void OnEnable()
    {
        if (handleRenderer != null)
        {
            handleRenderer.enabled = true;
        }
    }

    private void OnDisable()
    {
        if (handleRenderer != null)
        {
            // With target null, the OnPostRender of the handle returns before it moves anything.
            handleRenderer.target = null;
            handleRenderer.enabled = false;
        }
    }

    void Update()
    {
        if (StlModel.Selected == null) return;
        var t = StlModel.Selected.transform;
        if (handleRenderer != null)
        {
            // The target is set every frame, so the handle follows a change of selection.
            handleRenderer.target = t;
        }

        if (dirty)
        {
            t.localPosition = new Vector3(input_x.value, input_y.value, input_z.value);
            dirty = false;
        }
        else
        {
            if (!input_x.isFocused)
            {
                input_x.value = t.localPosition.x;
            }
            if (!input_y.isFocused)
            {
                input_y.value = t.localPosition.y;
            }
            if (!input_z.isFocused)
            {
                input_z.value = t.localPosition.z;
            }
        }
    }

    public void OnValueChanged(FloatUpDown value)
    {
        dirty = true;
    }

    public void Reset()
    {
        if (StlModel.Selected == null) return;
        StlModel.Selected.transform.localPosition = Vector3.zero;
    }
}
