using UnityEngine;

/// <summary>
/// Precaches inactive copies of prefabs under a "PoolManager" object.
/// </summary>
static public class PoolManager {
	[System.Serializable]
	public class CachePoolData {
		public string prefabPath;
		public int count;
	}

	static private GameObject pool_root;

	// count inactive copies of Resources prefabPath
	static public void PrecachePool(CachePoolData data) {
		if (!pool_root) pool_root = new GameObject("PoolManager");
		GameObject prefab = (GameObject)Resources.Load(data.prefabPath);
		for (int i = 0; i < data.count; i++) {
			GameObject copy = (GameObject)Object.Instantiate(prefab);
			copy.SetActive(false);
			copy.transform.parent = pool_root.transform;
		}
	}

	// GameManager destroys the "PoolManager" object itself
	static public void FreePoolManager() {
		pool_root = null;
	}
}
