/*
 * Base classes for views: each controller gets empty virtual hooks, which UIManager calls as
 * OnCreate, OnOpen and OnShow on opening and as OnHide and OnClose on closing; Popup adds the ID
 * that UIManager assigns.
 */
using UnityEngine;

namespace UI
{
	// A view's controller; UIManager drives its lifecycle.
	public class UIControler : MonoBehaviour
	{
		public class UIParameter {}

		public virtual void OnCreate(UIParameter orgParam) {}
		public virtual void OnOpen(UIParameter orgParam) {}
		public virtual void OnShow(UIParameter orgParam) {}
		public virtual void OnHide(UIParameter orgParam) {}
		public virtual void OnClose(UIParameter orgParam) {}
	}

	public class Dialog : UIControler
	{
		public class DialogParameter : UIParameter {}
	}

	public class Popup : UIControler
	{
		public class PopupParameter : UIParameter {}

		public int ID;
	}
}
