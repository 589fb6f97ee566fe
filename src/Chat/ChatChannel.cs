/*
 * Holds one channel's messages and unread count for ChatManager, which creates it and adds sent
 * and pushed messages to it. A history load asks the server's Chat:getHistory, replaces the list
 * with the answer and raises onHistoryLoaded; a failed request leaves the list as it was.
 * ReadMessages zeroes the unread count and tells ChatManager, which reports the change only for
 * the player's own channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ChatChannel
{
    public long channelId;
    /// <summary>
    /// 0 means no conversation filter. ChatManager.GetChatChannel overwrites it on every lookup.
    /// </summary>
    public long targetChannelId;
    public int unreadCount;
    public List<ChatMessage> messages = new List<ChatMessage>();
    public Action<ChatMessage> onMessageSended;
    public Action<ChatMessage> onMessageReceived;
    public Action<long> onHistoryLoaded;

    private ChatManager _chatManager;

    public ChatChannel(ChatManager chatManager, long channelId)
    {
        _chatManager = chatManager;
        this.channelId = channelId;
    }

    // The messages shown: on the player's own channel, only the conversation with the target.
    public List<ChatMessage> Messages
    {
        get
        {
            if (targetChannelId == 0)
                return messages;
            // Example: with target 1002, this keeps messages sent by channel 1002 and messages
            // sent to channel 1002, and drops the rest.
            return messages.FindAll(m => m.senderChannelId == targetChannelId || m.receiveChannelId == targetChannelId);
        }
    }

    public void LoadGroupMessage()
    {
        LoadHistory(Utils.Hash("channel_id", channelId));
    }

    public void LoadPersonalHistory()
    {
        LoadHistory(Utils.Hash("channel_id", channelId, "target_channel_id", targetChannelId));
    }

    public void ReadMessages()
    {
        // Already read: no reset and no notice to ChatManager.
        if (unreadCount == 0)
            return;
        unreadCount = 0;
        _chatManager.OnUnreadChanged(this);
    }

    private void LoadHistory(Hashtable postData)
    {
        MessageHub.inst.GetPortByAction("Chat:getHistory").SendRequest(postData, (bool ok, object data) =>
        {
            if (!ok)
                return;
            messages.Clear();
            foreach (Hashtable ht in (ArrayList)((Hashtable)data)["messages"])
                messages.Add(new ChatMessage(ht));
            if (onHistoryLoaded != null)
                onHistoryLoaded(channelId);
        }, false);
    }
}
