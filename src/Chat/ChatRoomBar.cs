/*
 * One room row: it shows the room's name and, on click, hands the room to the
 * ChatRoomViewController that filled it.
 */
using DB;
using UnityEngine;

public class ChatRoomBar : MonoBehaviour
{
    public UILabel roomName;

    private ChatRoomData _room;
    private ChatRoomViewController _controller;

    public void SetData(ChatRoomData room, ChatRoomViewController controller)
    {
        _room = room;
        _controller = controller;
        roomName.text = room.name;
    }

    public void OnClick()
    {
        _controller.OnRoomClick(_room);
    }
}
