/*
 * Lists the player's rooms while the room tab is open and rebuilds them whenever DB_room reports a
 * change. Picking a room hides the list and selects its channel in ChatDlg. It then shows the
 * message and input areas under the room's name, and updates the tab's unread mark.
 */
using Chat;
using DB;
using UI;
using UnityEngine;

// The chat's room tab: the player's rooms as rows; picking one opens its channel in the dialog.
public class ChatRoomViewController : MonoBehaviour
{
    public UIGrid roomGrid;
    public ChatRoomBar orgRoomBar;
    public GameObject roomTabSymbol;
    // ChatDlg's message and input areas and title.
    public Transform msgContainer;
    public Transform inputConatiner;
    public UILabel channelTitle;

    private ChatDlg _chatDlg;
    private ChatRows<ChatRoomBar> _bars = new ChatRows<ChatRoomBar>();

    public void Show(ChatManager chatManager, ChatChannel channel, ChatDlg chatDlg)
    {
        _chatDlg = chatDlg;
        roomGrid.gameObject.SetActive(true);
        // Removing the handler before adding it keeps a single subscription when Show runs again,
        // so the rooms are not rebuilt twice for one change.
        DBManager.inst.DB_room.onDataChanged -= ShowRooms;
        DBManager.inst.DB_room.onDataChanged += ShowRooms;
        ShowRooms();
    }

    public void Hide()
    {
        DBManager.inst.DB_room.onDataChanged -= ShowRooms;
        roomGrid.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also unsubscribes when the object is disabled without Hide, so DB_room changes stop
    /// rebuilding a hidden list.
    /// </summary>
    public void OnDisable()
    {
        DBManager.inst.DB_room.onDataChanged -= ShowRooms;
    }

    public void OnCreateRoomClick()
    {
        UIManager.inst.OpenPopup(ChatCreateRoomPopup.POPUP_TYPE, null);
    }

    public void OnRoomClick(ChatRoomData room)
    {
        roomGrid.gameObject.SetActive(false);
        _chatDlg.SelectChannel(room.channelId);
        msgContainer.gameObject.SetActive(true);
        inputConatiner.gameObject.SetActive(true);
        channelTitle.text = room.name;
        _chatDlg.CheckSilence();
        UpdateRoomTabSymbol();
    }

    public void UpdateRoomTabSymbol()
    {
        // Checks every room in DB_room, and that check also creates channels for rooms not yet
        // opened.
        roomTabSymbol.SetActive(GameEngine.Instance.ChatManager.HasRoomUnread());
    }

    private void ShowRooms()
    {
        _bars.Release();
        foreach (ChatRoomData room in DBManager.inst.DB_room.rooms)
            _bars.Add(orgRoomBar, roomGrid.gameObject).SetData(room, this);
        roomGrid.Reposition();
    }
}
