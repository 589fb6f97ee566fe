/*
 * Creates the game's shared managers in a fixed order and raises the ready flag only after the
 * last step; Instance also hosts the coroutines that Utils.ExecuteInSecs starts.
 */
using DB;
using UI;
using UnityEngine;

public class GameEngine : MonoBehaviour
{
	public static GameEngine Instance;

	private static bool _ready = false;

	public ChatManager ChatManager { get; private set; }

	public static bool IsReady()
	{
		return _ready;
	}

	// The start: config, UI, the login that fills PlayerData and DBManager, chat and lord titles.
	public void StartGame()
	{
		_ready = false;
		Instance = this;
		ConfigManager.inst = new ConfigManager();
		UIManager.inst = Instantiate(Resources.Load<GameObject>("UI/UIManager")).GetComponent<UIManager>();
		PlayerData.inst = new PlayerData();
		CityManager.inst = new CityManager();
		DBManager.inst = new DBManager();
		MessageHub.inst = new MessageHub();
		MessageHub.inst.AddPushHandler("alliance:leave", AllianceManager.Instance.OnLeavePushed);
		// SendRequest hands the login answer to DBManager.inst.Decode before it returns, so
		// DBManager must be created above this call; the null callback drops the result.
		MessageHub.inst.GetPortByAction("player:login").SendRequest(null, null, true);
		ChatManager = new ChatManager();
		LordTitlePayload.Instance.GetLordTitles();
		_ready = true;
	}
}
