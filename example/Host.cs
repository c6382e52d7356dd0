// The host's part of the start: runs frames, plays touches and button presses, and says what the screen shows.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	/// <summary>When set, frames are paced at 60 a second of real time.</summary>
	public static bool realTime;

	public static void Frames(int count)
	{
		var clock = Stopwatch.StartNew();
		for (int i = 0; i < count; i++) {
			EngineHost.Frame();
			if (realTime) {
				// Frame i+1 is due (i+1)*1000/60 whole milliseconds after the start. After the
				// third frame that is 4000/60 = 66 ms, so at 50 ms elapsed the loop sleeps 16. A
				// late frame sleeps nothing, so the next one runs at once and the lost time is
				// caught up rather than skipped.
				int ahead = (int)((i + 1) * 1000 / 60 - clock.ElapsedMilliseconds);
				if (ahead > 0) Thread.Sleep(ahead);
			}
		}
	}

	/// <summary>
	/// Converts at 60 frames a second and rounds: Wait(0.5) runs 30 frames, and Wait(0.005) runs
	/// none.
	/// </summary>
	public static void Wait(float seconds) { Frames((int)Math.Round(seconds * 60)); }

	public static void Touches(params Touch[] touches)
	{
		// The whole touch list is replaced for the frame. The mouse follows the first touch, and
		// an empty call leaves the mouse where it was.
		Input.touches = touches;
		if (touches.Length > 0) Input.mousePosition = touches[0].position;
		Frames(1);
	}

	static Touch Finger(float x, float y, TouchPhase phase) { return new Touch { position = new Vector2(x, y), phase = phase }; }

	public static void Tap(float x, float y)
	{
		Touches(Finger(x, y, TouchPhase.Began));
		Touches(Finger(x, y, TouchPhase.Ended));
		// The final empty frame is needed because Input.touches keeps its value until replaced;
		// without it, later frames would still see the Ended touch.
		Touches();
	}

	/// <summary>One finger from the first point to the second over half a second, then lifted.</summary>
	public static void Drag(float x1, float y1, float x2, float y2)
	{
		Touches(Finger(x1, y1, TouchPhase.Began));
		// Runs thirty Moved frames, the i-th at i/30 of the way, so the last lands on the end
		// point. From (0,0) to (300,0) each step is 10 pixels, and at 60 frames a second the drag
		// lasts half a second.
		for (int i = 1; i <= 30; i++) Touches(Finger(x1 + (x2 - x1) * i / 30, y1 + (y2 - y1) * i / 30, TouchPhase.Moved));
		Touches(Finger(x2, y2, TouchPhase.Ended));
		Touches();
	}

	static CanvasGroup ScreenOf(Transform t)
	{
		// Returns the nearest CanvasGroup on the object or any ancestor, or null when none is
		// found.
		for (; t != null; t = t.parent) {
			var g = t.GetComponent<CanvasGroup>();
			if (g != null) return g;
		}
		return null;
	}

	/// <summary>Presses the named button of the screen that takes input now; false when there is none.</summary>
	public static bool Click(string name)
	{
		// Buttons are tried in build order and only the first that passes is pressed. A name
		// shared by several screens, such as play, therefore reaches the one whose screen is
		// interactable and blocks raycasts and whose x lies within the screen width.
		foreach (Button b in Scene.buttons) {
			CanvasGroup g = ScreenOf(b.transform);
			float x = b.transform.position.x;
			if (b.name != name || !b.gameObject.activeInHierarchy || !g.interactable || !g.blocksRaycasts || x < 0 || x > UnityEngine.Screen.width) continue;
			b.onClick.Invoke();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The float is truncated, so 2.7 gives red; any value below 0 or from 4 up gives none.
	/// </summary>
	public static string Colour(float value) { return value >= 0 && value < 4 ? new[] { "green", "yellow", "red", "blue" }[(int)value] : "none"; }

	public static Vector3 OnScreen(Transform t) { return Camera.main.WorldToScreenPoint(t.position); }

	public static string Digits(ScoreScript score)
	{
		// Pooled digit copies keep their template's name ("0" to "9" or "-"), so the active
		// children sorted left to right by local x spell the number shown.
		return string.Concat(Enumerable.Range(0, score.transform.childCount).Select(i => score.transform.GetChild(i))
			.Where(d => d.gameObject.activeSelf).OrderBy(d => d.localPosition.x).Select(d => d.name));
	}

	public static string Look()
	{
		var s = new StringBuilder();
		foreach (CanvasGroup g in Scene.screens.Where(g => g.gameObject.activeInHierarchy && g.alpha > 0))
			s.AppendLine("screen " + g.name + (g.interactable ? " (takes input)" : ""));
		// Empty texts and texts whose x lies outside the screen width are left out, matching the
		// test Click uses for buttons.
		foreach (Text t in Scene.texts.Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text) && t.transform.position.x >= 0 && t.transform.position.x <= UnityEngine.Screen.width))
			s.AppendLine("text " + t.name + ": " + t.text);
		foreach (ScoreScript score in Scene.scores.Where(c => c.gameObject.activeInHierarchy && Digits(c) != ""))
			s.AppendLine("digits " + score.name + ": " + Digits(score));
		if (SpawnPeopleScript.instance != null)
			foreach (InfectionScript dot in SpawnPeopleScript.instance.infections.Where(d => d.gameObject.activeInHierarchy))
				s.AppendLine("dot " + Colour(dot.infection) + " at " + (Vector2)OnScreen(dot.transform));
		foreach (ExitCubeScript p in Scene.planets) {
			// Uses activeSelf rather than activeInHierarchy, so a planet reads as hidden only when
			// its own object is switched off, not when a parent is.
			string state = !p.gameObject.activeSelf ? "hidden" : p.dead ? "dead" : "alive";
			s.AppendLine("planet " + Colour(p.goodInfectionValue) + " at " + (Vector2)OnScreen(p.transform) + " " + state + ", powers " + p.nbPower);
		}
		return s.ToString();
	}
}
