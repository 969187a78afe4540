/*
 * Checks the boot, the menu and the start of a match, starting from the state the Play constructor
 * leaves: boot done and the menu showing. Commands simulate keys, joystick axes and buttons, the
 * mouse position and clicks. The checks read the names of selected materials, animator states and
 * triggers, active flags and Host.quit.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : Play
{
	[Fact]
	public void BootKeepsMainAndLoadsMenuThenLevel()
	{
		Assert.NotNull(Find<Main>());
		Assert.NotNull(Find<MainMenuController>());
		Assert.NotNull(Find<GameController>());
	}

	[Fact]
	public void EscapeQuits()
	{
		Do("key Escape");
		Assert.True(Host.quit);
	}

	[Fact]
	public void SelectionMovesByArrowsStickAndMouseClampedAtTheEnds()
	{
		// Play starts selected; two presses down reach Quit and two presses up come back to Play.
		Assert.Equal("Selected", Material("Play"));
		Do("key DownArrow", "key DownArrow");
		Assert.Equal(("Base", "Selected"), (Material("Play"), Material("Quit")));
		Do("key UpArrow", "key UpArrow");
		Assert.Equal(("Selected", "Base"), (Material("Play"), Material("Quit")));
		// Holding the axis for one frame moves the selection down; the mouse at 400,352 lies over
		// Play.
		Do("axis Controller3Axis2 1", "run 1", "axis Controller3Axis2 0");
		Assert.Equal("Selected", Material("Quit"));
		Do("mouse 400 352", "run 1");
		Assert.Equal("Selected", Material("Play"));
	}

	[Theory]
	[InlineData("key Return")]
	[InlineData("key Joystick2Button0")]
	[InlineData("click")]
	public void ActivationPlaysTheSelectedButton(string command)
	{
		// Each command activates Play, the button under the mouse, which starts the camera's intro
		// animation.
		Do("mouse 400 352", command);
		Assert.Equal("IntroCam_Start", Named("Main Camera").GetComponent<Animator>().state);
	}

	[Fact]
	public void QuitFromTheMenu()
	{
		Do("key DownArrow", "key Return");
		Assert.True(Host.quit);
	}

	[Fact]
	public void QuitIsRefusedOnceTheIntroPlays()
	{
		// Once the intro plays, Down and Return no longer quit; BackToMenu makes quitting work
		// again.
		Do("key Return", "key DownArrow", "key Return");
		Assert.False(Host.quit);
	}

	[Fact]
	public void IntroEventsStartAFourPlayerMatch()
	{
		// At 60 frames the necromancer has been triggered but no CameraController exists yet.
		// Fifty more frames add the controller, wake all four players and turn off the camera's
		// animator.
		Do("key Return", "run 60");
		Assert.Equal("StartDumping", Named("Necromancer").GetComponent<Animator>().trigger);
		Assert.Null(Find<CameraController>());
		Do("run 50");
		Assert.NotNull(Named("Main Camera").GetComponent<CameraController>());
		Assert.True(Named("Player4").activeSelf);
		Assert.False(Named("Main Camera").GetComponent<Animator>().enabled);
	}

	[Fact]
	public void BackToMenuLetsQuitWorkAgain()
	{
		Do("key Return");
		Find<MainMenuController>().BackToMenu();
		Do("key DownArrow", "key Return");
		Assert.True(Host.quit);
	}

	[Fact]
	public void LevelHidesSpawnerAndPlayersUntilTheMatchStarts()
	{
		Assert.False(Named("CollectSpawner").activeSelf);
		Assert.False(Named("Player1").activeSelf);
		// StartGame(2) wakes the spawner and only the first two players, and adds the camera
		// controller.
		Find<GameController>().StartGame(2);
		Assert.True(Named("CollectSpawner").activeSelf);
		Assert.Equal(new[] { true, true, false, false }, new[] { "Player1", "Player2", "Player3", "Player4" }.Select(p => Named(p).activeSelf));
		Assert.NotNull(Camera.main.GetComponent<CameraController>());
	}
}
