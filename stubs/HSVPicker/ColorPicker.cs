// Plain stand-in for the HSV Picker asset's ColorPicker (holds a colour and reports each change).
using UnityEngine;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    /// <summary>Unity's type is ColorChangedEvent (in src/ColorImage.cs, out of reach here); it is a UnityEvent&lt;Color&gt;.</summary>
    public UnityEvent<Color> onValueChanged = new UnityEvent<Color>();

    private Color _color = Color.white;

    /// <summary>Setting it raises onValueChanged with the new colour.</summary>
    public Color CurrentColor
    {
        get => _color;
        set
        {
            _color = value;
            onValueChanged.Invoke(value);
        }
    }
}
