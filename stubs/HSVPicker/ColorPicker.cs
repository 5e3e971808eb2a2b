// Stand-in for the HSV Picker package's ColorPicker, written from what src/ calls (global namespace, as src uses it).
using System;
using UnityEngine;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    [SerializeField] private Color color = Color.red;

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();
    public ColorPickerSetup Setup = new ColorPickerSetup();

    public Color CurrentColor
    {
        get => color;
        set
        {
            if (color == value)
                return;
            color = value;
            onValueChanged.Invoke(value);
        }
    }

    public void SetColorNoEvent(Color c)
    {
        color = c;
    }
}

[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{
}

[Serializable]
public class ColorPickerSetup
{
    public Color[] DefaultPresetColors = new Color[0];
}
