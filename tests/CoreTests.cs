/*
 * Checks the shared plumbing the feature tests rely on, with every test starting through
 * Game.Start. The first test checks that starting fills player, city, alliance, contact, user and
 * config data from the server. Others cover a dialog opened over another hiding it until closed,
 * popup ids and toast timing, and the legend skill slot. The rest cover the lottery confirm
 * popup's texts and callbacks and the logging and highlighting of translation keys.
 */
using Chat;
using DB;
using UI;
using UnityEngine;
using Xunit;

public class CoreTests
{
	[Fact]
	public void StartFillsPlayerDataAndDatabase()
	{
		Game.Start();
		Assert.True(GameEngine.IsReady());
		// These values come straight from Game.Account: tag KNT, stronghold 12, alliance title 4,
		// friend uid 2, and channel 1002 for uid 2.
		Assert.Equal("#1 (KNT)Arthur", PlayerData.inst.userData.userName_Kingdom_Alliance_Name);
		Assert.Equal(12, CityManager.inst.mStronghold.mLevel);
		Assert.Equal(4, PlayerData.inst.allianceData.members.Get(1).title);
		Assert.Equal(new long[] { 2 }, DBManager.inst.DB_Contacts.friends);
		Assert.Equal("Lancelot", DBManager.inst.DB_User.GetUserByChannelId(1002).userName);
		Assert.Equal("Conqueror", ConfigManager.inst.DB_LordTitleMain.Get(1).LocName);
	}

	[Fact]
	public void DialogOverAnotherHidesItAndClosingShowsItAgain()
	{
		Game.Start();
		ChatDlg chat = Game.Dlg<ChatDlg>("Chat/ChatDlg");
		Assert.Single(chat.ModButton.onClick);
		LordTitleDlg titles = Game.Dlg<LordTitleDlg>("LordTitle/LordTitleDlg");
		Assert.False(chat.gameObject.activeSelf);
		// The covered chat loses its ModButton listener while hidden and gets exactly one back
		// when shown, so listeners do not pile up across hide and show.
		Assert.Empty(chat.ModButton.onClick);
		Assert.Contains("Achievement/AchievementDlg", Game.Log(() => UIManager.inst.OpenDlg("Achievement/AchievementDlg", null, true)));
		// The Achievement dialog is logged as opened, yet the last Dialog found under the UI
		// manager is still the title dialog.
		Assert.Same(titles, Game.Open<Dialog>());
		UIManager.inst.CloseDlg();
		// Unity's bool conversion is false for a destroyed object, so this shows the title dialog
		// was destroyed on close, not merely hidden.
		Assert.False((bool)titles);
		Assert.True(chat.gameObject.activeSelf);
		Assert.Single(chat.ModButton.onClick);
	}

	[Fact]
	public void PopupsHaveTheirOwnIdsAndAToastHidesAfterItsTime()
	{
		Game.Start();
		var first = Game.Popup<LotteryDiyConfirmPopup>("Lottery/LotteryDiyConfirmPopup", new LotteryDiyConfirmPopup.Parameter());
		var second = Game.Popup<LotteryDiyConfirmPopup>("Lottery/LotteryDiyConfirmPopup", new LotteryDiyConfirmPopup.Parameter());
		Assert.NotEqual(first.ID, second.ID);
		UIManager.inst.ClosePopup(first.ID);
		Assert.False((bool)first);
		Assert.True((bool)second);
		UIManager.inst.toast.Show("Saved", null, 2f, false);
		// With a 2 s duration, the toast is still up at 1.9 s and gone at 2.1 s.
		Host.Frame(1.9f);
		Assert.Equal("Saved", Game.Toast());
		Host.Frame(0.2f);
		Assert.Null(Game.Toast());
	}

	[Fact]
	public void LegendSkillSlotShowsTheSkillOrNothing()
	{
		Game.Start();
		var slot = Object.Instantiate(Resources.Load<GameObject>("LegendTowerSkillSlot")).GetComponent<LegendTowerSkillSlot>();
		slot.skillId = 1;
		Assert.Equal("Flame Strike|Lv.3|Troop Attack +5%", Game.Text(slot, "skillName") + "|" + Game.Text(slot, "skillLevel") + "|" + Game.Text(slot, "skillBenefit"));
		Assert.True(Game.Shown(slot, "InfoContainer"));
		Assert.Equal("skill_flame", Game.Find<UITexture>(slot, "skillTexture").mainTexture.name);
		slot.skillId = 0;
		Assert.Equal("", Game.Text(slot, "skillName") + Game.Text(slot, "skillLevel") + Game.Text(slot, "skillBenefit"));
		Assert.False(Game.Shown(slot, "InfoContainer"));
		Assert.Null(Game.Find<UITexture>(slot, "skillTexture").mainTexture);
	}

	[Fact]
	public void LotteryConfirmShowsItsTextsAndClosesBeforeCallingBack()
	{
		Game.Start();
		string calls = "";
		var param = new LotteryDiyConfirmPopup.Parameter { title = "Custom Draw", content = "Spend 100 gems?", buttonText = "DRAW" };
		// Each callback records whether the popup is still open when it runs. "okay close " shows
		// that both buttons close the popup before calling back.
		param.onOkayButtonPressed = () => calls += Game.Open<LotteryDiyConfirmPopup>() == null ? "okay " : "open ";
		param.onCloseButtonPressed = () => calls += Game.Open<LotteryDiyConfirmPopup>() == null ? "close " : "open ";
		var popup = Game.Popup<LotteryDiyConfirmPopup>("Lottery/LotteryDiyConfirmPopup", param);
		Assert.Equal("Custom Draw|Spend 100 gems?|DRAW", popup.titleText.text + "|" + popup.contentText.text + "|" + popup.buttonText.text);
		popup.OnOkayBtnPressed();
		Game.Popup<LotteryDiyConfirmPopup>("Lottery/LotteryDiyConfirmPopup", param).OnCloseBtnPressed();
		Assert.Equal("okay close ", calls);
		// Popups given an empty Parameter still close on either button with no callbacks set.
		Game.Popup<LotteryDiyConfirmPopup>("Lottery/LotteryDiyConfirmPopup", new LotteryDiyConfirmPopup.Parameter()).OnOkayBtnPressed();
		Game.Popup<LotteryDiyConfirmPopup>("Lottery/LotteryDiyConfirmPopup", new LotteryDiyConfirmPopup.Parameter()).OnCloseBtnPressed();
		Assert.Null(Game.Open<LotteryDiyConfirmPopup>());
	}

	[Fact]
	public void LocalizationLogsAskedKeysOnceAndHighlightsTranslations()
	{
		Game.Start();
		LogLangSourceTerms.keys.Clear();
		Assert.Equal("Lv.", Utils.XLAT("id_lv"));
		Assert.Empty(LogLangSourceTerms.keys);
		LogLangSourceTerms.logKeys = LogLangSourceTerms.highlightLocalized = true;
		try
		{
			// With highlighting on, a found translation is wrapped in a color tag, while an
			// unknown key comes back unchanged. Keys are logged once each, in the order they were
			// first asked.
			Assert.Equal("[00ff00]Lv.[-]", Utils.XLAT("id_lv"));
			Assert.Equal("no_such_term", Utils.XLAT("no_such_term"));
			Utils.XLAT("id_lv");
			Assert.Equal(new[] { "id_lv", "no_such_term" }, LogLangSourceTerms.keys);
		}
		finally
		{
			LogLangSourceTerms.logKeys = LogLangSourceTerms.highlightLocalized = false;
			LogLangSourceTerms.keys.Clear();
		}
	}
}
