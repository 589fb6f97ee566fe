/*
 * Draws one chat row: SetData fills the sender name, text and portrait from a ChatMessage and
 * keeps its scroll view, so a portrait click hands that message to the scroll view's
 * onPortaitClick handler, if one is set.
 */
using UnityEngine;

public class ChatBar : MonoBehaviour
{
    public UILabel senderLabel;
    public UILabel chatTextLabel;
    public UITexture senderPortrait;

    private ChatMessage _message;
    private ChatScrollView _scrollView;

    public void SetData(ChatMessage message, ChatScrollView scrollView)
    {
        _message = message;
        _scrollView = scrollView;
        senderLabel.text = message.senderName;
        chatTextLabel.text = message.chatText;
        CustomIconLoader.Instance.requestCustomIcon(senderPortrait, message.senderCustomIconUrl, message.senderIcon);
    }

    public void OnPortraitClick()
    {
        if (_scrollView.onPortaitClick != null)
            _scrollView.onPortaitClick(_message);
    }
}
