/*
 * Confirmation popup whose three texts and two optional callbacks come from the Parameter given on
 * show; each button closes the popup first and then runs its callback.
 */
using UI;

public class LotteryDiyConfirmPopup : UI.Popup {

    public UILabel titleText;
    public UILabel contentText;
    public UILabel buttonText;

    private string _title;
    private string _content;
    private string _buttonText;

    private System.Action _onOkayButtonPressed;
    private System.Action _onCloseButtonPressed;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter parameter = orgParam as Parameter;
        // With any other parameter type, the fields keep the values from the last show and those
        // are displayed again.
        if(parameter != null) {
            _title = parameter.title;
            _content = parameter.content;
            _buttonText = parameter.buttonText;

            _onOkayButtonPressed = parameter.onOkayButtonPressed;
            _onCloseButtonPressed = parameter.onCloseButtonPressed;
        }
        UpdateUI();
    }

    public void OnOkayBtnPressed()
    {
        // The popup is closed before the callback runs.
        UIManager.inst.ClosePopup(ID);
        if (_onOkayButtonPressed != null)
            _onOkayButtonPressed.Invoke();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
        if (_onCloseButtonPressed != null)
            _onCloseButtonPressed.Invoke();
    }

    void UpdateUI()
    {
       titleText.text = _title;
       contentText.text = _content;
       buttonText.text = _buttonText;
    }

    /// <summary>
    /// Passed to OnShow; any field left null is shown as empty text or skipped as a callback.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter{
        public string title;
        public string content;
        public string buttonText;

        public System.Action onOkayButtonPressed;
        public System.Action onCloseButtonPressed;
    }
		
}
