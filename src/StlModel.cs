using System;
using UnityEngine;
using IxMilia.Stl;

/// <summary>
/// A loaded model under the models root. Bound and Offset are in STL coordinates: the bound is
/// centred on X and Y and starts at Z=0, and Offset moves the file's triangles into it.
/// </summary>
public class StlModel : MonoBehaviour
{
    private static StlModel selected;
    public static event Action SelectedChanged;

    public StlFile StlFile;
    public Bounds Bound;
    public Vector3 Offset;
    public bool MarkFloor;

    public static StlModel Selected
    {
        get => selected;
        set
        {
            if (!ReferenceEquals(selected, value))
            {
                selected = value;
                if (SelectedChanged != null)
                {
                    SelectedChanged();
                }
            }
        }
    }

    /// <summary>
    /// A new StlFile of the model's triangles as they now stand under the models root.
    /// </summary>
    public StlFile ApplyTransform()
    {
        return StlUtil.Bake(StlFile, Offset, StlUtil.CreateMatrix(transform.localPosition, transform.localEulerAngles, transform.localScale));
    }
}
