/*
 * Lazily creates and caches one ColorPresetList per id in a static dictionary, so every caller
 * asking for the same id shares one list.
 */
using System.Collections.Generic;

namespace Assets.HSVPicker
{
	public static class ColorPresetManager
	{
		#region static members

		static Dictionary<string, ColorPresetList> _presets = new Dictionary<string, ColorPresetList>();

		public static ColorPresetList Get(string listId = "default")
		{
			ColorPresetList list;
			if (!_presets.TryGetValue(listId, out list))
			{
				list = new ColorPresetList(listId);
				_presets.Add(listId, list);
			}

			return list;
		}

		#endregion
	}
}
