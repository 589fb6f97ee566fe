/*
 * Shows another player's name, message text and portrait from the Paramer passed to OnShow. The
 * cast requires that type: any other parameter type throws InvalidCastException. Closing asks
 * UIManager to close this popup by its ID.
 */
using UI;

// The menu on another player's chat portrait: who he is and what he wrote.
public class ChatMenuPopup : Popup
{
    public class Paramer : PopupParameter
    {
        public long personalChannelId;
        public string personalName;
        public string senderCustomIcon;
        public long personalUid;
        public int personMuteAdmin;
        public string personIcon;
        public string content;
    }

    public UILabel nameLabel;
    public UITexture portrait;
    public UILabel contentLabel;

    public override void OnShow(UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Paramer param = (Paramer)orgParam;
        nameLabel.text = param.personalName;
        contentLabel.text = param.content;
        CustomIconLoader.Instance.requestCustomIcon(portrait, param.senderCustomIcon, param.personIcon);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
