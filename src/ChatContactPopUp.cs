/*
 * Popup that hosts a ContactDlg. Each show passes its Parameter's showPendingInvited flag to
 * contactDlg.OnShow, each hide calls contactDlg.OnHide, and the close button removes the popup by
 * its ID.
 */
using UI;

public class ChatContactPopup : UI.Popup 
{
	public const string POPUP_TYPE = "Chat/ChatContactPopup";

    public ContactDlg contactDlg;

    public class Parameter : PopupParameter
    {
        public bool showPendingInvited;
    }

    public ChatContactPopup()
    {
    }

    /// <summary>
    /// orgParam must be a ChatContactPopup.Parameter; ChatDlg opens this popup with
    /// showPendingInvited set to true or false.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        contactDlg.OnShow((orgParam as Parameter).showPendingInvited);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        contactDlg.OnHide();
    }


    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(this.ID,null);
    }
}
