/*
 * Drives the home, pause and pre-game screens with clicks and waits, checking when each canvas
 * group takes input, which views both analytics services report and which catch line and texts the
 * UI culture selects.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests : GameTest
{
	[Fact]
	public void J1_HomeFadesInWithCatchLineAndReportsItsView()
	{
		CultureInfo.CurrentUICulture = new CultureInfo("en-US");
		Start();
		Assert.Equal("catchLineEn", Pause.imageCatchLine.sprite.name);
		// The home canvas must refuse input at first and become opaque and usable only after its
		// fade-in.
		Assert.False(TakesInput(Pause.startCanvasGroup));
		Until(() => Pause.startCanvasGroup.alpha == 1 && TakesInput(Pause.startCanvasGroup), 1.1f);
		Assert.Contains("mixpanel: view_presented {view_name: Home}", ServiceLog.lines);
		Assert.Contains("unity analytics: view_presented {view_name: Home}", ServiceLog.lines);
	}

	[Fact]
	public void J2_FirstPlayGoesStraightInLaterPlaysPassThePreGameScreen()
	{
		Start();
		Play();
		// The first play activates no pre-game screen; later plays from home pass through it and
		// its back button.
		Assert.False(Pause.preGameCanvasGroup.gameObject.activeSelf);
		Click("pause");
		Until(() => TakesInput(Pause.pauseCanvasGroup));
		Click("home");
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("play");
		Until(() => TakesInput(Pause.preGameCanvasGroup));
		Click("back");
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("play");
		Until(() => TakesInput(Pause.preGameCanvasGroup));
		Click("play");
		Until(() => !Spawn.paused && !Pause.start);
	}

	[Fact]
	public void J23_TextsFollowTheSystemLanguage()
	{
		CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
		try {
			Start();
			Host.Frames(1);
			Assert.Equal("catchLineFr", Pause.imageCatchLine.sprite.name);
			Assert.Equal("Guide chaque point vers sa planète", Scene.texts.First(t => t.name == "tagline").text);
			Assert.Equal("Bonus Terre", Scene.texts.First(t => t.name == "bonusEarth.title").text);
		} finally {
			// Restores the culture so later tests in the same process do not run in French.
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");
		}
	}
}
