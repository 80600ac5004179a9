/*
 * Keeps an Image's color matching a ColorPicker, subscribing in Awake and unsubscribing in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// A concrete serializable subclass, so a Color event can be shown and wired in the inspector.
/// </summary>
[System.Serializable] public class ColorChangedEvent : UnityEvent<Color> {}
        [RequireComponent(typeof(Image))]
    public class ColorImage : MonoBehaviour
    {
        public ColorPicker picker;
		private Image image;

		private void Awake()
		{
			image = GetComponent<Image>();
			picker.onValueChanged.AddListener(ColorChanged);
		}

		private void OnDestroy()
		{
			picker.onValueChanged.RemoveListener(ColorChanged);
		}

		private void ColorChanged(Color newColor)
		{
			image.color = newColor;
		}
    }
