/*
 * Binds two sets of inputs to the scale of the selected model. One set holds scale factors. The
 * other holds sizes, equal to the factor times Bound.size, so Bound.size is taken as the size at
 * scale 1. With the lock on, an edit sets a uniform scale at once; otherwise it raises a dirty
 * flag for the next Update. When nothing is dirty, Update refreshes every unfocused input from the
 * model.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelScaleEditor : MonoBehaviour
{
    public FloatUpDown input_size_x;
    public FloatUpDown input_size_y;
    public FloatUpDown input_size_z;
    public FloatUpDown input_x;
    public FloatUpDown input_y;
    public FloatUpDown input_z;
    public Toggle lock_scale;

    bool dirty_scale;
    bool dirty_size;

    void Awake()
    {
        input_x.onValueChanged += OnTextChangedScale;
        input_y.onValueChanged += OnTextChangedScale;
        input_z.onValueChanged += OnTextChangedScale;
        input_size_x.onValueChanged += OnTextChangedSizeX;
        input_size_y.onValueChanged += OnTextChangedSizeY;
        input_size_z.onValueChanged += OnTextChangedSizeZ;
    }

    void Update()
    {
        if (StlModel.Selected == null) return;
        var t = StlModel.Selected.transform;
        // A scale edit wins over a size edit in the same frame. dirty_size stays set and is
        // applied on the following frame.
        if (dirty_scale)
        {
            t.localScale = new Vector3(input_x.value, input_y.value, input_z.value);
            dirty_scale = false;
        }
        else if (dirty_size)
        {
            var b = StlModel.Selected.Bound;
            // With a Bound.size.x of 50, entering a width of 80 gives an X scale of 1.6.
            t.localScale = new Vector3(input_size_x.value / b.size.x, input_size_y.value / b.size.y, input_size_z.value / b.size.z);
            dirty_size = false;
        }
        else
        {
            var b = StlModel.Selected.Bound;
            if (!input_size_x.isFocused)
            {
                // With a scale of 2 and a Bound.size.x of 50, the width shows 100.
                input_size_x.value = t.localScale.x * b.size.x;
            }
            if (!input_size_y.isFocused)
            {
                input_size_y.value = t.localScale.y * b.size.y;
            }
            if (!input_size_z.isFocused)
            {
                input_size_z.value = t.localScale.z * b.size.z;
            }
            if (!input_x.isFocused)
            {
                input_x.value = t.localScale.x;
            }
            if (!input_y.isFocused)
            {
                input_y.value = t.localScale.y;
            }
            if (!input_z.isFocused)
            {
                input_z.value = t.localScale.z;
            }
        }
    }

    public void OnTextChangedScale(FloatUpDown value)
    {
        if (lock_scale.isOn && StlModel.Selected != null)
        {
            // With the lock on, the value of the edited field becomes the scale on all three axes.
            var v = value.value;
            StlModel.Selected.transform.localScale = new Vector3(v, v, v);
        }
        else
        {
            dirty_scale = true;
        }
    }

    public void OnTextChangedSizeX(FloatUpDown value)
    {
        if (lock_scale.isOn && StlModel.Selected != null)
        {
            var b = StlModel.Selected.Bound;
            // With the lock on, the other axes follow in proportion. A width of 80 over a
            // Bound.size.x of 50 gives 1.6 on every axis.
            var v = value.value / b.size.x;
            StlModel.Selected.transform.localScale = new Vector3(v, v, v);
        }
        else
        {
            dirty_size = true;
        }
    }

    public void OnTextChangedSizeY(FloatUpDown value)
    {

        if (lock_scale.isOn && StlModel.Selected != null)
        {
            var b = StlModel.Selected.Bound;
            var v = value.value / b.size.y;
            StlModel.Selected.transform.localScale = new Vector3(v, v, v);
        }
        else
        {
            dirty_size = true;
        }
    }

    public void OnTextChangedSizeZ(FloatUpDown value)
    {
        if (lock_scale.isOn && StlModel.Selected != null)
        {
            var b = StlModel.Selected.Bound;
            var v = value.value / b.size.z;
            StlModel.Selected.transform.localScale = new Vector3(v, v, v);
        }
        else
        {
            dirty_size = true;
        }
    }

    public void Reset()
    {
        if (StlModel.Selected == null) return;
        StlModel.Selected.transform.localScale = Vector3.one;
    }

    public void Max()
    {
        if (StlModel.Selected == null) return;
        var printBound = ConfigureData.Instance.GetPrintBound();
        var objectBound = StlModel.Selected.Bound;
        // The smallest of the three ratios is the largest uniform scale that keeps every axis
        // inside the print bound. Bounds of 200, 200 and 180 with a model of 50, 40 and 60 give
        // ratios of 4, 5 and 3, so the scale is 3.
        float scale = Mathf.Min(printBound.size.x / objectBound.size.x,
            printBound.size.y / objectBound.size.y,
            printBound.size.z / objectBound.size.z);
        StlModel.Selected.transform.localScale = Vector3.one * scale;
    }
}
