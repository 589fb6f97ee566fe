/*
 * Builds the lord title screen from three parts. The first is a two-level catalog tree of title
 * categories and titles. The second is a preview of the player's city, name and avatar with the
 * picked title applied. The third is the benefit list of that title. LordTitleDlg creates level-1
 * LordTitleCatalog rows from the sort table, and expanding one fills it with level-2 rows from the
 * main table. Every click reaches the dialog through OnCurrentCatalogClicked. Opening a level-2
 * row makes its id the picked title, and the dialog then rebuilds the action buttons and the
 * LordTitleBenefitSolt rows. The dialog and each catalog row both listen to user and lord title
 * data events and redraw their parts when these fire.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;

/// <summary>
/// One benefit row. SetData stores a property id and a raw value and renders them at once.
/// </summary>
public class LordTitleBenefitSolt : MonoBehaviour
{
	[SerializeField]
	private UILabel _labelBenefitName;
	[SerializeField]
	private UILabel _labelBenefitValue;

	private int _benefitId = 0;
	private float _benefitValue = 0f;

	public void SetData(int benefitId, float benefitValue)
	{
		_benefitId = benefitId;
		_benefitValue = benefitValue;
		UpdateUI();
	}

	private void UpdateUI()
	{
		// If the lookup yields null, the row falls back to a fixed placeholder name and prints the
		// raw float as it is, so 0.15 shows as "0.15".
		PropertyDefinition pro = ConfigManager.inst.DB_Properties[_benefitId];
		string strName = pro != null ? pro.Name : "unknow";
		string strValue = pro != null ? pro.ConvertToDisplayString(_benefitValue) : _benefitValue.ToString();
		_labelBenefitName.text = strName;
		_labelBenefitValue.text = strValue;
	}
}

/// <summary>
/// A row in the catalog tree: level 1 is a title category, level 2 is a single title. A row owns
/// the child rows it generates. A child uses its serialized _parentCatalog, when set, to pass
/// clicks, highlight color and relayout upward.
/// </summary>
public class LordTitleCatalog : MonoBehaviour
{
	[SerializeField]
	private UILabel _catalogName;
	[SerializeField]
	private UISprite _catalogSprite;
	[SerializeField]
	private UISprite _catalogArrowSprite;
	[SerializeField]
	private GameObject _catalogLockStatus;
	[SerializeField]
	private GameObject _catalogCanUnlockStatus;
	[SerializeField]
	private GameObject _catalogActivatedStatus;
	[SerializeField]
	private GameObject _catalogNewStatus;

	[SerializeField]
	private LordTitleCatalog _parentCatalog;
	[SerializeField]
	private UITable _subcatalogTable;
	[SerializeField]
	private GameObject _subcatalogItemPrefab;
	[SerializeField]
	private GameObject _subcatalogItemRoot;

	/// <summary>
	/// 1 marks a category row and 2 a title row. With any other value, the level switches in
	/// UpdateUI and OnCatalogClicked do nothing.
	/// </summary>
	private int _catalogLevel = 0;
	private int _catalogId = 0;

	private Dictionary<int, LordTitleCatalog> _catalogItemDict = new Dictionary<int, LordTitleCatalog>();
	private GameObjectPool _itemPool = new GameObjectPool();

	/// <summary>
	/// Expanded state, flipped by every click. It drives the arrow rotation and whether child rows
	/// exist.
	/// </summary>
	private bool _catalogClicked = false; 

	public System.Action<LordTitleCatalog> OnCurrentCatalogClicked;

	public int CatalogLevel { get { return _catalogLevel; } }
	public int CatalogId { get { return _catalogId; } }
	public LordTitleCatalog ParentCatalog { get { return _parentCatalog; } }
	/// <summary>
	/// Title rows always report unfolded, so the dialog treats every click on one as a pick. Other
	/// rows are unfolded only after an odd number of clicks.
	/// </summary>
	public bool Folded { get { return CatalogLevel == 2 ? false : (!_catalogClicked); } }
	public string CatalogName { get { return _catalogName.text; } }

	private Color _catalogOriginColor;
	/// <summary>
	/// Highlight for the clicked path: RGB 235, 137, 0 out of 255, fully opaque.
	/// </summary>
	private Color _catalogClickColor = new Color(235f/ 255f, 137f/ 255f, 0f, 1f);

	public void SetData(int catalogLevel, int catalogId)
	{
		_catalogLevel = catalogLevel;
		_catalogId = catalogId;
		// The label's current color is saved for ResetNameColor to restore, and pure black is
		// swapped for white.
		_catalogOriginColor = _catalogName.color;
		if(_catalogOriginColor == Color.black)
			_catalogOriginColor = Color.white;
		// AddEventHandler removes each handler before adding it, so running SetData again on a
		// pooled row does not register the handlers twice.
		AddEventHandler();
		UpdateUI();
	}

	public void ClearData()
	{
		RemoveEventHandler();
		ClearCatalogData();
	}

	public void RefreshStatus()
	{
		// The four marks are set independently. The activated mark needs the title to be unlocked
		// and equal to the user's current LordTitle.
		NGUITools.SetActive(_catalogLockStatus, LordTitlePayload.Instance.IsAvatorLocked(_catalogId));
		NGUITools.SetActive(_catalogCanUnlockStatus, LordTitlePayload.Instance.GetItemCountByAvator(_catalogId) > 0);
		NGUITools.SetActive(_catalogActivatedStatus, !LordTitlePayload.Instance.IsAvatorLocked(_catalogId) && PlayerData.inst.userData.LordTitle == _catalogId);
		NGUITools.SetActive(_catalogNewStatus, LordTitlePayload.Instance.IsAvatorNew(_catalogId));
	}

	public void SetNameColor()
	{
		// Colors this row and then each ancestor in turn, so the whole path from the clicked title
		// up to its category is highlighted.
		_catalogName.color = _catalogClickColor;
		if(ParentCatalog != null)
		{
			ParentCatalog.SetNameColor();
		}
	}

	public void OnCatalogClicked()
	{
		_catalogClicked = !_catalogClicked;
		if(_catalogArrowSprite != null)
		{
			// The arrow turns -90 degrees around z while expanded and returns to 0 when collapsed.
			_catalogArrowSprite.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, _catalogClicked ? -90f : 0f));
		}
		// Children are built only when expanding a row that has a sub-table. Collapsing, or a row
		// without a table, releases any child rows instead.
		if(_catalogClicked && _subcatalogTable != null)
		{
			GenerateSubCatalog();
		}
		else
		{
			ClearCatalogData();
		}
		RepositionCatalog();

		// Level-1 rows raise their own callback, which the dialog subscribed to. Level-2 rows
		// raise their parent's callback and pass themselves, because the dialog subscribes only to
		// top-level rows.
		switch(_catalogLevel)
		{
			case 1:
				if(OnCurrentCatalogClicked != null) OnCurrentCatalogClicked(this);
				break;
			case 2:
				if(_parentCatalog != null && _parentCatalog.OnCurrentCatalogClicked != null) _parentCatalog.OnCurrentCatalogClicked(this);
				break;
		}

        // Opening a title row passes 0 to SetUnlockedStatus for that title, then redraws the marks
        // so the change shows immediately.
        if(_catalogLevel == 2 && _catalogId > 0)
        {
            LordTitlePayload.Instance.SetUnlockedStatus(_catalogId, 0);
            RefreshStatus();
        }
	}

	public void ResetNameColor()
	{
		// A default Color is all zeros, so alpha 0 means SetData never captured a color and the
		// label is left as it is.
		if(_catalogOriginColor.a > 0)
		{
			_catalogName.color = _catalogOriginColor;
		}
	}

	public void SetDefaultSelected(int index)
	{
		// index is the position in the priority-sorted child list, not a title id. Positions whose
		// entry had a non-positive id have no key.
		if(_catalogItemDict.ContainsKey(index))
		{
			_catalogItemDict[index].OnCatalogClicked();
		}
	}

	public void SetSelected(int lordTitleId)
	{
		// Clicks only the first child whose title id matches. If this row is collapsed it has no
		// children, and nothing happens.
		if(_catalogItemDict != null)
		{
			foreach(var catalog in _catalogItemDict)
			{
				if(catalog.Value.CatalogId == lordTitleId)
				{
					catalog.Value.OnCatalogClicked();
					break;
				}
			}
		}
	}

	public void OnLockMarkClick()
	{
		// Without unlock items the click does nothing. On success the row redraws its name, icon
		// and marks.
		if(LordTitlePayload.Instance.GetItemCountByAvator(_catalogId) > 0)
		{
			// Unlock this avator, then refresh the UI status.
			LordTitlePayload.Instance.UnlockAvatorTitle(_catalogId, (bool ret, object data)=>{
				if(ret)
				{
					UpdateUI();
				}
			});
			return;
		}
	}

	private void AddEventHandler()
	{
		DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
		DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate -= OnLordTitleDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate += OnLordTitleDataUpdate;
	}

	private void RemoveEventHandler()
	{
		DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate -= OnLordTitleDataUpdate;
		// Clearing the click callback also drops any dialog handler, so a row reused from the pool
		// starts with none.
		OnCurrentCatalogClicked = null;
	}

	private void OnUserDataUpdate(long uid)
	{
		// Events for other users are ignored. Only the child rows redraw their marks, not this
		// row.
		if(uid == PlayerData.inst.uid)
		{
			foreach(var catalog in _catalogItemDict)
			{
				catalog.Value.RefreshStatus();
			}
		}
	}

	private void OnLordTitleDataUpdate()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		// Unity's overloaded == reports a destroyed component as null, so a payload event arriving
		// after the row is destroyed is ignored.
		if(this == null)
			return;
		switch(_catalogLevel)
		{
			case 1:
				LordTitleSortInfo catalogInfo = ConfigManager.inst.DB_LordTitleSort.Get(_catalogId);
				if(catalogInfo != null)
				{
					_catalogName.text = catalogInfo.LocName;
					if(_catalogSprite != null)
					{
						// Category rows show no icon, so the sprite name is cleared.
						_catalogSprite.spriteName = string.Empty;
					}
				}
				break;
			case 2:
				LordTitleMainInfo subcatalogInfo = ConfigManager.inst.DB_LordTitleMain.Get(_catalogId);
				if(subcatalogInfo != null)
				{
					_catalogName.text = subcatalogInfo.LocName;
					if(_catalogSprite != null)
					{
						_catalogSprite.spriteName = subcatalogInfo.AvatarIcon;
					}
				}
				break;
		}
		RefreshStatus();
	}

	private void ClearCatalogData()
	{
		foreach(var item in _catalogItemDict)
		{
			// Child callbacks are cleared before release, so a pooled row cannot later send clicks
			// through this parent.
			item.Value.OnCurrentCatalogClicked = null;
			GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_catalogItemDict.Clear();
		_itemPool.Clear();
	}

	public void RepositionCatalog()
	{
		// Lays out this row's own child table first, then recurses through each ancestor so the
		// outer tables take the changed height into account.
		if(_subcatalogTable != null)
		{
			_subcatalogTable.repositionNow = true;
			_subcatalogTable.Reposition();
		}
		if(_parentCatalog != null)
		{
			_parentCatalog.RepositionCatalog();
		}
	}

	private LordTitleCatalog GenerateCatalogSlot(int catalogLevel, int catalogId)
	{
		// The pool is given the child prefab and root on every call, before AddChild places the
		// new object under the sub-table.
		_itemPool.Initialize(_subcatalogItemPrefab, _subcatalogItemRoot);

		GameObject obj = _itemPool.AddChild(_subcatalogTable.gameObject);
		NGUITools.SetActive(obj, true);
		LordTitleCatalog childCatalog = obj.GetComponent<LordTitleCatalog>();
		childCatalog.SetData(catalogLevel, catalogId);
		return childCatalog;
	}

	private void GenerateSubCatalog()
	{
		ClearCatalogData();
		// Fetch subcatalogs.
		List<LordTitleMainInfo> subcatalogs = null;
		switch(_catalogLevel)
		{
			case 1:
				subcatalogs = ConfigManager.inst.DB_LordTitleMain.GetInfoListBySortId(_catalogId);
				break;
		}
		if(subcatalogs != null)
		{
			// List.Sort orders the titles in place by ascending priority before the rows are
			// created.
			subcatalogs.Sort((LordTitleMainInfo a, LordTitleMainInfo b) => { return a.priority.CompareTo(b.priority); } );

			for(int index = 0; index < subcatalogs.Count; ++index)
			{
				if(subcatalogs[index].internalId > 0)
				{
					// Children are one level deeper and keyed by sorted position, so a skipped
					// entry leaves a gap. For example, valid ids at positions 0 and 2 give keys 0
					// and 2.
					LordTitleCatalog element = GenerateCatalogSlot(this.CatalogLevel + 1, subcatalogs[index].internalId);
					_catalogItemDict.Add(index, element);
				}
			}
		}
	}
}

public class LordTitleDlg : Dialog
{
	[SerializeField]
	private GameObject _cityRoot;
	[SerializeField]
	private AllianceSymbol _allianceSymbol;
	[SerializeField]
	private UILabel _labelCityName;
	[SerializeField]
	private UISprite _spriteCityNameFrame;

	[SerializeField]
	private UILabel _avatorObtainText;
	[SerializeField]
	private UIButton _avatorActivateButton;
	[SerializeField]
	private UILabel _avatorActivateButtonText;
	[SerializeField]
	private UIButton _avatorUnlockButton;
	[SerializeField]
	private GameObject _avatorUnlockHintNode;
	
	[SerializeField]
	private UILabel _labelPlayerName;
	[SerializeField]
	private UILabel _labelPlayerWord;
	[SerializeField]
	private UITexture _texturePlayerIcon;
	[SerializeField]
	private UIScrollView _catalogScrollView;
	[SerializeField]
	private UITable _catalogTable;
	[SerializeField]
	private GameObject _catalogItemPrefab;

	[SerializeField]
	private UIScrollView _benefitScrollView;
	[SerializeField]
	private UIGrid _benefitGrid;
	[SerializeField]
	private GameObject _benefitItemPrefab;

	/// <summary>
	/// The title shown in the preview. It stays 0 until a level-2 row is opened, and while it is 0
	/// the obtain text is hidden.
	/// </summary>
	private int _pickedLordTitleId = 0;

	private Dictionary<int, LordTitleCatalog> _catalogItemDict = new Dictionary<int, LordTitleCatalog>();
	private Dictionary<int, LordTitleBenefitSolt> _benefitItemDict = new Dictionary<int, LordTitleBenefitSolt>();
	/// <summary>
	/// One pool serves both catalog and benefit rows. Before each AddChild it is initialized with
	/// the matching prefab and parent.
	/// </summary>
	private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		AddEventHandler();
		UpdateUI();
	}

	public override void OnClose(UIControler.UIParameter orgParam = null)
	{
		base.OnClose(orgParam);
		RemoveEventHandler();
		// Catalog rows are released through their own ClearData, which also detaches their
		// data-event handlers.
		ClearCatalogData();
		ClearBenefitData();
	}

	public void OnTotalBenefitClick()
	{
		UIManager.inst.OpenPopup("LordTitle/LordTitleTotalBenefitPopup", null);
	}

	public void OnObtainTitleClick()
	{
		LordTitleMainInfo pInfo = ConfigManager.inst.DB_LordTitleMain.Get(_pickedLordTitleId);
		if(pInfo != null)
		{
			// link chooses the destination. "1" opens achievements, "2" opens the trials dialog
			// gated by stronghold level, and "3" opens the store. Any other value does nothing.
			switch(pInfo.link)
			{
				case "1":
					UIManager.inst.OpenDlg("Achievement/AchievementDlg",null,true);
					break;
				case "2":
					GameConfigInfo cfg = ConfigManager.inst.DB_GameConfig.GetData("merlin_trials_stronghold_level_min");
					// With no config entry the dialog always opens. Otherwise the stronghold level
					// must reach the configured minimum: with a minimum of 10 and level 9, the
					// toast shows with 10 as its parameter.
					if(cfg == null || (cfg != null && cfg.ValueInt <= PlayerData.inst.CityData.mStronghold.mLevel))
					{
						UIManager.inst.OpenDlg("MerlinTrials/MelinTrialDlg",null,true);
					}
					else
					{
						Dictionary<string, string> pTerm = new Dictionary<string, string>();
						pTerm.Add("0",cfg.ValueInt.ToString());
						UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_trial_locked",pTerm, true), null, 4f,true);
					}
					break;
				case "3":
					Utils.ShowIAPStore();
					break;
				default:
					break;
			}
		}
	}

	public void OnActivateAvatorClick()
	{
		// Works as a toggle. If the picked title is already active, 0 is sent instead of its id.
		LordTitlePayload.Instance.ActivateLordTitle(LordTitlePayload.Instance.IsAvatorActivated(_pickedLordTitleId) ? 0 : _pickedLordTitleId);
	}

	public void OnUnlockAvatorClick()
	{
		LordTitlePayload.Instance.UnlockAvatorTitle(_pickedLordTitleId, (bool ret, object data) => {
			if(ret)
			{
				UpdateCustomUI();
			}
		});
	}

	private void UpdateCatalogUI()
	{
		// Fill catalogs.
		GenerateCatalog();
		// Expand to my lord title catalog (after 0.25s).
		Utils.ExecuteInSecs(0.25f, ()=>{
			// The delayed callback may run after the dialog is destroyed, and this check stops it
			// then. With no title worn, the first sorted category is expanded. Otherwise the
			// category whose id equals the worn title's sortId is expanded, and that title is
			// clicked inside it.
			if(this != null)
			{
				if(PlayerData.inst.userData.LordTitle <= 0)
				{
					if(_catalogItemDict.ContainsKey(0))
					{
						_catalogItemDict[0].OnCatalogClicked();
					}
				}
				else
				{
					LordTitleMainInfo pInfo = ConfigManager.inst.DB_LordTitleMain.Get(PlayerData.inst.userData.LordTitle);
					if(pInfo != null)
					{
						foreach(var catalog in _catalogItemDict)
						{
							if(pInfo.sortId == catalog.Value.CatalogId)
							{
								catalog.Value.OnCatalogClicked();
								// Expanding the category builds its children and, through
								// OnCatalogClicked in the dialog, opens its first title. This call
								// then opens the worn title, so the worn title ends up picked.
								catalog.Value.SetSelected(pInfo.internalId);
								break;
							}
						}
					}
				}
			}
		});
	}
	
	private void ClearCatalogData()
	{
		foreach(var item in _catalogItemDict)
		{
			// Undoes the += from GenerateCatalogSlot. ClearData then removes the row's remaining
			// handlers.
			item.Value.OnCurrentCatalogClicked -= OnCatalogClicked;
			item.Value.ClearData();
			GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_catalogItemDict.Clear();
		_itemPool.Clear();
	}
	
	private void RepositionCatalog(bool resetScrollView = true)
	{
		_catalogTable.repositionNow = true;
		_catalogTable.Reposition();
		// Clicks pass false, so the catalog list keeps its scroll position instead of jumping back
		// to the top.
		if(resetScrollView)
		{
			_catalogScrollView.ResetPosition();
		}
	}
	
	private LordTitleCatalog GenerateCatalogSlot(int catalogLevel, int catalogId)
	{
		_itemPool.Initialize(_catalogItemPrefab, _catalogTable.gameObject);
		
		GameObject obj = _itemPool.AddChild(_catalogTable.gameObject);
		NGUITools.SetActive(obj, true);
		LordTitleCatalog catalog = obj.GetComponent<LordTitleCatalog>();
		catalog.SetData(catalogLevel, catalogId);
		// Only level-1 rows are created here, so only they carry the dialog's handler. Title rows
		// reach it through their parent.
		catalog.OnCurrentCatalogClicked += OnCatalogClicked;
		return catalog;
	}

	private void GenerateCatalog()
	{
		ClearCatalogData();
		// Fetch catalogs.
		List<LordTitleSortInfo> catalogs = ConfigManager.inst.DB_LordTitleSort.GetInfoList();
		if(catalogs != null)
		{
			// Categories appear in ascending sortPriority. Dictionary keys are sorted positions,
			// so key 0 is the first category with a positive id.
			catalogs.Sort((LordTitleSortInfo a, LordTitleSortInfo b) => { return a.sortPriority.CompareTo(b.sortPriority); } );

			for(int index = 0; index < catalogs.Count; ++index)
			{
				if(catalogs[index].internalId > 0)
				{
					LordTitleCatalog element = GenerateCatalogSlot(1, catalogs[index].internalId);
					_catalogItemDict.Add(index, element);
				}
			}
		}
		// Refresh catalogs list.
		RepositionCatalog();
	}

	private void OnCatalogClicked(LordTitleCatalog catalog)
	{
		Debug.Log("OnCatalogClicked = " + catalog.CatalogName);

		// Relayout comes first because the click may have added or removed child rows. Then every
		// row, inactive ones included, loses its highlight before the clicked path is colored.
		RepositionCatalog(false);
		ResetCatalogColor();
		catalog.SetNameColor();

		// Picking a title refreshes the preview and benefits. Expanding a category opens its first
		// title, which comes back into this handler through the parent's callback.
		if(catalog.CatalogLevel == 2 && !catalog.Folded)
		{
			_pickedLordTitleId= catalog.CatalogId;
			UpdateCustomUI();
			UpdateBenefitUI();
		}
        else if(catalog.CatalogLevel == 1 && !catalog.Folded) // select default catalog
        {
            catalog.SetDefaultSelected(0);
        }
	}

	private void ResetCatalogColor()
	{
		LordTitleCatalog[] catalogs = _catalogTable.GetComponentsInChildren<LordTitleCatalog>(true);
		if(catalogs != null)
		{
			for(int i = 0; i < catalogs.Length; ++i)
			{
				catalogs[i].ResetNameColor();
			}
		}
	}

	private void UpdateBenefitUI()
	{
		ClearBenefitData();
		// Fill benefits.
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(_pickedLordTitleId);
		// Benefit keys are property ids stored as strings. Non-numeric or non-positive keys are
		// skipped.
		if(info != null && info.benefits != null && info.benefits.benefits != null)
		{
			var dict = info.benefits.benefits;
			foreach(var kvp in dict)
			{
				int propertyID = 0;
				int.TryParse(kvp.Key, out propertyID);
				if(propertyID > 0)
				{
					LordTitleBenefitSolt slot = GenerateBenefitSlot(propertyID, kvp.Value);
					if(!_benefitItemDict.ContainsKey(propertyID))
						_benefitItemDict.Add(propertyID, slot);
				}
			}
		}
		RepositionBenefit();
	}

	private void ClearBenefitData()
	{
		foreach(var item in _benefitItemDict)
		{
			// Rows are hidden and released to the shared pool, and the tracking dictionary is
			// emptied before the next fill.
			GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_benefitItemDict.Clear();
		_itemPool.Clear();
	}
	
	private void RepositionBenefit(bool resetScrollView = true)
	{
		_benefitGrid.repositionNow = true;
		_benefitGrid.Reposition();
		if(resetScrollView)
		{
			_benefitScrollView.ResetPosition();
		}
	}
	
	private LordTitleBenefitSolt GenerateBenefitSlot(int benefitId, float benefitValue)
	{
		// The shared pool is pointed at the benefit prefab and grid right before AddChild.
		_itemPool.Initialize(_benefitItemPrefab, _benefitGrid.gameObject);
		GameObject obj = _itemPool.AddChild(_benefitGrid.gameObject);
		NGUITools.SetActive(obj, true);
		LordTitleBenefitSolt element = obj.GetComponent<LordTitleBenefitSolt>();
		element.SetData(benefitId, benefitValue);
		return element;
	}

	private void UpdateUI()
	{
		// City, preview and catalog are drawn in this order. The catalog's automatic selection
		// runs 0.25 s later and redraws the preview for the selected title.
		UpdateCityUI();
		UpdateCustomUI();
		UpdateCatalogUI();
	}

	private void UpdateCustomUI()
	{
		// A value of 0 means nothing has been picked yet, and the obtain text is hidden.
		NGUITools.SetActive(_avatorObtainText.gameObject, _pickedLordTitleId > 0);
		NGUITools.SetActive(_avatorActivateButton.gameObject, _pickedLordTitleId > 0);
		bool avatorUnlocked = !LordTitlePayload.Instance.IsAvatorLocked(_pickedLordTitleId);
		NGUITools.SetActive(_avatorActivateButton.gameObject, false);
		NGUITools.SetActive(_avatorUnlockButton.gameObject, false);
		NGUITools.SetActive(_avatorUnlockHintNode, false);
		// An unlocked title shows the activate button, labeled to activate or to deactivate
		// depending on whether it is active now. A locked title shows the unlock button, which is
		// enabled, with its hint, only while unlock items are held.
		if(avatorUnlocked)
		{
			// Update activate button status.
			bool avatorActivated = LordTitlePayload.Instance.IsAvatorActivated(_pickedLordTitleId);
			if(avatorActivated)
			{
				_avatorActivateButtonText.text = Utils.XLAT("accolade_unactivate_frame_button");
			}
			else
			{
				_avatorActivateButtonText.text = Utils.XLAT("accolade_activate_frame_button");
			}
			NGUITools.SetActive(_avatorActivateButton.gameObject, true);
		}
		else
		{
			// Update unlock button status.
			bool avatorUnlockable = LordTitlePayload.Instance.GetItemCountByAvator(_pickedLordTitleId) > 0;
			NGUITools.SetActive(_avatorUnlockButton.gameObject, true);
			NGUITools.SetActive(_avatorUnlockHintNode, avatorUnlockable);
			_avatorUnlockButton.isEnabled = avatorUnlockable;
		}

		// The name frame, description and avatar preview all follow the picked title.
		_spriteCityNameFrame.spriteName = LordTitlePayload.Instance.GetKingdomNameBackground(_pickedLordTitleId);

		LordTitleMainInfo pInfo = ConfigManager.inst.DB_LordTitleMain.Get(_pickedLordTitleId);
		if(pInfo != null)
		{
			_avatorObtainText.text = pInfo.LocDescription;
		}
		LordTitlePayload.Instance.ApplyUserAvator(_texturePlayerIcon, _pickedLordTitleId, 5);
	}

	private void UpdateCityUI()
	{
		// city
		AssetManager.Instance.LoadAsync(LordTitlePayload.Instance.CityImagePath, (UnityEngine.Object objCity, bool retCity) => {
			// The loaded city prefab is copied under _cityRoot, moved to the NGUI layer, raised 30
			// units and doubled in scale. Each sprite renderer under the root gets a new unlit
			// transparent material, and the asset is unloaded once copied.
			GameObject cityObj =  Utils.DuplicateGOB(objCity as GameObject, _cityRoot.transform);
            NGUITools.SetLayer(cityObj, LayerMask.NameToLayer("NGUI"));
			cityObj.transform.parent = _cityRoot.transform;
            cityObj.transform.localPosition = new Vector3(0f,30f,0f);
            cityObj.transform.localScale = Vector3.one * 2;
			SpriteRenderer[] spriteRenderers = _cityRoot.GetComponentsInChildren<SpriteRenderer>();
			for(int i = 0, len = spriteRenderers.Length; i < len; ++i)
			{
				spriteRenderers[i].material = new Material(Shader.Find("Unlit/Transparent Colored"));
			}
			AssetManager.Instance.UnLoadAsset(LordTitlePayload.Instance.CityImagePath);
		});

        // The alliance symbol is shown only when the player has alliance data.
        if(PlayerData.inst.allianceData != null)
        {
            _allianceSymbol.SetSymbols(PlayerData.inst.allianceData.allianceSymbolCode);
            _allianceSymbol.gameObject.SetActive(true);
        }
        else
        {
            _allianceSymbol.gameObject.SetActive(false);
        }

		// The same combined user and alliance name string fills both the player label and the city
		// label.
		_labelPlayerName.text = _labelCityName.text = PlayerData.inst.userData.userName_Alliance_Name;
		_labelPlayerWord.text = Utils.XLAT("accolade_chat_example");
        // The portrait request targets the same texture that UpdateCustomUI passes to
        // ApplyUserAvator.
        CustomIconLoader.Instance.requestCustomIcon(_texturePlayerIcon, PlayerData.inst.userData.PortraitIconPath, PlayerData.inst.userData.Icon);
	}

	private void AddEventHandler()
	{
		// Unlike LordTitleCatalog, these subscriptions are not preceded by removal, and OnClose
		// removes them.
		DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate += OnLordTitleDataUpdate;
	}

	private void RemoveEventHandler()
	{
		DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate -= OnLordTitleDataUpdate;
	}

	private void OnLordTitleDataUpdate()
	{
		// Lord title changes redraw only the buttons and preview. Each catalog row refreshes its
		// own marks.
		UpdateCustomUI();
	}

	private void OnUserDataUpdate(long uid)
	{
		// Updates for other users are ignored.
		if(uid == PlayerData.inst.uid)
		{
			UpdateCustomUI();
		}
	}
}
