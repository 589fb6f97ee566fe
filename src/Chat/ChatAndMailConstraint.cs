// Below LevelLimit, while the switch is on, a player without a bound account may not talk in the kingdom.
public class ChatAndMailConstraint
{
    public static readonly ChatAndMailConstraint Instance = new ChatAndMailConstraint();

    public int LevelLimit
    {
        get
        {
            GameConfigInfo cfg = ConfigManager.inst.DB_GameConfig.GetData("chat_level_limit");
            return cfg != null ? cfg.ValueInt : 0;
        }
    }

    public bool SwitchState
    {
        get
        {
            GameConfigInfo cfg = ConfigManager.inst.DB_GameConfig.GetData("chat_bind_account_switch");
            return cfg != null && cfg.ValueInt == 1;
        }
    }

    public bool HasBindAccount()
    {
        return PlayerData.inst.hasBindAccount;
    }
}
