/*
 * A reusable list entry: Show sets a table text id, loads the icon texture from Resources by path
 * and stores a callback, which OnClick runs when one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemWidget : MonoBehaviour
{
    public RawImage icon;
    public Language text;

    private Action onclick;

    public void Show(int nameid, string iconpath, Action onclick)
    {
        text.Id = nameid;
        icon.texture = UnityEngine.Resources.Load<Texture2D>(iconpath);
        this.onclick = onclick;
    }

    public void OnClick()
    {
        if (onclick != null)
        {
            onclick();
        }
    }
}
