/*
 * Popup that shows one lord title's avatar, name, description and benefit rows, and lets the
 * player activate that title. OnShow takes the title id from its Parameter and points the pool at
 * the row prefab and grid. It then fills the header and rebuilds the benefit rows. OnHide returns
 * every row to the pool. Activation goes through the payload, and the popup closes only when the
 * callback reports success. The view button closes this popup before opening the full lord title
 * dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class LordTitleDetailPopup : Popup
{
	public class Parameter : UI.Popup.PopupParameter
	{
		public int lordTitleId = 0;
	}

	[SerializeField]
	private UISprite _textureAvatorIcon;
	[SerializeField]
	private UILabel _labelAvatorName;
	[SerializeField]
	private UILabel _labelAvatorDescription;
	[SerializeField]
	private UIButton _buttonActivateAvator;
	
	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]
	private UIGrid _grid;
	[SerializeField]
	private GameObject _itemPrefab;
	
	private int _lordTitleId = 0;
	private Dictionary<int, LordTitleBenefitSolt> _itemDict = new Dictionary<int, LordTitleBenefitSolt>();
	private GameObjectPool _itemPool = new GameObjectPool();
	
	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);

		_itemPool.Initialize(_itemPrefab, _grid.gameObject);
		// When the parameter is missing or of another type, the previous _lordTitleId is kept,
		// which is 0 on the first show.
		Parameter param = orgParam as Parameter;
		if(param != null)
		{
			_lordTitleId = param.lordTitleId;
		}

		UpdateMainUI();
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
		ClearData();
	}

	public void OnCloseClick()
	{
		UIManager.inst.ClosePopup(ID, null);
	}

	public void OnActivateAvatorClick()
	{
		LordTitlePayload.Instance.ActivateLordTitle(_lordTitleId, (bool ret, object data) => {
			if(ret)
			{
				OnCloseClick();
			}
		});
	}

	public void OnViewTitleClick()
	{
		OnCloseClick();
		UIManager.inst.OpenDlg("LordTitle/LordTitleDlg", null, true);
	}

	private void UpdateMainUI()
	{
		LordTitleMainInfo pInfo = ConfigManager.inst.DB_LordTitleMain.Get(_lordTitleId);
		if(pInfo != null)
		{
			_textureAvatorIcon.spriteName = pInfo.AvatarIcon;
			_labelAvatorName.text = pInfo.LocName;
			_labelAvatorDescription.text = pInfo.LocDescription;
		}

		// The button's state depends only on the payload's lock check, so it is set even when no
		// config entry was found above.
		_buttonActivateAvator.isEnabled = !LordTitlePayload.Instance.IsAvatorLocked(_lordTitleId);
	}

	private void UpdateUI()
	{
		ClearData();
		
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(_lordTitleId);
		if(info != null && info.benefits != null && info.benefits.benefits != null)
		{
			var dict = info.benefits.benefits;
			foreach(var kvp in dict)
			{
				int propertyID = 0;
				// Benefit keys are strings. A key that fails to parse leaves propertyID at 0 and
				// is skipped, and so is any zero or negative id.
				int.TryParse(kvp.Key, out propertyID);
				if(propertyID > 0)
				{
					LordTitleBenefitSolt slot = GenerateSlot(propertyID, kvp.Value);
					if(!_itemDict.ContainsKey(propertyID))
						_itemDict.Add(propertyID, slot);
				}
			}
		}
		
		Reposition();
	}
	
	private void ClearData()
	{
		// Each tracked row is hidden and handed back to the pool, then both collections are
		// emptied, so the next fill starts from an empty grid.
		foreach(var item in _itemDict)
		{
			GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_itemDict.Clear();
		_itemPool.Clear();
	}
	
	private void Reposition()
	{
		_grid.repositionNow = true;
		_grid.Reposition();
		_scrollView.ResetPosition();
	}
	
	private LordTitleBenefitSolt GenerateSlot(int benefitId, float benefitValue)
	{
		GameObject obj = _itemPool.AddChild(_grid.gameObject);
		obj.SetActive(true);
		LordTitleBenefitSolt element = obj.GetComponent<LordTitleBenefitSolt>();
		element.SetData(benefitId, benefitValue);
		return element;
	}
}
