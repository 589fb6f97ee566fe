using System;
using System.Collections;
using I2.Loc;
using UI;

public class MsgService
{
    public static readonly MsgService Instance = new MsgService();

    // The game's content check on the server: the text comes back as it may be sent.
    public void RemoteCheckChatContent(string text, int type, Action<bool, string> callback)
    {
        MessageHub.inst.GetPortByAction("Chat:checkContent").SendRequest(Utils.Hash("content", text, "type", type), (bool ok, object data) =>
        {
            callback(ok, ok ? (string)((Hashtable)data)["content"] : text);
        }, false);
    }

    public void ShowMuteChatToast()
    {
        string left = Utils.FormatTime(PlayerData.inst.userData.ShutUpLeftTime, false, false);
        UIManager.inst.toast.Show(ScriptLocalization.GetWithMultyContents("chat_silenced_description", true, left), null, 4f, false);
    }
}
