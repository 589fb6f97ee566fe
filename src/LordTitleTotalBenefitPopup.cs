/*
 * Popup that adds up the benefit values of every title in LordTitlePayload's owned map and shows
 * one pooled row for each numeric benefit id, or the no-benefit object when there are none. The
 * pool is set up on show, and rows go back to it both on hide and before each rebuild.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class LordTitleTotalBenefitPopup : UI.Popup 
{
	[SerializeField]
	private GameObject _objNoBenefit;
	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]
	private UITable _table;
	[SerializeField]
	private GameObject _itemPrefab;

	/// <summary>
	/// Benefit id to its displayed row, so ClearData can return every row to the pool.
	/// </summary>
	private Dictionary<int, LordTitleBenefitSolt> _itemDict = new Dictionary<int, LordTitleBenefitSolt>();
	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		// Must run before UpdateUI, because GenerateSlot draws its rows from this pool.
		_itemPool.Initialize (_itemPrefab, _table.gameObject);
		UpdateUI ();
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
		ClearData ();
	}

	public void OnCloseClick()
	{
		UIManager.inst.ClosePopup (ID);
	}

	private void UpdateUI()
	{
		ClearData ();
		Dictionary<int,int> activatedAvatorDict = LordTitlePayload.Instance.ActivatedAvatorDict;
		Dictionary<string, float> totalBenefitDict = new Dictionary<string, float> ();
		// Every owned title counts, whatever value the map holds for it.
		foreach (KeyValuePair<int,int> kvp in activatedAvatorDict) {
			LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get (kvp.Key);
			if (info != null && info.benefits != null && info.benefits.benefits != null) {
				foreach (KeyValuePair<string,float> kvp2 in info.benefits.benefits) {
					// Two titles giving benefit "12" values 5 and 3 produce a single row for id 12
					// showing 8.
					if (totalBenefitDict.ContainsKey (kvp2.Key)) {
						totalBenefitDict [kvp2.Key] += kvp2.Value;
					} else {
						totalBenefitDict.Add(kvp2.Key, kvp2.Value);
					}
				}
			}
		}

		foreach (KeyValuePair<string,float> kvp in totalBenefitDict) {
			int id = 0;
			// Keys that are not positive integers get no row.
			int.TryParse (kvp.Key, out id);
			if (id > 0) {
				LordTitleBenefitSolt itemSolt = GenerateSlot (id, kvp.Value);
				if (!_itemDict.ContainsKey (id)) {
					_itemDict.Add (id, itemSolt);
				}
			}
		}
		// Shown exactly when no row was built.
		NGUITools.SetActive (_objNoBenefit, _itemDict.Count <= 0);

		Reposition ();
	}

	private void ClearData()
	{
		foreach (KeyValuePair<int,LordTitleBenefitSolt> kvp in _itemDict) {
			GameObject go = kvp.Value.gameObject;
			go.SetActive (false);
			_itemPool.Release (go);
		}
		_itemDict.Clear ();
		_itemPool.Clear ();
	}

	private void Reposition()
	{
		_table.repositionNow = true;
		_table.Reposition ();
		_scrollView.ResetPosition ();
	}

	private LordTitleBenefitSolt GenerateSlot(int benefitId, float benefitValue)
	{
		GameObject go = _itemPool.AddChild(_table.gameObject);
		go.SetActive (true);
		LordTitleBenefitSolt solt = go.GetComponent<LordTitleBenefitSolt> ();
		solt.SetData (benefitId, benefitValue);
		return solt;
	}
}
