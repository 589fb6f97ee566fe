/*
 * A one-button message popup: OnShow fills the labels from its Parameter and keeps the callback,
 * which OnOkayClick runs after closing the popup.
 */
using System;
using UI;

public class MessageBoxWith1Button : Popup
{
	public class Parameter : PopupParameter
	{
		public string Title;
		public string Content;
		public string Okay;
		public Action OkayCallback;
	}

	public UILabel titleLabel;
	public UILabel contentLabel;
	public UILabel okayLabel;

	private Action _okayCallback;

	public override void OnShow(UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// Any parameter other than this Parameter makes the cast throw, and null fails on the next
		// line.
		Parameter param = (Parameter)orgParam;
		titleLabel.text = param.Title;
		contentLabel.text = param.Content;
		okayLabel.text = param.Okay;
		_okayCallback = param.OkayCallback;
	}

	public void OnOkayClick()
	{
		UIManager.inst.ClosePopup(ID);
		if (_okayCallback != null)
			_okayCallback();
	}
}
