/*
 * Keeps one ChatChannel per channel id the player belongs to and routes chat through them.
 * FindChannel makes channels lazily and checks membership on every call: the kingdom channel, the
 * player's own channel, any room in DB_room, and the alliance channel when there is one. Other ids
 * give null. A send may add the player's message locally at once and may send it to the server's
 * Chat:send. Pushes under chat:message add other players' messages and raise the unread count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

public class ChatManager
{
    public Action<int> onPrivateUnreadChanged;

    private Dictionary<long, ChatChannel> _channels = new Dictionary<long, ChatChannel>();

    public ChatManager()
    {
        MessageHub.inst.AddPushHandler("chat:message", OnMessagePushed);
    }

    public long kingdomChannelId { get { return PlayerData.inst.kingdomChannelId; } }
    /// <summary>
    /// 0 when the player has no alliance.
    /// </summary>
    public long allianceChannelId { get { return PlayerData.inst.allianceData != null ? PlayerData.inst.allianceData.channelId : 0; } }
    // The player's own channel: it carries the private messages.
    public long userChannelId { get { return PlayerData.inst.userData.channelId; } }

    /// <summary>
    /// The target is set on every call, so a later call without one clears a private conversation
    /// filter. The result is null for a channel the player is not in.
    /// </summary>
    public ChatChannel GetChatChannel(long channelId, long targetChannelId = 0)
    {
        ChatChannel channel = FindChannel(channelId);
        if (channel != null)
            channel.targetChannelId = targetChannelId;
        return channel;
    }

    public int GetPrivateChannelUnreadCount()
    {
        // The player's own channel always passes the membership check, so this creates it when
        // needed.
        return FindChannel(userChannelId).unreadCount;
    }

    public bool HasRoomUnread()
    {
        // Looking up each room also creates its channel if it was not made yet.
        foreach (ChatRoomData room in DBManager.inst.DB_room.rooms)
            if (FindChannel(room.channelId).unreadCount > 0)
                return true;
        return false;
    }

    // addLocal shows the player's message at once; sendRemote sends the text to the server.
    public void SendGroupMessage(long channelId, string text, Action<bool, object> callback, bool addLocal, bool sendRemote)
    {
        Send(channelId, channelId, text, callback, addLocal, sendRemote);
    }

    /// <summary>
    /// The message is kept in the player's own channel but addressed to the target channel, and the
    /// server request goes to the target.
    /// </summary>
    public void SendPersonalMessage(long targetChannelId, string text, Action<bool, object> callback, bool addLocal, bool sendRemote)
    {
        Send(userChannelId, targetChannelId, text, callback, addLocal, sendRemote);
    }

    // A push notice to the channel's members.
    public void PushGroupMessage(long channelId, string text, Action<bool, object> callback)
    {
        MessageHub.inst.GetPortByAction("Chat:push").SendRequest(Utils.Hash("channel_id", channelId, "content", text), callback, false);
    }

    public void OnUnreadChanged(ChatChannel channel)
    {
        if (channel.channelId == userChannelId && onPrivateUnreadChanged != null)
            onPrivateUnreadChanged(channel.unreadCount);
    }

    // The channel, or null for one the player is not in.
    private ChatChannel FindChannel(long channelId)
    {
        // Without the 0 check, a player with no alliance would accept channel 0 as the alliance
        // channel.
        bool member = channelId == kingdomChannelId || channelId == userChannelId || DBManager.inst.DB_room.GetRoomByChannelId(channelId) != null
            || (channelId == allianceChannelId && channelId != 0);
        if (!member)
            return null;
        ChatChannel channel;
        if (!_channels.TryGetValue(channelId, out channel))
            _channels[channelId] = channel = new ChatChannel(this, channelId);
        return channel;
    }

    private void Send(long channelId, long receiveChannelId, string text, Action<bool, object> callback, bool addLocal, bool sendRemote)
    {
        ChatChannel channel = FindChannel(channelId);
        // A message for a channel the player is not in is not stored locally, but sendRemote still
        // sends it.
        if (addLocal && channel != null)
        {
            UserData self = PlayerData.inst.userData;
            ChatMessage message = new ChatMessage
            {
                senderUid = self.uid,
                senderChannelId = self.channelId,
                receiveChannelId = receiveChannelId,
                isMod = PlayerData.inst.moderatorInfo.IsModerator,
                senderName = self.userName,
                senderCustomIconUrl = self.PortraitIconPath,
                senderIcon = self.Icon,
                chatText = text
            };
            channel.messages.Add(message);
            if (channel.onMessageSended != null)
                channel.onMessageSended(message);
        }
        if (sendRemote)
            MessageHub.inst.GetPortByAction("Chat:send").SendRequest(Utils.Hash("channel_id", receiveChannelId, "content", text), callback, false);
    }

    // Another player's message: it lands in its channel, unread until the player reads it.
    private void OnMessagePushed(Hashtable payload)
    {
        ChatMessage message = new ChatMessage((Hashtable)payload["message"]);
        // Routed by the receiving channel. Another player's private message is addressed to the
        // player's own channel and lands there; messages for channels the player is not in are
        // dropped.
        ChatChannel channel = FindChannel(message.receiveChannelId);
        if (channel == null)
            return;
        channel.messages.Add(message);
        // Counted as unread even while the channel is shown. ChatChannel.ReadMessages sets the
        // count back to zero.
        channel.unreadCount++;
        OnUnreadChanged(channel);
        if (channel.onMessageReceived != null)
            channel.onMessageReceived(message);
    }
}
