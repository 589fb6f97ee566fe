/*
 * Tests the lord title dialog, its detail and total-benefit popups, and the payload singleton
 * behind them. Start seeds the server with title 2 unlocked and one of item 201 held, then sets
 * the worn title. Open waits 0.3 s so the delayed expansion of the worn title's sort has run.
 * Catalog finds a listed sort or title by display name, and Pick expands a sort only when the
 * wanted title is not yet listed. Mark and Benefits read status marks and benefit rows.
 */
using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;

public class LordTitleTests
{
	/// <summary>
	/// The label color expected on the picked title and on its sort, while other entries stay
	/// white.
	/// </summary>
	static readonly Color Highlight = new Color(235f / 255f, 137f / 255f, 0f, 1f);

	// Warlord (2) unlocked, the Conqueror (1) item held; the player wears the given title.
	static GameServer Start(int lordTitle)
	{
		GameServer server = Game.Account();
		server.items[201] = 1;
		server.lordTitles[2] = 0;
		server.players[1].lordTitle = lordTitle;
		return Game.Start(server);
	}

	static LordTitleDlg Open()
	{
		LordTitleDlg dlg = Game.Dlg<LordTitleDlg>("LordTitle/LordTitleDlg");
		Host.Frame(0.3f);
		return dlg;
	}

	static LordTitleCatalog Catalog(Component view, string name)
	{
		// Returns null when no listed entry has that name, which Pick relies on to tell whether a
		// sort still needs expanding.
		return view.GetComponentsInChildren<LordTitleCatalog>().FirstOrDefault(c => c.CatalogName == name);
	}

	static void Pick(LordTitleDlg dlg, string sort, string title)
	{
		// The sort is clicked only when the title is missing, so an already expanded sort is not
		// clicked again.
		if (Catalog(dlg, title) == null)
			Catalog(dlg, sort).OnCatalogClicked();
		Catalog(dlg, title).OnCatalogClicked();
	}

	static bool Mark(LordTitleDlg dlg, string title, string mark)
	{
		return Game.Shown(Catalog(dlg, title), mark);
	}

	static string[] Benefits(Component view, string list)
	{
		// Each benefit row reads as name and value joined by a space, for example "Troop Attack
		// +5%".
		return view.transform.Find(list).GetComponentsInChildren<LordTitleBenefitSolt>().Select(s => Game.Text(s, "_labelBenefitName") + " " + Game.Text(s, "_labelBenefitValue")).ToArray();
	}

	[Fact]
	public void OpenShowsThePlayerAndExpandsHisTitleAfterAQuarterSecond()
	{
		Start(2);
		LordTitleDlg dlg = Game.Dlg<LordTitleDlg>("LordTitle/LordTitleDlg");
		Assert.Equal("(KNT)Arthur", Game.Text(dlg, "_labelPlayerName"));
		Assert.Equal("(KNT)Arthur", Game.Text(dlg, "_labelCityName"));
		Assert.Equal("Greetings, my lord!", Game.Text(dlg, "_labelPlayerWord"));
		Assert.Equal("player_portrait_1", Game.Find<UITexture>(dlg, "_texturePlayerIcon").mainTexture.name);
		Assert.Equal("alliance_symbol_lion", Game.Find<UISprite>(dlg, "_allianceSymbol/_symbol").spriteName);
		Assert.Equal("tiles_stronghold_lv5", dlg.transform.Find("_cityRoot").GetChild(0).name);
		// At 0.2 s only the two sorts are listed. By 0.3 s War Titles has expanded to show the
		// worn Warlord and Conqueror.
		Host.Frame(0.2f);
		Assert.Equal(new[] { "Noble Titles", "War Titles" }, dlg.GetComponentsInChildren<LordTitleCatalog>().Select(c => c.CatalogName));
		Host.Frame(0.1f);
		Assert.Equal(new[] { "Noble Titles", "War Titles", "Warlord", "Conqueror" }, dlg.GetComponentsInChildren<LordTitleCatalog>().Select(c => c.CatalogName));
		Assert.Equal("Clear Merlin's Trials.", Game.Text(dlg, "_avatorObtainText"));
		Assert.Equal("Deactivate", Game.Text(dlg, "_avatorActivateButtonText"));
		Assert.True(Mark(dlg, "Warlord", "_catalogActivatedStatus") && !Mark(dlg, "Warlord", "_catalogLockStatus"));
		// Conqueror is still locked but can be unlocked because its item is held, and it is
		// neither activated nor new.
		Assert.True(Mark(dlg, "Conqueror", "_catalogLockStatus") && Mark(dlg, "Conqueror", "_catalogCanUnlockStatus"));
		Assert.False(Mark(dlg, "Conqueror", "_catalogActivatedStatus") || Mark(dlg, "Conqueror", "_catalogNewStatus"));
	}

	[Fact]
	public void WithoutTitleTheFirstSortExpandsAndWithoutAllianceNoEmblem()
	{
		GameServer server = Game.Account();
		server.allianceId = 0;
		server.players[1].allianceTag = null;
		Game.Start(server);
		LordTitleDlg dlg = Open();
		Assert.False(Game.Shown(dlg, "_allianceSymbol"));
		Assert.Equal("Arthur", Game.Text(dlg, "_labelPlayerName"));
		// With no title worn, the first sort, Noble Titles, expands instead and shows Baron.
		Assert.Equal(new[] { "Noble Titles", "Baron", "War Titles" }, dlg.GetComponentsInChildren<LordTitleCatalog>().Select(c => c.CatalogName));
		Assert.Equal("Sold in the store.", Game.Text(dlg, "_avatorObtainText"));
		Assert.True(Game.Shown(dlg, "_avatorUnlockButton") && !Game.Shown(dlg, "_avatorUnlockHintNode"));
		// This account holds no items, so the unlock button shows disabled and without its hint.
		Assert.False(Game.Find<UIButton>(dlg, "_avatorUnlockButton").isEnabled);
	}

	[Fact]
	public void PickingATitleShowsItsBenefitsNameBoardAndFrame()
	{
		Start(2);
		LordTitleDlg dlg = Open();
		Pick(dlg, "War Titles", "Conqueror");
		Assert.Equal(Highlight, Game.Find<UILabel>(Catalog(dlg, "Conqueror"), "_catalogName").color);
		Assert.Equal(Highlight, Game.Find<UILabel>(Catalog(dlg, "War Titles"), "_catalogName").color);
		Assert.Equal(Color.white, Game.Find<UILabel>(Catalog(dlg, "Warlord"), "_catalogName").color);
		Assert.Equal(new[] { "Troop Attack +5%", "Troop Load +100" }, Benefits(dlg, "_benefitGrid"));
		Assert.Equal("Win 100 battles.", Game.Text(dlg, "_avatorObtainText"));
		Assert.Equal("board_conqueror", Game.Find<UISprite>(dlg, "_spriteCityNameFrame").spriteName);
		// A locked title whose item is held gets an enabled unlock button and hint, and no
		// activate button.
		Assert.True(Game.Shown(dlg, "_avatorUnlockButton") && Game.Shown(dlg, "_avatorUnlockHintNode") && !Game.Shown(dlg, "_avatorActivateButton"));
		Assert.True(Game.Find<UIButton>(dlg, "_avatorUnlockButton").isEnabled);
		Pick(dlg, "War Titles", "Warlord");
		Assert.Equal(new[] { "Troop Attack +3%" }, Benefits(dlg, "_benefitGrid"));
		UISprite[] frames = Game.Find<UITexture>(dlg, "_texturePlayerIcon").GetComponentsInChildren<UISprite>();
		Assert.Equal("frame_warlord", Assert.Single(frames).spriteName);
		Assert.True(Game.Shown(dlg, "_avatorActivateButton") && !Game.Shown(dlg, "_avatorUnlockButton"));
	}

	[Fact]
	public void UnlockingUsesTheItemAndMarksTheTitleNew()
	{
		GameServer server = Start(0);
		LordTitleDlg dlg = Open();
		// The lock mark on Baron spends none of the held item and adds no title 3.
		Catalog(dlg, "Baron").OnLockMarkClick();
		Assert.Equal(1, server.items[201]);
		Assert.False(server.lordTitles.ContainsKey(3));
		Pick(dlg, "War Titles", "Conqueror");
		dlg.OnUnlockAvatorClick();
		Assert.Equal(0, server.items[201]);
		Assert.True(server.lordTitles.ContainsKey(1));
		// The client item table drops to 0 along with the server's, and the newly unlocked title
		// stays marked new until it is clicked.
		Assert.Equal(0, DBManager.inst.DB_Item.Get(201).quantity);
		Assert.Equal("Activate", Game.Text(dlg, "_avatorActivateButtonText"));
		Assert.False(Mark(dlg, "Conqueror", "_catalogLockStatus") || Mark(dlg, "Conqueror", "_catalogCanUnlockStatus"));
		Assert.True(Mark(dlg, "Conqueror", "_catalogNewStatus"));
		Catalog(dlg, "Conqueror").OnCatalogClicked();
		Assert.False(Mark(dlg, "Conqueror", "_catalogNewStatus"));
	}

	[Fact]
	public void ActivatingSetsThePlayersTitleAndDeactivatingClearsIt()
	{
		GameServer server = Start(0);
		LordTitleDlg dlg = Open();
		Pick(dlg, "War Titles", "Warlord");
		Assert.Equal("Activate", Game.Text(dlg, "_avatorActivateButtonText"));
		dlg.OnActivateAvatorClick();
		Assert.Equal(2, server.players[1].lordTitle);
		Assert.Equal("Deactivate", Game.Text(dlg, "_avatorActivateButtonText"));
		Assert.Equal("Title activated\nWarlord is now your title.", Game.Toast());
		// A second click on the same button deactivates the title, setting the worn title back to
		// 0.
		dlg.OnActivateAvatorClick();
		Assert.Equal(0, server.players[1].lordTitle);
		Assert.Equal("Activate", Game.Text(dlg, "_avatorActivateButtonText"));
	}

	[Fact]
	public void ObtainLinksOpenAchievementsTrialsOrStore()
	{
		GameServer server = Start(0);
		// The server level drops to 9 after the start, so the client keeps 12 until the Login
		// below. The Merlin's Trials link opens at first, and after the refresh it is refused with
		// a toast naming level 10.
		server.cityLevel = 9;
		LordTitleDlg dlg = Open();
		Assert.Contains("IAP/IAPStoreDlg", Game.Log(dlg.OnObtainTitleClick));
		Pick(dlg, "War Titles", "Conqueror");
		Assert.Contains("Achievement/AchievementDlg", Game.Log(dlg.OnObtainTitleClick));
		Pick(dlg, "War Titles", "Warlord");
		Assert.Contains("MerlinTrials/MelinTrialDlg", Game.Log(dlg.OnObtainTitleClick));
		Game.Login();
		Assert.Equal(9, CityManager.inst.mStronghold.mLevel);
		Assert.DoesNotContain("MelinTrialDlg", Game.Log(dlg.OnObtainTitleClick));
		Assert.Equal("Merlin's Trials open at stronghold level 10.", Game.Toast());
	}

	[Fact]
	public void TotalBenefitSumsEveryUnlockedTitle()
	{
		GameServer server = Start(0);
		// Adding title 1 on the server reaches the client only after GetLordTitles reloads the
		// payload.
		server.lordTitles[1] = 0;
		LordTitlePayload.Instance.GetLordTitles();
		Open().OnTotalBenefitClick();
		LordTitleTotalBenefitPopup popup = Game.Open<LordTitleTotalBenefitPopup>();
		// Warlord's +3% and Conqueror's +5% add up to +8%. The load bonus comes from Conqueror
		// alone.
		Assert.Equal(new[] { "Troop Attack +8%", "Troop Load +100" }, Benefits(popup, "_table"));
		Assert.False(Game.Shown(popup, "_objNoBenefit"));
		popup.OnCloseClick();
		Assert.Null(Game.Open<LordTitleTotalBenefitPopup>());
		server.lordTitles.Clear();
		LordTitlePayload.Instance.GetLordTitles();
		popup = Game.Popup<LordTitleTotalBenefitPopup>("LordTitle/LordTitleTotalBenefitPopup");
		Assert.Empty(Benefits(popup, "_table"));
		Assert.True(Game.Shown(popup, "_objNoBenefit"));
	}

	[Fact]
	public void DetailPopupActivatesAnUnlockedTitleOrLeadsToTheDialog()
	{
		GameServer server = Start(0);
		var popup = Game.Popup<LordTitleDetailPopup>("LordTitle/LordTitleDetailPopup", new LordTitleDetailPopup.Parameter { lordTitleId = 2 });
		Assert.Equal("frame_warlord", Game.Find<UISprite>(popup, "_textureAvatorIcon").spriteName);
		Assert.Equal("Warlord", Game.Text(popup, "_labelAvatorName"));
		Assert.Equal("Clear Merlin's Trials.", Game.Text(popup, "_labelAvatorDescription"));
		Assert.Equal(new[] { "Troop Attack +3%" }, Benefits(popup, "_grid"));
		Assert.True(Game.Find<UIButton>(popup, "_buttonActivateAvator").isEnabled);
		// Activating the unlocked title 2 from the popup sets it on the server and closes the
		// popup.
		popup.OnActivateAvatorClick();
		Assert.Equal(2, server.players[1].lordTitle);
		Assert.Null(Game.Open<LordTitleDetailPopup>());
		popup = Game.Popup<LordTitleDetailPopup>("LordTitle/LordTitleDetailPopup", new LordTitleDetailPopup.Parameter { lordTitleId = 1 });
		// Title 1 is still locked, so activate is disabled and the view button leads to the title
		// dialog instead.
		Assert.False(Game.Find<UIButton>(popup, "_buttonActivateAvator").isEnabled);
		popup.OnViewTitleClick();
		Assert.Null(Game.Open<LordTitleDetailPopup>());
		Assert.NotNull(Game.Open<LordTitleDlg>());
	}

	[Fact]
	public void PayloadKeepsNewMarksForEachPlayer()
	{
		Start(0);
		LordTitlePayload payload = LordTitlePayload.Instance;
		Assert.False(payload.IsAvatorLocked(2));
		Assert.True(payload.IsAvatorLocked(1));
		Assert.Equal(1, payload.GetUnlockedStatusCount());
		// For uid 1 the test expects the status sequence 1, 0, 1 to leave title 1 not new, while
		// under uid 2 a single 1 marks it new. The new marks are therefore kept apart per player
		// uid.
		payload.SetUnlockedStatus(1, 1);
		payload.SetUnlockedStatus(1, 0);
		payload.SetUnlockedStatus(1, 1);
		Assert.False(payload.IsAvatorNew(1));
		PlayerData.inst.uid = 2;
		payload.SetUnlockedStatus(1, 1);
		Assert.True(payload.IsAvatorNew(1));
		Assert.Equal("rectangle", payload.GetKingdomNameBackground(0));
		Assert.Equal("board_warlord", payload.GetKingdomNameBackground(2));
		// The city image follows the stronghold level: level 12 maps to the lv5 tile and level 0
		// to lv1.
		Assert.Equal("Prefab/Tiles/tiles_stronghold_lv5", payload.CityImagePath);
		CityManager.inst.mStronghold.mLevel = 0;
		Assert.Equal("Prefab/Tiles/tiles_stronghold_lv1", payload.CityImagePath);
	}
}
