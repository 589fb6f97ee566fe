/*
 * One chat message, either built in code for the player's own text or read from a server
 * Hashtable. That constructor casts directly, so uid, sender_channel_id, channel_id and is_mod
 * must hold a boxed long or bool; a missing or differently typed value throws.
 */
using System.Collections;

public class ChatMessage
{
    public long senderUid;
    public long senderChannelId;
    public long receiveChannelId;
    public bool isMod;
    public string senderName;
    public string senderCustomIconUrl;
    public string senderIcon;
    public string chatText;

    public ChatMessage()
    {
    }

    public ChatMessage(Hashtable ht)
    {
        senderUid = (long)ht["uid"];
        senderChannelId = (long)ht["sender_channel_id"];
        receiveChannelId = (long)ht["channel_id"];
        isMod = (bool)ht["is_mod"];
        senderName = (string)ht["name"];
        senderCustomIconUrl = (string)ht["portrait"];
        senderIcon = (string)ht["icon"];
        chatText = (string)ht["text"];
    }
}
