using UnityEngine;

// The alliance emblem, drawn from its symbol code.
public class AllianceSymbol : MonoBehaviour
{
	[SerializeField]
	private UISprite _symbol;

	public void SetSymbols(string code)
	{
		_symbol.spriteName = "alliance_symbol_" + code;
	}
}
