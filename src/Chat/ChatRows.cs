using System.Collections.Generic;
using UnityEngine;

// A list view's rows, made from its row template and reused through GameObjectPool.
public class ChatRows<T> where T : Component
{
    public List<T> rows = new List<T>();

    private GameObjectPool _pool = new GameObjectPool();

    public T Add(T template, GameObject parent)
    {
        _pool.Initialize(template.gameObject, parent);
        GameObject go = _pool.AddChild(parent);
        go.SetActive(true);
        T row = go.GetComponent<T>();
        rows.Add(row);
        return row;
    }

    public void Release()
    {
        foreach (T row in rows)
            _pool.Release(row.gameObject);
        rows.Clear();
    }
}
