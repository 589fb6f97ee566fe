/*
 * Switches between the two input rows by SelectedIndex, and InputText reads and writes whichever
 * row is current. The send buttons follow their rows' text only when CheckBt runs, as Clear does
 * after emptying both rows. The megaphone is a toggle whose sprite shows its state, and that state
 * is applied again on each enable. It counts for sending only while the kingdom row is selected.
 */
using UnityEngine;

// The chat's two input rows: 0 is the kingdom row with the megaphone, 1 the alliance, room and private row.
public class ChatInputContainer : MonoBehaviour
{
    /// <summary>
    /// Kingdom input background widths: the long one without a moderator button beside it, the
    /// short one with it.
    /// </summary>
    private const int LONG_INPUT_WIDTH = 560;
    private const int SHORT_INPUT_WIDTH = 460;

    public UIInput kingdomInput;
    public UISprite kingdomInputBg;
    public UISprite megaphoneSprite;
    public UIInput otherInput;
    // ChatDlg's send buttons.
    public UIButton BT_Send;
    public UIButton BT_Send_Alliance;

    private int _selectedIndex = 0;
    private bool _useMegaphone = false;

    /// <summary>
    /// Only a setter. Until it is set, index 0, the kingdom row, is current, even though both rows'
    /// active states stay as they were.
    /// </summary>
    public int SelectedIndex
    {
        set
        {
            _selectedIndex = value;
            kingdomInput.gameObject.SetActive(value == 0);
            otherInput.gameObject.SetActive(value != 0);
        }
    }

    public string InputText
    {
        get
        {
            return Current.value;
        }
        set
        {
            Current.value = value;
        }
    }

    private UIInput Current
    {
        get { return _selectedIndex == 0 ? kingdomInput : otherInput; }
    }

    public void OnEnable()
    {
        SetMegaphone(_useMegaphone);
    }

    public void Clear()
    {
        kingdomInput.value = string.Empty;
        otherInput.value = string.Empty;
        CheckBt();
    }

    public bool IsUseMegahone()
    {
        return _selectedIndex == 0 && _useMegaphone;
    }

    public void OpenMegaphone()
    {
        SetMegaphone(true);
    }

    public void OnMegaphoneClick()
    {
        SetMegaphone(!_useMegaphone);
    }

    // The long input when no moderator button stands beside it.
    public void UseLongInput(bool useLong)
    {
        kingdomInputBg.width = useLong ? LONG_INPUT_WIDTH : SHORT_INPUT_WIDTH;
    }

    public void CheckBt()
    {
        BT_Send.isEnabled = !string.IsNullOrEmpty(kingdomInput.value);
        BT_Send_Alliance.isEnabled = !string.IsNullOrEmpty(otherInput.value);
    }

    private void SetMegaphone(bool on)
    {
        _useMegaphone = on;
        megaphoneSprite.gameObject.SetActive(on);
    }
}
