using DB;
using UnityEngine;

// The contact popup's list: the player's friends, or the invites waiting for an answer.
public class ContactDlg : MonoBehaviour
{
    public ChatContactList contactList;

    public void OnShow(bool showPendingInvited)
    {
        contactList.Show(showPendingInvited ? DBManager.inst.DB_Contacts.pendingInvites : DBManager.inst.DB_Contacts.friends);
    }

    public void OnHide()
    {
        contactList.Hide();
    }
}
