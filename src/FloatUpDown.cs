/*
 * Wraps an InputField as a numeric up/down control. Input is limited to decimal characters, each
 * text change raises onValueChanged with the control itself, and the buttons add or subtract step.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FloatUpDown : MonoBehaviour {
	public InputField input;
	public event Action<FloatUpDown> onValueChanged;

	public float step = 1;

	public bool isFocused {
		get
		{
			return input.isFocused;
		}
	}

	/// <summary>
	/// Reading throws on text that is not a number, such as an empty field; writing keeps two
	/// decimals.
	/// </summary>
	public float value {
		get
		{
			return float.Parse(input.text);
		}
		set
		{
			input.text = value.ToString("F2");
		}
	}

    private void Awake()
    {
		input.characterValidation = InputField.CharacterValidation.Decimal;
        input.onValueChanged.AddListener(onTextChanged);
    }

    private void onTextChanged(string text)
    {
        if (onValueChanged != null)
        {
           onValueChanged(this);
        }
    }

    // An empty or partly typed field steps from 0.
    public void OnUpCLick() {
		value = (float.TryParse(input.text, out var v) ? v : 0) + step;
	}

	public void OnDownCLick() {
		value = (float.TryParse(input.text, out var v) ? v : 0) - step;
	}
}
