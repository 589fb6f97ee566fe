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
		Assert.Equal("#1 (KNT)Arthur", PlayerData.inst.userData.userName_Kingdom_Alliance_Name);
		Assert.Equal(12, CityManager.inst.mStronghold.mLevel);
		Assert.Equal(4, PlayerData.inst.allianceData.members.Get(1).title);
		Assert.Equal(new long[] { 2 }, DBManager.inst.DB_Contacts.friends);
		Assert.Equal("Lancelot", DBManager.inst.DB_User.GetUserByChannelId(1002).userName);
		Assert.Equal("Conqueror", ConfigManager.inst.DB_LordTitleMain.Get(1).LocName);
		Assert.NotNull(UIManager.inst.toast);
	}
}
