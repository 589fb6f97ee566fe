/*
 * A friend row: SetData shows the user's name with alliance and portrait and keeps the uid, which
 * a click passes to the list's onContactBarClick handler if one is set.
 */
using DB;
using UnityEngine;

public class ContactBar : MonoBehaviour
{
    public UILabel contactName;
    public UITexture contactPortrait;

    private long _uid;
    private ChatContactList _list;

    public void SetData(UserData user, ChatContactList list)
    {
        _uid = user.uid;
        _list = list;
        contactName.text = user.userName_Alliance_Name;
        CustomIconLoader.Instance.requestCustomIcon(contactPortrait, user.PortraitIconPath, user.Icon);
    }

    public void OnClick()
    {
        if (_list.onContactBarClick != null)
            _list.onContactBarClick(_uid);
    }
}
