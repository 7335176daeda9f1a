/*
 * Shows a property's value as text in an InputField, redrawing it whenever the property or its
 * value changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DoubleSettingItem : PropertyWidget {
    public InputField valueText;

    protected override void OnPropertyChanged()
    {
        OnValueChanged();
    }

    protected override void OnValueChanged()
    {
        valueText.text = Convert.ToString(Property.Value);
    }
}
