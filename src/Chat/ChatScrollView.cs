using System;
using UnityEngine;

// The selected channel's messages as ChatBar rows.
public class ChatScrollView : MonoBehaviour
{
    public UITable msgTable;
    public ChatBar orgChatBar;

    public ChatChannel channel;
    // False once the player scrolls up from the last message.
    public bool atBottom = true;
    public Action<ChatMessage> onPortaitClick;

    private ChatRows<ChatBar> _bars = new ChatRows<ChatBar>();

    // index -1: the last message.
    public void SetMessageBottom(int index)
    {
        ShowMessages();
        atBottom = index < 0 || index >= _bars.rows.Count - 1;
    }

    public void Release()
    {
        _bars.Release();
    }

    void Update()
    {
        if (channel != null && channel.Messages.Count != _bars.rows.Count)
            ShowMessages();
    }

    private void ShowMessages()
    {
        _bars.Release();
        if (channel == null)
            return;
        foreach (ChatMessage message in channel.Messages)
            _bars.Add(orgChatBar, msgTable.gameObject).SetData(message, this);
        msgTable.Reposition();
    }
}
