using UnityEngine;

namespace UI
{
	// The HUD lives outside this code; the chat only tells its mini chat which channel to show.
	public class PublicHUD : MonoBehaviour
	{
		public ChatMiniDlg chatMiniDlg;
	}

	public class ChatMiniDlg : MonoBehaviour
	{
		public bool isKingdomChannel = true;
	}
}
