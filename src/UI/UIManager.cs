/*
 * Opens views from prefabs under Resources/UI through Create, which instantiates them under this
 * object. Dialogs form a stack in which normally only the top one is active. Popups are kept by
 * increasing ID, so several can be open at once and each is closed by its ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public class UIManager : MonoBehaviour
	{
		public static UIManager inst;

		public Toast toast;
		public PublicHUD publicHUD;
		public UIAtlas atlasLordTitle_UI;

		private List<Dialog> _dialogs = new List<Dialog>();
		private Dictionary<int, Popup> _popups = new Dictionary<int, Popup>();
		private int _lastPopupId = 0;

		// The animation and stack flags belong to the engine's transitions; a hidden dialog is shown again on close.
		public void OpenDlg(string dlgName, UIControler.UIParameter param = null, bool hideCurrent = true, bool addToStack = true, bool animate = true)
		{
			Dialog dlg = Create<Dialog>(dlgName);
			if (dlg == null)
				return;
			// With hideCurrent false, the dialog below stays active, yet CloseDlg still calls its
			// OnShow again later.
			if (hideCurrent && _dialogs.Count > 0)
			{
				Dialog current = _dialogs[_dialogs.Count - 1];
				current.OnHide(null);
				current.gameObject.SetActive(false);
			}
			_dialogs.Add(dlg);
			dlg.OnCreate(param);
			dlg.OnOpen(param);
			dlg.OnShow(param);
		}

		public void CloseDlg()
		{
			if (_dialogs.Count == 0)
				return;
			Dialog dlg = _dialogs[_dialogs.Count - 1];
			// The dialog leaves the stack before its hooks run, so a hook that opens or closes
			// dialogs sees the stack without it.
			_dialogs.Remove(dlg);
			dlg.OnHide(null);
			dlg.OnClose(null);
			Destroy(dlg.gameObject);
			if (_dialogs.Count > 0)
			{
				Dialog below = _dialogs[_dialogs.Count - 1];
				below.gameObject.SetActive(true);
				below.OnShow(null);
			}
		}

		public void OpenPopup(string popupName, UIControler.UIParameter param)
		{
			Popup popup = Create<Popup>(popupName);
			if (popup == null)
				return;
			// IDs start at 1 and only grow, so a closed popup's ID is not handed out again and a
			// stale ClosePopup call does nothing.
			popup.ID = ++_lastPopupId;
			_popups.Add(popup.ID, popup);
			popup.OnCreate(param);
			popup.OnOpen(param);
			popup.OnShow(param);
		}

		public void ClosePopup(int id, UIControler.UIParameter param = null)
		{
			Popup popup;
			if (!_popups.TryGetValue(id, out popup))
				return;
			_popups.Remove(id);
			popup.OnHide(param);
			popup.OnClose(param);
			Destroy(popup.gameObject);
		}

		private T Create<T>(string viewName) where T : UIControler
		{
			// A missing prefab, or one without a T component, logs an error and gives null, which
			// both Open methods treat as a no-op.
			GameObject view = Resources.Load("UI/" + viewName) as GameObject;
			if (view == null || view.GetComponent<T>() == null)
			{
				Debug.LogError("UIManager: no view for " + viewName);
				return null;
			}
			return Instantiate(view, transform).GetComponent<T>();
		}
	}
}
