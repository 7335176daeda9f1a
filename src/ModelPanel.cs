/*
 * Holds the move, rotate and scale editors for the selected model and closes itself when the
 * selection is cleared. Each toggle shows a tip through App.Instance.SetTips and turns its editor
 * on or off. The floor toggle sets MarkFloor on the selected model.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelPanel : MonoBehaviour
{
    public ModelPositionEditor goMove;
    public ModelRotateEditor goRotate;
    public ModelScaleEditor goScale;
    public Toggle toggleMove;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {
        StlModel.SelectedChanged += OnSelectChanged;
        // The first call applies the current selection, so the panel starts hidden when nothing is
        // selected.
        OnSelectChanged();
    }

    private void OnSelectChanged()
    {
        if (StlModel.Selected == null)
        {
            Hide();
        }
    }

    public void OnToggleMove(bool value)
    {
        App.Instance.SetTips(10112, 10113);

        goMove.gameObject.SetActive(value);
    }

    public void OnToggleRotate(bool value)
    {
        App.Instance.SetTips(10112, 10114);
        goRotate.gameObject.SetActive(value);
    }

    public void OnToggleScale(bool value)
    {
        App.Instance.SetTips(10112, 10115);
        goScale.gameObject.SetActive(value);
    }

    public void OnToggleFloor(bool value)
    {
        App.Instance.SetTips(10112, 10121);
        if (StlModel.Selected != null)
        {
            StlModel.Selected.MarkFloor = value;
        }

    }
}
