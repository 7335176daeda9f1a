/*
 * Binds three number inputs to the local Euler angles of the selected model. The angles are
 * written on the frame after an edit, and otherwise mirrored into the unfocused inputs. The editor
 * also shows the rotate handle while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelRotateEditor : MonoBehaviour
{
    public RotateHandleRenderer handleRenderer;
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
            handleRenderer.target = t;
            // The selected model's own component is switched off while the handle is pressed and
            // back on otherwise.
            StlModel.Selected.enabled = !handleRenderer.isPressed;
        }

        if (dirty)
        {
            // All three axes are written together, so one edit also reapplies the other two as
            // shown.
            t.localEulerAngles = new Vector3(input_x.value, input_y.value, input_z.value);
            dirty = false;
        }
        else
        {
            if (!input_x.isFocused)
            {
                // Unity reports Euler angles in the range 0 to 360, so an entered -30 reads back
                // as 330 once the field loses focus.
                input_x.value = t.localEulerAngles.x;
            }
            if (!input_y.isFocused)
            {
                input_y.value = t.localEulerAngles.y;
            }
            if (!input_z.isFocused)
            {
                input_z.value = t.localEulerAngles.z;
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
        StlModel.Selected.transform.localEulerAngles = Vector3.zero;
    }
}
