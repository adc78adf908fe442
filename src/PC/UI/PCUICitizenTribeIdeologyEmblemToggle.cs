/*
 * Toggle label with an extra emblem image; SetEmblemIcon swaps the sprite, hides the image for
 * null, and returns itself for chaining.
 */
using PC.Citizens;
using UnityEngine;

namespace PC.UI
{
	public class PCUICitizenTribeIdeologyEmblemToggle : PCUIToggleLabel
	{
		[SerializeField] UnityEngine.UI.Image EmblemIcon;

		public PCUIBasicLabel SetEmblemIcon(Sprite icon)
		{
			if (EmblemIcon)
			{
				if (EmblemIcon.sprite != icon)
				{
					EmblemIcon.sprite = icon;
				}

				EmblemIcon.gameObject.TrySetActive(icon != null);
			}
			return this;
		}
	}
}
