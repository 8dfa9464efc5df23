// Small working replacement, written for this project, for the FastPool asset (FastPoolManager, FastPool):
// one pool per template GameObject; FastInstantiate reuses a deactivated instance or copies the template,
// FastDestroy deactivates the instance and keeps it for the next FastInstantiate.
using System.Collections.Generic;
using UnityEngine;

public static class FastPoolManager
{
	private static readonly Dictionary<GameObject, FastPool> pools = new Dictionary<GameObject, FastPool>();

	public static FastPool CreatePoolC<T>(T component, bool warmOnLoad = true, int preloadCount = 0, int capacity = 0) where T : Component
	{
		FastPool pool = new FastPool(component.gameObject, capacity);
		pools[component.gameObject] = pool;
		if (warmOnLoad) pool.Preload(preloadCount);
		return pool;
	}

	public static FastPool GetPool(Component component, bool createIfNotExists = true)
	{
		FastPool pool;
		if (pools.TryGetValue(component.gameObject, out pool)) return pool;
		return createIfNotExists ? CreatePoolC(component) : null;
	}
}

public class FastPool
{
	private readonly GameObject template;
	private readonly int capacity;
	private readonly Stack<GameObject> cache = new Stack<GameObject>();

	internal FastPool(GameObject template, int capacity)
	{
		this.template = template;
		this.capacity = capacity;
	}

	internal void Preload(int count)
	{
		for (int i = 0; i < count; i++) FastDestroy(Object.Instantiate(template) as GameObject);
	}

	public T FastInstantiate<T>(Transform parent = null) where T : Component
	{
		GameObject go = null;
		while (go == null && cache.Count > 0) go = cache.Pop();
		if (go == null) go = Object.Instantiate(template) as GameObject;
		go.transform.SetParent(parent, false);
		go.SetActive(true);
		return go.GetComponent<T>();
	}

	public void FastDestroy<T>(T sceneObject) where T : Component
	{
		if (sceneObject != null) FastDestroy(sceneObject.gameObject);
	}

	public void FastDestroy(GameObject sceneObject)
	{
		if (sceneObject == null) return;
		if (capacity > 0 && cache.Count >= capacity)
		{
			Object.Destroy(sceneObject);
			return;
		}
		sceneObject.SetActive(false);
		cache.Push(sceneObject);
	}
}
