using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Named sprite sets over the renderers of its children: ChangeSprites applies a set, ResetSprites
/// puts back the sprites that they had before.
/// </summary>
public class SkeletalSpriteOverride : MonoBehaviour {

	[Serializable]
	public class SpritePart {
		public string path; // child path, e.g. "hand" or "a/b"
		public Sprite sprite;
	}

	[Serializable]
	public class SpriteSet {
		public string name;
		public List<SpritePart> sprites;
	}

	public List<SpriteSet> sets;

	// The sprite of each changed child before its first change, by path.
	private Dictionary<string, Sprite> original_sprites = new Dictionary<string, Sprite>();

	public void ResetSprites(){
		foreach (KeyValuePair<string, Sprite> kv in original_sprites){
			(transform.FindChild(kv.Key).renderer as SpriteRenderer).sprite = kv.Value;
		}
	}

	public void ChangeSprites(string set_name){
		foreach (SpriteSet set in sets){
			if (set.name != set_name) continue;
			foreach (SpritePart part in set.sprites){
				SpriteRenderer rend = transform.FindChild(part.path).renderer as SpriteRenderer;
				if (!original_sprites.ContainsKey(part.path)) original_sprites[part.path] = rend.sprite;
				rend.sprite = part.sprite;
			}
		}
	}
}
