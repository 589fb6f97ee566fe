public static class ChatMessageManager
{
    // The megaphone message, sent to the whole kingdom.
    public static void SendSpeakerMessage(string text)
    {
        ChatManager chatManager = GameEngine.Instance.ChatManager;
        chatManager.SendGroupMessage(chatManager.kingdomChannelId, text, null, true, true);
    }
}
