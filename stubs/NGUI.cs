// Stand-in for NGUI, the UI toolkit and renderer: widgets hold the state the game sets on them and
// nothing is drawn. Only what the game's code calls.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;
	public Pivot pivot = Pivot.Center;
	public Vector2 pivotOffset { get { int i = (int)pivot; return new Vector2(i % 3 * 0.5f, 1f - i / 3 * 0.5f); } }
}

public class UILabel : UIWidget { public string text = ""; }
public class UISprite : UIWidget { public string spriteName; public UIAtlas atlas { get; set; } }
public class UITexture : UIWidget { public Texture mainTexture { get; set; } }
public class UIAtlas : MonoBehaviour {}
public class UIInput : MonoBehaviour { public string value = ""; }
public class UIToggle : MonoBehaviour { public bool value; }
/// <summary>
/// The body is empty here, while NGUI moves the content back to its start.
/// </summary>
public class UIScrollView : MonoBehaviour { public void ResetPosition() {} }

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
	public List<EventDelegate> onClick = new List<EventDelegate>();
}

public class UIGrid : MonoBehaviour
{
	public bool repositionNow;
	/// <summary>
	/// Only the flag is cleared here, while NGUI also lays out the children.
	/// </summary>
	public void Reposition() { repositionNow = false; }
}

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();
	public OnReposition onReposition;
	public bool repositionNow;
	public void Reposition()
	{
		repositionNow = false;
		if (onReposition != null) onReposition();
	}
}

public class EventDelegate
{
	public delegate void Callback();
	Callback _callback;

	public static void Add(List<EventDelegate> list, Callback callback) { list.Add(new EventDelegate { _callback = callback }); }
	public static void Remove(List<EventDelegate> list, Callback callback) { list.RemoveAll(d => d._callback == callback); }

	// The host's click on a button: runs its handlers.
	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray()) d._callback();
	}
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; ++i) SetLayer(go.transform.GetChild(i).gameObject, layer);
	}

	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
	{
		var child = new GameObject("Sprite");
		child.transform.parent = go.transform;
		UISprite sprite = child.AddComponent<UISprite>();
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		// NGUI's AddChild also gives the copy its parent's layer and resets its local position,
		// rotation and scale; this stub does neither.
		return Object.Instantiate(prefab, parent.transform);
	}
}
