using UnityEngine;

namespace WeldaTor {

static public class GameObjectUtil {
	// t itself or its nearest ancestor with that name, else null
	static public Transform FindParent(Transform t, string name) {
		while (t != null && t.name != name) t = t.parent;
		return t;
	}
}

}
