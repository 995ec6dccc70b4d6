/*
 * Checks how panels and touch input share control. The scene has a MainMenu with a plain panel, an
 * animated panel and a dim layer, plus a HUD of buttons and touch axes set out along x at several
 * depths. A PanelProbe on every panel and element logs the Back and Pick messages it receives into
 * one static list, which the constructor clears while reloading the scene before each test.
 * Touches are given at world points converted to screen space, and each Hold sets one touch and
 * advances exactly one frame, so touch phases follow one another frame by frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Records the actions that panels and buttons send.
public class PanelProbe : MonoBehaviour
{
	/// <summary>
	/// Shared by every probe; entries are prefixed with the receiver's name, which shows whether an
	/// action reached the panel or the element.
	/// </summary>
	public static List<string> log = new List<string>();
	/// <summary>
	/// Back is the panels' cancelAction; Pick is every element's but_action and receives the
	/// button's name.
	/// </summary>
	void Back() { log.Add(name + ":Back"); }
	void Pick(string but) { log.Add(name + ":" + but); }
}

public class PanelInputTests : GameTest
{
	/// <summary>
	/// The element's Box2D runs from x - 0.5 to x - 0.5 + w and from y -1 to 1. For example, low (x
	/// 0, w 3) spans -0.5 to 2.5, so a touch at x 2 reaches low alone. The one name n is used as
	/// the button name, the axis name and the object name.
	/// </summary>
	static string El(string type, string n, int x, int depth, int w = 1, string kids = "")
	{
		return "{'name':'" + n + "','position':{'x':" + x + "},'components':[{'type':'" + type + "','but_name':'" + n + "','axis_name':'" + n
			+ "','but_action':'Pick','depth':" + depth + "},{'type':'Box2D','box_rect':{'x':-0.5,'y':-1,'width':" + w + ",'height':2}},{'type':'PanelProbe'}],'children':[" + kids + "]}";
	}

	/// <summary>
	/// Menu.Panel's accept action Nope has no receiver. Menu.Anim fires OnShow and OnHide 0.2 into
	/// its show and hide states. high and twin share depth 5 above low at 0, while pin and
	/// menu_cursor sit at 9999.
	/// </summary>
	static readonly string scene = ("[{'name':'cam','tag':'MainCamera','position':{'z':-10},'components':[{'type':'Camera'}]},"
		+ "{'name':'MainMenu','components':[{'type':'MainMenu'}],'children':[{'name':'Menu.DimLayer','active':false},{'name':'Menu.SplashScreen','active':false},"
		+ "{'name':'Menu.Panel','active':false,'components':[{'type':'MenuPanel','cancelAction':'Back','acceptAction':'Nope'},{'type':'PanelProbe'}],'children':["
		+ El("mUIButton", "ok", 0, 0) + "]},"
		+ "{'name':'Menu.Anim','active':false,'components':[{'type':'MenuPanel','cancelAction':'Back'},{'type':'PanelProbe'},{'type':'Animator','states':["
		+ "{'name':'base.show','events':[{'function':'OnShow','time':0.2}]},{'name':'base.hide','events':[{'function':'OnHide','time':0.2}]}]}]}]},"
		+ "{'name':'HUD','children':[" + El("mUIButton", "low", 0, 0, 3) + "," + El("mUIButton", "high", 0, 5) + "," + El("mUIButton", "twin", 0, 5) + ","
		+ El("mUIButton", "pin", -2, 9999) + "," + El("mUITouchAxis", "scroll", -4, 0) + "," + El("mUITouchAxis", "menu_cursor", 4, 9999) + "]}]").Replace('\'', '"');

	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts from a fresh scene and an
	/// empty log.
	/// </summary>
	public PanelInputTests() { PanelProbe.log.Clear(); PlayerLoop.LoadScene(scene); }

	static void Hold(float x, float y, TouchPhase phase)
	{
		Touch t = new Touch();
		t.position = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
		t.phase = phase;
		Input.SetTouches(t);
		Host.Frames(1);
	}

	[Fact]
	public void PanelWithoutAnimatorShowsAtOnceBlocksAndHidesOnTheNextUpdate()
	{
		// A panel without an Animator takes input at once, blocks the layer and shows the dim
		// layer.
		MainMenu.GoToMenu("Menu.Panel", false);
		Host.Command("key menu_cancel");
		Host.Command("key menu_accept"); // no receiver: ignored
		Assert.Equal(new[] { "Menu.Panel:Back" }, PanelProbe.log);
		Assert.True(InputTouchManager.HasLayerBlock() && MainMenu.IsMenuOpen("Menu.DimLayer"));
		MainMenu.GoToMenu("Menu.Anim", false);
		// HideMenu leaves the panel open until the next frame's update.
		MainMenu.HideMenu("Menu.Panel");
		Assert.True(MainMenu.IsMenuOpen("Menu.Panel"));
		Host.Frames(1);
		Assert.False(MainMenu.IsMenuOpen("Menu.Panel"));
		Assert.True(MainMenu.IsMenuOpen("Menu.DimLayer")); // Menu.Anim still blocks
		InputTouchManager.ResetLayerBlock(); // as on the way to the menu: its pop finds no block
		MainMenu.HideMenu("Menu.Anim");
		Host.Frames(10);
		Assert.False(MainMenu.IsMenuOpen("Menu.Anim") || MainMenu.IsMenuOpen("Menu.DimLayer"));
	}

	[Fact]
	public void AnimatedPanelActsOnlyBetweenOnShowAndHide()
	{
		// Cancel is ignored before OnShow and after HideMenu, and the panel stays open until its
		// hide animation ends, so only the middle press is logged.
		MainMenu.GoToMenu("Menu.Anim", false);
		Host.Command("key menu_cancel");
		Host.Frames(10);
		Host.Command("key menu_cancel");
		MainMenu.HideMenu("Menu.Anim");
		Host.Command("key menu_cancel");
		Assert.Equal(new[] { "Menu.Anim:Back" }, PanelProbe.log);
		Assert.True(MainMenu.IsMenuOpen("Menu.Anim"));
		Host.Frames(10);
		Assert.False(MainMenu.IsMenuOpen("Menu.Anim"));
	}

	[Fact]
	public void TouchGoesToTheDeepestElementsAboveTheDepthBlock()
	{
		// high and twin, both at depth 5, get the touch at (0, 0); low lies under them at depth 0
		// and gets nothing.
		Hold(0, 0, TouchPhase.Began);
		Assert.True(InputTouchManager.GetButtonDown("high") && InputTouchManager.GetButtonDown("twin"));
		Assert.False(InputTouchManager.GetButton("low"));
		// At x 2 only low's box is hit, so the touch moves to low.
		Hold(2, 0, TouchPhase.Moved);
		Assert.True(InputTouchManager.GetButton("low"));
		Hold(2, 0, TouchPhase.Canceled);
		Input.SetTouches();
		Host.Frames(1);
		Assert.False(InputTouchManager.GetButton("low"));
		// A depth block of 1 cuts off low at depth 0.
		InputTouchManager.SetDepthBlock(1);
		Hold(2, 0, TouchPhase.Moved);
		Assert.False(InputTouchManager.GetButton("low"));
	}

	[Fact]
	public void PanelBlockKeepsOnlyItsElementsAndDepth9999Live()
	{
		// With the panel open only its own ok stays live; high, outside the panel, is blocked.
		MainMenu.GoToMenu("Menu.Panel", false);
		Hold(0, 0, TouchPhase.Began);
		Assert.True(InputTouchManager.GetButton("ok"));
		Assert.False(InputTouchManager.GetButton("high"));
		// pin at depth 9999 stays live despite both the panel and the depth block.
		InputTouchManager.SetDepthBlock(1);
		Hold(-2, 0, TouchPhase.Moved);
		Assert.True(InputTouchManager.GetButton("pin"));
	}

	[Fact]
	public void ButtonSendsItsActionToItsPanel()
	{
		MainMenu.GoToMenu("Menu.Panel", false);
		// Both the click and the device key send Pick to the panel, not to ok's own probe.
		Host.Command("click ok");
		Host.Command("key ok");
		Host.Command("key high"); // outside the panel: its device button is ignored too
		Assert.Equal(new[] { "Menu.Panel:ok", "Menu.Panel:ok" }, PanelProbe.log);
	}

	[Fact]
	public void AxisIsTheStrongerOfDeviceAndTouchAndZeroWithoutALiveAxis()
	{
		// scroll takes the device's x of 0.1. none has no touch element, so its device axis gives
		// zero.
		Input.SetAxis("scroll.x", 0.1f);
		Input.SetAxis("none.x", 1f);
		Assert.Equal(new Vector2(0.1f, 0), InputTouchManager.GetAxis("scroll"));
		Assert.Equal(Vector2.zero, InputTouchManager.GetAxis("none"));
		// Dragging up by 1 inside scroll gives y 0.5, stronger than the device's y of 0.
		Hold(-4, -0.5f, TouchPhase.Began);
		Hold(-4, 0, TouchPhase.Moved);
		Hold(-4, 0.5f, TouchPhase.Moved);
		Assert.Equal(0.5f, InputTouchManager.GetAxis("scroll").y, 3);
		// The open panel blocks scroll, so both device and touch give zero.
		MainMenu.GoToMenu("Menu.Panel", false);
		Assert.Equal(Vector2.zero, InputTouchManager.GetAxis("scroll"));
	}

	[Fact]
	public void HandCursorFollowsMouseAndStickInViewAndClicks()
	{
		// Opening a panel creates the HandCursor, released at first.
		MainMenu.GoToMenu("Menu.Panel", false);
		Host.Frames(1);
		GameObject hand = GameObject.Find("HandCursor");
		SpriteRenderer sprite = hand.transform.FindChild("hand").renderer as SpriteRenderer;
		Assert.Equal("hand_released", sprite.sprite.name);
		Input.SetMousePosition(new Vector3(99999, Camera.main.WorldToScreenPoint(new Vector3(0, 2, 0)).y, 0));
		Host.Frames(1);
		Assert.Equal(4.8f, hand.transform.position.x, 3); // kept in the camera view
		Assert.Equal(2f, hand.transform.position.y, 3);
		// Held at -1 for 10 frames, the stick moves the hand 1 unit left, from 4.8 to 3.8.
		Input.SetAxis("menu_cursor.x", -1f);
		Host.Frames(10);
		Input.SetAxis("menu_cursor.x", 0f);
		Assert.Equal(3.8f, hand.transform.position.x, 3);
		// Pressing over ok shows the clicked sprite, and releasing logs the first ok; the
		// menu_cursor_click key logs the second.
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(Vector3.zero));
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Assert.Equal("hand_clicked", sprite.sprite.name);
		Input.SetMouseButton(0, false);
		Host.Frames(2);
		Host.Command("key menu_cursor_click");
		Host.Frames(1);
		Assert.Equal(new[] { "Menu.Panel:ok", "Menu.Panel:ok" }, PanelProbe.log);
		Input.SetMouseButton(0, true); // held as the menu closes: the hidden hand's click ends
		Host.Frames(1);
		MainMenu.HideMenu("Menu.Panel");
		Host.Frames(2);
		Assert.False(InputTouchManager.GetButton("high"));
		// The splash screen, opened with true, hides the hand.
		MainMenu.GoToMenu("Menu.SplashScreen", true);
		Host.Frames(1);
		Assert.False(hand.activeSelf);
	}
}
