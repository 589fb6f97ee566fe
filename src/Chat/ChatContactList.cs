/*
 * Rebuilds the list on each Show: earlier rows go back to the pool, one ContactBar is filled per
 * uid from DB_User, and the grid is laid out again. A bar's click reports its uid through
 * onContactBarClick.
 */
using System;
using System.Collections.Generic;
using DB;
using UnityEngine;

// Players as ContactBar rows: the player's friends in the chat's private tab.
public class ChatContactList : MonoBehaviour
{
    public UIGrid contactGrid;
    public ContactBar orgContactBar;

    public Action<long> onContactBarClick;

    private ChatRows<ContactBar> _bars = new ChatRows<ContactBar>();

    public void Show()
    {
        Show(DBManager.inst.DB_Contacts.friends);
    }

    public void Show(List<long> uids)
    {
        gameObject.SetActive(true);
        _bars.Release();
        foreach (long uid in uids)
            _bars.Add(orgContactBar, contactGrid.gameObject).SetData(DBManager.inst.DB_User.Get(uid), this);
        contactGrid.Reposition();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
