using UnityEngine;

namespace UI
{
	// The game's toast: a label shown for some seconds of game time.
	public class Toast : MonoBehaviour
	{
		public UILabel label;
		public UISprite icon;

		private float _hideTime = 0f;

		public void Show(string text, string iconName, float seconds, bool important)
		{
			label.text = text;
			icon.spriteName = iconName;
			label.gameObject.SetActive(true);
			_hideTime = Time.time + seconds;
		}

		void Update()
		{
			if (label.gameObject.activeSelf && Time.time >= _hideTime)
				label.gameObject.SetActive(false);
		}
	}
}
