/*
 * The cool-down is one timestamp. BeginChatConstraint sets it three seconds past Time.time,
 * CanChat turns true once the time reaches it, and ResetChatConstraint clears it so chat is
 * allowed at once. The content check sends the text to the server and reports the result in a
 * Status.
 */
using System;
using System.Collections;
using I2.Loc;
using UI;
using UnityEngine;

// The TorlaZo publisher's chat rules: its own content check and a cool-down between messages.
public class SQChatService
{
    public static readonly SQChatService Instance = new SQChatService();

    private const float CHAT_CD_TIME = 3.0f;

    private float _canChatTime = 0f;

    public class Status
    {
        public int state;  // 1: passed
        public string content;
    }

    public bool CanChat
    {
        get { return Time.time >= _canChatTime; }
    }

    public void BeginChatConstraint()
    {
        _canChatTime = Time.time + CHAT_CD_TIME;
    }

    public void ResetChatConstraint()
    {
        _canChatTime = 0f;
    }

    public void ShowChatCDToast()
    {
        // Rounded up: 1.2 seconds left shows as 2.
        string left = Math.Ceiling(_canChatTime - Time.time).ToString();
        UIManager.inst.toast.Show(ScriptLocalization.GetWithMultyContents("toast_chat_cd", true, left), null, 4f, false);
    }

    public void RemoteCheckChatContent(string text, int chatType, Action<bool, Status> callback)
    {
        MessageHub.inst.GetPortByAction("SQ:checkChatContent").SendRequest(Utils.Hash("content", text, "chat_type", chatType), (bool ok, object data) =>
        {
            // A failed request gives state 0 and the original text.
            callback(ok, new Status { state = ok ? 1 : 0, content = ok ? (string)((Hashtable)data)["content"] : text });
        }, false);
    }
}
