/*
 * Checks three scene components in scenes loaded from JSON through PlayerLoop. LocalizeText
 * translates its TextMesh, LayerManager parents objects into tag groups and orders their sprites
 * by height, and SpriteUIPath lays sprites along a Bézier chain. Each test builds its own scene
 * from single-quoted JSON.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Marks a text that LocalizeText leaves untranslated, as the object s shows.
/// </summary>
public class TextShadow : MonoBehaviour { }

public class TextLayerPathTests : GameTest
{
	static TextMesh Text(string name) { return GameObject.Find(name).GetComponent<TextMesh>(); }

	[Fact]
	public void LocalizeTextTranslatesItsKeyOnAwakeEnableAndChange()
	{
		LocalizationManager.LoadLanguage("spanish");
		PlayerLoop.LoadScene(("[{'name':'a','components':[{'type':'TextMesh','text':'SURVIVE'},{'type':'LocalizeText'}]},"
			+ "{'name':'s','components':[{'type':'TextMesh','text':'SURVIVE'},{'type':'TextShadow'},{'type':'LocalizeText'}]}]").Replace('\'', '"'));
		TextMesh a = Text("a"), s = Text("s");
		Assert.Equal("Sobrevive", a.text);
		// Re-enabling the object translates the new text; a change made while it is active is
		// translated within a frame.
		a.gameObject.SetActive(false);
		a.text = "KILL ALL";
		a.gameObject.SetActive(true);
		Assert.Equal("Acaba con todos", a.text);
		a.text = "NO HIT";
		Host.Frames(1);
		Assert.Equal("Que no te toquen", a.text);
		a.text = "no.such.key";
		Host.Frames(1);
		Assert.Equal("no.such.key", a.text);
		a.text = "KILL ALL";
		// The true argument makes the language change reach texts already on screen.
		LocalizationManager.LoadLanguage("german", true);
		Assert.Equal("Besiege alle", a.text);
		Assert.Equal("SURVIVE", s.text);
	}

	[Fact]
	public void LayerManagerGroupsByTagAndOrdersLowerObjectsInFront()
	{
		PlayerLoop.LoadScene(("[{'name':'LevelLayers','components':[{'type':'LayerManager','layerGroups':["
			+ "{'_type':'Enemies','_tags':['Enemy'],'_layer':'Chars','_orderByHeight':true},{'_type':'Props','_tags':['Prop']}]}]},"
			+ "{'name':'e1','tag':'Enemy','position':{'y':1},'components':[{'type':'SpriteRenderer'}]},"
			+ "{'name':'e2','tag':'Enemy','children':[{'name':'arm','components':[{'type':'SpriteRenderer'}]}]},"
			+ "{'name':'e3','tag':'Enemy','components':[{'type':'SpriteRenderer'}]},"
			+ "{'name':'p','tag':'Prop','components':[{'type':'SpriteRenderer'}]},{'name':'u'}]").Replace('\'', '"'));
		GameObject e1 = GameObject.Find("e1"), e2 = GameObject.Find("e2"), e3 = GameObject.Find("e3"), p = GameObject.Find("p"), u = GameObject.Find("u");
		// u matches no tag and stays without a parent; e1 is passed in twice.
		foreach (GameObject go in new[] { e3, e1, e2, p, u, e1 }) LayerManager.IncludeGameElement(go);
		Renderer r1 = e1.transform.renderer, r2 = e2.transform.FindChild("arm").renderer, r3 = e3.transform.renderer;
		Assert.Equal("Enemies", e2.transform.parent.name);
		Assert.Equal("LevelLayers", e2.transform.parent.parent.name);
		Assert.Equal("Props", p.transform.parent.name);
		Assert.Null(u.transform.parent);
		Assert.Equal("Chars", r2.sortingLayerName);
		Assert.NotEqual("Chars", p.transform.renderer.sortingLayerName);
		Host.Frames(1);
		// e1 stands highest at y = 1 and gets order 0, and lower objects get higher orders, so
		// they draw in front.
		Assert.Equal(new[] { 0, 1, 2 }, new[] { r1.sortingOrder, r2.sortingOrder, r3.sortingOrder }); // e2, e3 tie: by instance id

		LayerManager.ChangeLayer(e1, "Front");
		// An empty layer takes e2 out of the ordering, so its hand-set order stays at 9, and e3,
		// now alone, gets 0.
		LayerManager.ChangeLayer(e2, "");
		r2.sortingOrder = 9;
		Host.Frames(1);
		Assert.Equal("Front", r1.sortingLayerName);
		Assert.Equal(new[] { 0, 9, 0 }, new[] { r1.sortingOrder, r2.sortingOrder, r3.sortingOrder });
	}

	[Fact]
	public void TracePathLaysSpritesAlongTheBezierChainAndStepsZeroClears()
	{
		SpriteUIPath path = PlayerLoop.LoadScene(("{'name':'path','components':[{'type':'SpriteUIPath','pathSprite':'dot','sortingLayerName':'UI','sortingOrder':3,'steps':2,'path_points':["
			+ "{'point':{'x':0,'y':0},'ctrl':{'x':1,'y':0}},{'point':{'x':4,'y':0},'ctrl':{'x':0,'y':2}},{'point':{'x':4,'y':4}}]}]}").Replace('\'', '"'))[0].GetComponent<SpriteUIPath>();
		path.TracePath();
		Transform t = path.transform;
		// Two segments of two steps each, plus the end point, make five sprites.
		Assert.Equal(5, t.childCount);
		// Each point's ctrl is added going out and subtracted coming in. The first segment runs
		// (0,0), (1,0), (4,-2), (4,0), and at t = 0.5 it gives ((0+3+12+4)/8, (0+0-6+0)/8) =
		// (2.375, -0.75).
		Assert.Equal(new Vector2(2.375f, -0.75f), (Vector2)t.GetChild(1).localPosition);
		// The second segment runs (4,0), (4,2), (4,4), (4,4), because the last point has no ctrl;
		// at t = 0.5 it gives (4, 22/8 = 2.75).
		Assert.Equal(new Vector2(4, 2.75f), (Vector2)t.GetChild(3).localPosition);
		Assert.Equal(new Vector2(4, 4), (Vector2)t.GetChild(4).localPosition);
		SpriteRenderer r = t.GetChild(4).renderer as SpriteRenderer;
		Assert.Equal("dot UI 3", r.sprite.name + " " + r.sortingLayerName + " " + r.sortingOrder);
		path.steps = 0;
		path.TracePath();
		Assert.Equal(0, t.childCount);
	}
}
