using System;
using UnityEngine;

// The create-room popup's first step: the room's name and whether it is private.
public class CreateRoomStepDlg1 : MonoBehaviour
{
    [Serializable]
    public class Panel
    {
        public UIInput input;
    }

    public Panel panel;
    public bool isPrivate;
    public ChatCreateRoomPopup popup;

    public void Show()
    {
        gameObject.SetActive(true);
        panel.input.value = string.Empty;
        isPrivate = false;
    }

    public void OnNextClick()
    {
        gameObject.SetActive(false);
        popup.Show(panel.input.value, isPrivate);
    }
}
