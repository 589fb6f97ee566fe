using System;
using System.Collections;
using System.Collections.Generic;
using DB;

// The client's connection to the game server: requests by action, and the server's pushes.
public class MessageHub
{
	public static MessageHub inst;

	private Dictionary<string, Action<Hashtable>> _pushHandlers = new Dictionary<string, Action<Hashtable>>();

	public class Port
	{
		private string _action;

		public Port(string action)
		{
			_action = action;
		}

		// The answer's data goes into DBManager first, then to the callback.
		public void SendRequest(Hashtable postData, Action<bool, object> callback, bool block)
		{
			Hashtable payload;
			bool ok = GameServer.inst.Handle(_action, postData ?? new Hashtable(), out payload);
			if (ok)
				DBManager.inst.Decode(payload);
			if (callback != null)
				callback(ok, payload);
		}
	}

	public MessageHub()
	{
		GameServer.inst.onPush = OnPush;
	}

	public Port GetPortByAction(string action)
	{
		return new Port(action);
	}

	public void AddPushHandler(string action, Action<Hashtable> handler)
	{
		Action<Hashtable> handlers;
		_pushHandlers.TryGetValue(action, out handlers);
		_pushHandlers[action] = handlers + handler;
	}

	private void OnPush(string action, Hashtable payload)
	{
		DBManager.inst.Decode(payload);
		Action<Hashtable> handlers;
		if (_pushHandlers.TryGetValue(action, out handlers))
			handlers(payload);
	}
}
