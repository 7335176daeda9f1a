/*
 * Shows and edits one IPropertyItem, using a toggle for bool, a dropdown for enums and a text
 * field for every other type. Assigning Property moves the ValueChanged subscription to the new
 * item and sets the label. OnPropertyChanged then picks and configures the editor, and
 * OnValueChanged copies the current value into it. User edits come back through the listeners
 * registered in Start into SetValue, which checks the type and passes the value through the item's
 * Validate before storing it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PropertyWidget : MonoBehaviour
{
    public Language keyText;
    public Toggle boolEditor;
    public TMP_InputField textEditor;
    public TMP_Dropdown enumEditor;
    /// <summary>
    /// Backing field for Property; the setter keeps the ValueChanged handler attached only to the
    /// current item.
    /// </summary>
    private IPropertyItem property;

    private void Start()
    {
        boolEditor.onValueChanged.AddListener((i) =>
        {
            SetValue(boolEditor.isOn);
        });
        textEditor.onEndEdit.AddListener((i) =>
        {
            try
            {
                // Parses the typed text into the property's type, e.g. "12" for an int property;
                // if conversion throws, as for "abc", the catch restores the text of the current
                // value.
                SetValue(Convert.ChangeType(textEditor.text, Property.Type));
            }
            catch
            {
                textEditor.text = Convert.ToString(Property.Value);
            }
        });
        enumEditor.onValueChanged.AddListener((i) =>
        { 
            var array = Enum.GetValues(Property.Type);
            // Dropdown indices follow the order of Enum.GetValues, which is the same order
            // OnPropertyChanged used to build the options, so index i maps to element i.
            if (enumEditor.value >= 0 && enumEditor.value < array.Length)
            {
                SetValue(array.GetValue(enumEditor.value));
            }
        });
    }

    public IPropertyItem Property
    {
        get => property;
        set
        {
            // Reassigning the same item does nothing, so the handler is never subscribed twice.
            if (property != value)
            {
                if (property != null)
                {
                    property.ValueChanged -= OnValueChanged;
                }
                property = value;
                if (property != null)
                {
                    gameObject.SetActive(true);
                    keyText.Id = property.DisplayName;
                    property.ValueChanged += OnValueChanged;
                }
                else
                {
                    gameObject.SetActive(false);
                }
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Bool is excluded because it has its own toggle editor; other primitives, string, decimal and
    /// DateTime can be parsed from text.
    /// </summary>
    public bool IsStringType(Type type) => (type.IsPrimitive && type != typeof(bool)) || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);

    protected virtual void OnPropertyChanged()
    {
        if (Property == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            if (Property.Type == typeof(bool))
            {
                boolEditor.gameObject.SetActive(true);
                boolEditor.interactable = !Property.IsReadOnly;
                textEditor.gameObject.SetActive(false);
                enumEditor.gameObject.SetActive(false);
            }
            else if (Property.Type.IsEnum)
            {
                boolEditor.gameObject.SetActive(false);
                textEditor.gameObject.SetActive(false);
                enumEditor.gameObject.SetActive(true);
                enumEditor.interactable = !Property.IsReadOnly;
                // Options are rebuilt each time, so a widget reused for another enum type does not
                // keep the old names.
                enumEditor.options.Clear();
                var array = Enum.GetValues(Property.Type);
                foreach (var i in array)
                {
                    enumEditor.options.Add(new TMP_Dropdown.OptionData(i.ToString()));
                }
            }
            else
            {
                boolEditor.gameObject.SetActive(false);
                textEditor.gameObject.SetActive(true);
                textEditor.interactable = !Property.IsReadOnly;
                enumEditor.gameObject.SetActive(false);
            }
            OnValueChanged();
        }
    }

    protected virtual void OnValueChanged()
    {
        if (Property == null)
        {
            return;
        }
        if (Property.Type == typeof(bool))
        {
            boolEditor.isOn = (bool)Property.Value;
        }
        else if (Property.Type.IsEnum)
        {
            // Finds the value's position in the same Enum.GetValues order that was used to fill
            // the options.
            enumEditor.value = Array.IndexOf(Enum.GetValues(Property.Type), Property.Value);
            enumEditor.RefreshShownValue();
        }
        else
        {
            // Types that IsStringType rejects, such as structs or classes other than string, are
            // still shown through Convert.ToString but cannot be typed into.
            textEditor.readOnly = !IsStringType(Property.Type);
            textEditor.text = Convert.ToString(Property.Value);
        }
    }

    protected bool SetValue(object value)
    {
        if (Property == null)
        {
            return false;
        }
        // Null is rejected for value types; for reference types it still goes through Validate.
        if (value == null)
        {
            if(Property.Type.IsValueType)
            {
                return false;
            }
            else
            {
                Property.Value = Property.Validate(value);
                return true;
            }
        }
        else if (Property.Type.IsAssignableFrom(value.GetType()))
        {
            Property.Value = Property.Validate(value);
            return true;
        }
        return false;
    }
}
