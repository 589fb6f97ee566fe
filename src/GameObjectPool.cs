/*
 * Release and AddChild act as a stack, so the last object released is the first one reused;
 * Initialize with a different prefab destroys every pooled copy first.
 */
using System.Collections.Generic;
using UnityEngine;

// Rows made from one prefab, kept under root while released and reused by AddChild.
public class GameObjectPool
{
	private GameObject _prefab;
	private GameObject _root;
	private List<GameObject> _pooled = new List<GameObject>();

	public void Initialize(GameObject prefab, GameObject root)
	{
		if (prefab != _prefab)
			Clear();
		_prefab = prefab;
		_root = root;
	}

	public GameObject AddChild(GameObject parent)
	{
		if (_pooled.Count == 0)
			return NGUITools.AddChild(parent, _prefab);
		GameObject go = _pooled[_pooled.Count - 1];
		_pooled.RemoveAt(_pooled.Count - 1);
		// A reused object is still inactive and the caller must activate it, while a fresh copy
		// keeps the prefab's active state.
		go.transform.parent = parent.transform;
		return go;
	}

	public void Release(GameObject go)
	{
		go.SetActive(false);
		go.transform.parent = _root.transform;
		_pooled.Add(go);
	}

	public void Clear()
	{
		foreach (GameObject go in _pooled)
			Object.Destroy(go);
		_pooled.Clear();
	}
}
