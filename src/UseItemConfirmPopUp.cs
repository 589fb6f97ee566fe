/*
 * OnShow stores the parameter, finds the item in config and its owned count in DBManager;
 * OnUseClick builds its request from these, so it relies on OnShow having run.
 */
using System;
using System.Collections;
using DB;
using UI;

// Asks before using an item; the use button uses one on the server, then calls back.
public class UseItemConfirmPopUp : Popup
{
	public class Parameter : PopupParameter
	{
		public string itemID;
		public string buttonLabel;
		public Hashtable param;
		public Action onUseCallBack;
	}

	public UILabel itemName;
	public UILabel itemCount;
	public UILabel useButtonLabel;

	private Parameter _param;
	private ItemStaticInfo _item;

	public override void OnShow(UIParameter orgParam)
	{
		base.OnShow(orgParam);
		_param = (Parameter)orgParam;
		_item = ConfigManager.inst.DB_Items.GetItem(_param.itemID);
		ConsumableItemData data = DBManager.inst.DB_Item.Get(_item.internalId);
		itemName.text = _item.LocName;
		// An item the player has no record of shows 0.
		itemCount.text = (data != null ? data.quantity : 0).ToString();
		useButtonLabel.text = _param.buttonLabel;
	}

	public void OnUseClick()
	{
		// The caller's hashtable is copied so the added keys leave it unchanged; a null param
		// makes this constructor throw.
		Hashtable postData = new Hashtable(_param.param);
		postData["item_id"] = _item.internalId;
		postData["amount"] = 1;
		MessageHub.inst.GetPortByAction("Item:useConsumableItem").SendRequest(postData, (bool ok, object data) =>
		{
			// On failure the popup stays open and the callback does not run.
			if (!ok)
				return;
			UIManager.inst.ClosePopup(ID);
			if (_param.onUseCallBack != null)
				_param.onUseCallBack();
		}, true);
	}

	public void OnCloseClick()
	{
		UIManager.inst.ClosePopup(ID);
	}
}
