/*
 * Shows a toast for 4 seconds: the translated title, a newline, then the content.
 */
using UI;

public class ToastManager
{
	public static readonly ToastManager Instance = new ToastManager();

	public void AddBasicToast(string icon, string titleTerm, string content)
	{
		UIManager.inst.toast.Show(Utils.XLAT(titleTerm) + "\n" + content, icon, 4f, false);
	}
}
