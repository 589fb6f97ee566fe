/*
 * Loads Unity resources synchronously behind async-shaped calls. LoadAsync looks in its cache
 * first, loads with Resources.Load on a miss, and calls back at once with the asset and whether it
 * exists. UnLoadAsset only drops the cache entry. CustomIconLoader picks the portrait path, and
 * BuilderFactory assigns the loaded texture to the UITexture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssetManager
{
	public static readonly AssetManager Instance = new AssetManager();

	private Dictionary<string, UnityEngine.Object> _loaded = new Dictionary<string, UnityEngine.Object>();

	public void LoadAsync(string path, Action<UnityEngine.Object, bool> callback)
	{
		UnityEngine.Object asset;
		if (!_loaded.TryGetValue(path, out asset))
			_loaded[path] = asset = Resources.Load(path);
		callback(asset, asset != null);
	}

	public void UnLoadAsset(string path)
	{
		_loaded.Remove(path);
	}
}

public class BuilderFactory
{
	public static readonly BuilderFactory Instance = new BuilderFactory();

	public void HandyBuild(UITexture texture, string path, Action<bool> callback)
	{
		texture.mainTexture = Resources.Load<Texture>(path);
	}
}

public class CustomIconLoader
{
	public static readonly CustomIconLoader Instance = new CustomIconLoader();

	// The player's own portrait when one is set, else the built-in icon.
	public void requestCustomIcon(UITexture texture, string customIconPath, string icon)
	{
		BuilderFactory.Instance.HandyBuild(texture, string.IsNullOrEmpty(customIconPath) ? "Texture/Hero/" + icon : customIconPath, null);
	}
}
