/*
 * Holds a named, mutable list of colors and raises OnColorsUpdated with that same list after each
 * add or replacement.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;

namespace Assets.HSVPicker
{
	public class ColorPresetList
	{
		public string ListId { get; private set; }
		public List<Color> Colors { get; private set; }
		public event UnityAction<List<Color>> OnColorsUpdated;
		/// <summary>
		/// A null argument gets a fresh list. A passed list is kept by reference, so changes made
		/// to it elsewhere raise no event.
		/// </summary>
		public ColorPresetList(string listId, List<Color> colors = null)
		{
			if (colors == null)
			{

				colors = new List<Color>();
			}
			Colors = colors;
			ListId = listId;
		}

		public void AddColor( Color color )
		{
			Colors.Add( color );
			OnColorsUpdated?.Invoke( Colors );
		}

		public void UpdateList(IEnumerable<Color> colors)
		{
			Colors.Clear();
			Colors.AddRange(colors);
			OnColorsUpdated?.Invoke(Colors);
		}
	}
}
