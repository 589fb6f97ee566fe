using System;
using System.Collections;

public class AllianceManager
{
	public static readonly AllianceManager Instance = new AllianceManager();

	public Action onLeave;

	// The server's push when the player left the alliance; PlayerData has already dropped it.
	public void OnLeavePushed(Hashtable payload)
	{
		if (onLeave != null)
			onLeave();
	}
}
