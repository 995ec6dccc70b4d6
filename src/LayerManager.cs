/*
 * Moves game objects under per-type child transforms of a "LevelLayers" object, choosing the group
 * by matching the object's tag against each group's tags. For groups with a sorting layer and
 * height ordering, it sets the sorting layer on every renderer under the object and, in each
 * frame, the sorting order from the object's height. IncludeGameElement, ChangeLayer and
 * RedoLayerSprites fill per-layer transform lists with cached renderer arrays, which Update then
 * sorts. The static methods share one instance, created by Initialize or taken from the first
 * enabled component, and the code also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode]
public class LayerManager : MonoBehaviour {

	private static LayerManager _instance;

	[System.Serializable]
	public class LayerGroupInfo{
		public string _type;
		public string[] _tags;

		public string _layer;
		public bool _orderByHeight;
		
		private Transform __parent;
		/// <summary>
		/// Backed by a private field that Unity does not serialize, so it is found again or rebuilt
		/// after a reload.
		/// </summary>
		public Transform _parent{get{ return __parent;} set{ __parent = value; } }
	}

	[System.Serializable]
	public class LayerStateInfo{
		public string layer_name;

		private List<Transform> _list;
		public List<Transform> list{get{ return _list;} set{ _list = value; } }
		
		/// <summary>
		/// Renderers collected under each tracked transform; Update sets sortingOrder on these
		/// cached arrays, not on fresh lookups.
		/// </summary>
		public Dictionary<Transform,Renderer[]> renderer_list;
	}


	[SerializeField ]public List<LayerGroupInfo> layerGroups;

	private List<LayerStateInfo> layer_state;



	/// <summary>
	/// Reuses an existing "LevelLayers" object and its component if there are any, and creates only
	/// what is missing.
	/// </summary>
	private static void Initialize(){
		if(_instance)return;
		
		GameObject level_layers = GameObject.Find("LevelLayers");
		
		if(level_layers == null)level_layers = new GameObject("LevelLayers");
		
		LayerManager script = level_layers.GetComponent<LayerManager>();
		if(script == null)script = level_layers.AddComponent<LayerManager>();
		
		_instance = script;
		
		if(_instance.layerGroups == null)
			_instance.layerGroups = new List<LayerGroupInfo>();
		
		if(_instance.layer_state == null)
			_instance.layer_state = new List<LayerStateInfo>();

	}

	public static void IncludeGameElement(GameObject _go){
		if(_instance == null)
			Initialize();
		
		LayerGroupInfo group_target = null;
		foreach(LayerGroupInfo group in _instance.layerGroups){
			// A group with no tag array ends the search, so groups listed after it are never
			// matched; the first matching group wins.
			if(group._tags == null){break;}
			foreach(string tag in group._tags){
				if(_go.CompareTag(tag)){
					group_target = group;
					break;
				}
			}
			if(group_target != null)break;
		}
		
		if(group_target != null){

			// The cached holder is looked up by _type, or created, when it is missing or no longer
			// sits directly under the manager.
			if(group_target._parent == null || group_target._parent.parent!=_instance.transform){
				group_target._parent = _instance.transform.FindChild(group_target._type);
				if(group_target._parent == null){
					
					group_target._parent = new GameObject().transform;
					
					group_target._parent.name = group_target._type;
					group_target._parent.parent = _instance.transform;
					group_target._parent.position = Vector3.zero;
					group_target._parent.localScale = Vector3.one;
				}
			}
			if(group_target._parent.name != group_target._type)
				group_target._parent.name = group_target._type;

			if(_go.transform.parent != group_target._parent)
				_go.transform.parent = group_target._parent;

			// Only groups that have a sorting layer and height ordering get tracked; others are
			// just reparented.
			if(!string.IsNullOrEmpty(group_target._layer) && group_target._orderByHeight){
				LayerStateInfo lsi = null;
				
				if(_instance.layer_state==null)
					_instance.layer_state = new List<LayerStateInfo>();

				foreach(LayerStateInfo lsic in _instance.layer_state){
					if(lsic.layer_name == group_target._layer){
						lsi = lsic;
						break;
					}
				}
				if(lsi==null){
					lsi = new LayerStateInfo();
					lsi.layer_name = group_target._layer;
					lsi.list = new List<Transform>();
					lsi.renderer_list = new Dictionary<Transform, Renderer[]>();
					_instance.layer_state.Add(lsi);
				}

				// Calling this again does not duplicate the entry, but it does refresh the
				// renderer array, for example after children are added.
				if(!lsi.list.Contains(_go.transform))
					lsi.list.Add(_go.transform);

				Renderer[] ch_renderers = _go.transform.GetComponentsInChildren<Renderer>();
				
				if(lsi.renderer_list==null)
						lsi.renderer_list = new Dictionary<Transform, Renderer[]>();

				lsi.renderer_list[_go.transform] = ch_renderers;

				foreach(Renderer r in lsi.renderer_list[_go.transform])
				{
					r.sortingLayerName = lsi.layer_name;
				}
			}
		}
	}

	/// <summary>
	/// Removes the object from ordering only; its cached renderer array stays in renderer_list.
	/// </summary>
	public static void RemoveGameElement(GameObject _go){
		if(_instance == null || _instance.layer_state==null)
			return;

		foreach(LayerStateInfo lsi in _instance.layer_state){
			if(lsi.list!=null)
				lsi.list.Remove(_go.transform);
		}
	}
	
	public static LayerGroupInfo GetGroup(string _name){
		if(!_instance)return null;
		
		foreach(LayerGroupInfo group in _instance.layerGroups){
			if(group._type==_name){
				return group;
			}
		}
		return null;
	}

	/// <summary>
	/// Recollects renderers only for layers that already track this object, then reapplies that
	/// layer's name.
	/// </summary>
	public static void RedoLayerSprites(GameObject _go){
		if(_instance == null || _go==null)
			return;

		if(_instance.layer_state!=null && _instance.layer_state.Count>0){
			foreach(LayerStateInfo lsi in _instance.layer_state){
				if(lsi.renderer_list.ContainsKey(_go.transform))
					{
					Renderer[] ch_renderers = _go.transform.GetComponentsInChildren<Renderer>();
					lsi.renderer_list[_go.transform] = ch_renderers;
					foreach(Renderer r in lsi.renderer_list[_go.transform])
						{
						r.sortingLayerName = lsi.layer_name;
					}
				}
			}
		}
	}

	public static void ChangeLayer(GameObject _go, string new_layer){
		if(_instance == null)
			return;

		// First drops the object from every layer, so it ends up in at most one; an empty name
		// leaves it in none. The object is not reparented.
		if(_instance.layer_state!=null && _instance.layer_state.Count>0){
			foreach(LayerStateInfo lsi in _instance.layer_state){
				lsi.list.Remove(_go.transform);
				lsi.renderer_list.Remove(_go.transform);
			}
		}

		if(!string.IsNullOrEmpty(new_layer)){

			LayerStateInfo lsi = null;
				
			if(_instance.layer_state==null)
				_instance.layer_state = new List<LayerStateInfo>();

			foreach(LayerStateInfo lsic in _instance.layer_state){
				if(lsic.layer_name == new_layer){
					lsi = lsic;
					break;
				}
			}
			if(lsi==null){
				lsi = new LayerStateInfo();
				lsi.layer_name = new_layer;
				lsi.list = new List<Transform>();
				lsi.renderer_list = new Dictionary<Transform, Renderer[]>();
				_instance.layer_state.Add(lsi);
			}

			lsi.list.Add(_go.transform);
			
			Renderer[] ch_renderers = _go.transform.GetComponentsInChildren<Renderer>();
			
			lsi.renderer_list[_go.transform] = ch_renderers;
			
			foreach(Renderer r in lsi.renderer_list[_go.transform])
			{
				r.sortingLayerName = lsi.layer_name;
			}
				
		}
	}

	void OnEnable () {
		if(!_instance)_instance = this;
	}


	void Update () {
		if(layer_state != null && layer_state.Count>0){
			foreach(LayerStateInfo lsi in layer_state){
				if(lsi.list==null)continue;
				
				// Sorts from high to low y, so the lowest object gets the highest order and draws
				// in front. Example: y values 2, 0 and -1 give orders 0, 1 and 2. Equal heights
				// are ordered by instance id, and null entries go first.
				lsi.list.Sort(delegate(Transform _a, Transform _b) {
					if(_a == null)return -1;
					if(_b == null)return 1;
					
					return _a.position.y == _b.position.y ? (_a.gameObject.GetInstanceID() - _b.gameObject.GetInstanceID()) : (_a.position.y - _b.position.y < 0 ? 1 : -1);
				});

				for(int ch = 0;ch<lsi.list.Count;ch++){
					// Only objects that still sit inside a group holder of this manager get an
					// order; others keep whatever order they had.
					if(lsi.renderer_list==null || lsi.list[ch]==null || lsi.list[ch].parent==null || lsi.list[ch].parent.parent != transform)continue;
					foreach(Renderer r in lsi.renderer_list[lsi.list[ch]])
					{
						if(!r)continue;
						if(!r.enabled)continue;
						if(r.sortingOrder != ch)
							r.sortingOrder = ch;
					}
				}
			}
		}
	}

	public static int GetChildCount(string _layer_name){
		if(_instance == null)
			return -1;

		// A direct child with this name is preferred; otherwise the group whose _type matches is
		// used. The result is -1 when neither exists.
		Transform lyr = _instance.transform.FindChild(_layer_name);
		if(lyr) return lyr.childCount;

		foreach(LayerGroupInfo lgi in _instance.layerGroups){
			if(lgi._type == _layer_name && lgi._parent){
				return lgi._parent.childCount;
			}
		}
		return -1;
	}

	public static Transform GetChildByIdx(int _idx, string _layer_name){
		if(_instance == null)
			return null;
		
		Transform lyr = _instance.transform.FindChild(_layer_name);
		if(lyr) return lyr.GetChild(_idx);

		foreach(LayerGroupInfo lgi in _instance.layerGroups){
			// The group path checks the index and returns null when it is out of range.
			if(lgi._type == _layer_name && lgi._parent && lgi._parent.childCount > _idx){
				return lgi._parent.GetChild( _idx );
			}
		}
		return null;
	}

}
