using System;
using UnityEngine;

// The create-room popup's first step: the room's name and whether it is private.
public class CreateRoomStepDlg1 : MonoBehaviour
{
    [Serializable]
    public class Panel
    {
        public UIInput input;
        public UIToggle privateToggle;
    }

    public Panel panel;
    public bool isPrivate;
    public ChatCreateRoomPopup popup;

    public void Show()
    {
        gameObject.SetActive(true);
        panel.input.value = string.Empty;
        panel.privateToggle.value = false;
    }

    public void OnNextClick()
    {
        isPrivate = panel.privateToggle.value;
        gameObject.SetActive(false);
        popup.Show(panel.input.value, isPrivate);
    }
}
