/*
 * Shows a boolean property in a Toggle, redrawing it whenever the property or its value changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BoolSettingItem : PropertyWidget {
    public Toggle valueText;

    protected override void OnPropertyChanged()
    {
        OnValueChanged();
    }

    protected override void OnValueChanged()
    {
        valueText.isOn = Convert.ToBoolean(Property.Value);
    }
}
