/*
 * Handles the room-creation popup. CreateRoomStepDlg1 supplies the room name and privacy, while
 * this popup's own input supplies an optional title with a live byte counter. On done, one
 * createRoom request is sent. If it succeeds, the room list is refetched, and only a successful
 * refetch closes the popup.
 */
using System.Text;
using UI;

public class ChatCreateRoomPopup : UI.Popup 
{
    public const string POPUP_TYPE = "Chat/ChatCreateRoomPopup";
    public class Parameter : PopupParameter
    {
        public long roomId;
    }

    public UIInput input;
    public CreateRoomStepDlg1 stemp1;
    public UILabel titleLabelCount;

    private string newRoomName;
    private bool newRoomIsPrivate;

    public ChatCreateRoomPopup()
    {
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        stemp1.Show();
        // This counts characters, while OnTextChanged counts UTF-8 bytes. For example, the
        // three-character text "abc" shows 3/99 both ways, but a single CJK character shows 1/99
        // here and 3/99 after editing.
        titleLabelCount.text = string.Format("{0}/99", input.value.Length);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void Show(string roomName, bool isPrivate)
    {
        gameObject.SetActive(true);
        newRoomName = roomName;
        newRoomIsPrivate = isPrivate;
        input.value = string.Empty;
    }

    /// <summary>
    /// The value is first cut to 99 by Utils.GetLimitStr. The counter then shows the UTF-8 byte
    /// length, so "héllo" reads 6/99.
    /// </summary>
    public void OnTextChanged()
    {
        input.value = Utils.GetLimitStr(input.value, 99);

        var bytes = System.Text.Encoding.UTF8.GetBytes(input.value);
        titleLabelCount.text = string.Format("{0}/99", bytes.Length);
    }

    public void OnDoneButtonClick()
    {
        // The name comes from the step-one input and passes through the word filter. is_open is
        // "2" for a private room and "1" for a public one. An empty title is replaced by the
        // localized welcome text with the filtered room name inserted.
        MessageHub.inst.GetPortByAction("Chat:createRoom").SendRequest(Utils.Hash(
         "name",IllegalWordsUtils.Filter(stemp1.panel.input.value),
         "is_open",stemp1.isPrivate ? "2" : "1",
         "is_search","1",
         "title", string.IsNullOrEmpty(input.value)  ? I2.Loc.ScriptLocalization.GetWithMultyContents("chat_room_welcome_description",true,IllegalWordsUtils.Filter(stemp1.panel.input.value)) : IllegalWordsUtils.Filter(input.value)), 
        (bool result, object orgSrc) => 
        {
            if (result)
            {
                MessageHub.inst.GetPortByAction("Chat:getInitChatRooms").SendRequest(null, (bool ret, object data) =>
                {
                    if (ret)
                    {
                        UIManager.inst.ClosePopup(ID, null);
                    }
                },true);
            }
        },true);
    }
}
