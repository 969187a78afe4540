/*
 * Drives four-player matches through text commands and checks the game scripts against the
 * engine's box physics. Each test gets a fresh game from the Play constructor, and this
 * constructor then starts four players and runs one frame. Tests move objects by setting positions
 * directly, run frames, and read positions, piece lists, health, animator triggers and material
 * colours. Stack and Face set up duels without any walking. Collectables looks only at scene
 * roots, so only collectables that are root objects are counted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Tower.ETowerPieces;

public class MatchTests : Play
{
	public MatchTests()
	{
		// StartGame(4) wakes all four players; with 2 only Player1 and Player2 wake, as MenuTests
		// checks.
		Find<GameController>().StartGame(4);
		Do("run 1");
	}

	static Tower Player(int number) => Named("Player" + number).GetComponent<Tower>();

	static List<Collectable> Collectables() => Host.Roots.Select(g => g.GetComponent<Collectable>()).Where(c => c != null).ToList();

	/// <summary>
	/// Copies the spawner's piece prefabs and, a frame later, inserts them as a collected piece is.
	/// </summary>
	static void Stack(Tower tower, params Tower.ETowerPieces[] types)
	{
		// The private pieces array is read by reflection and indexed by the enum value, so its
		// order must follow Tower.ETowerPieces.
		var prefabs = (TowerPiece[])typeof(CollectSpawner).GetField("pieces", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Find<CollectSpawner>());
		// The copies appear at y 50, far above the players standing at y 1.
		var pieces = types.Select(t => Object.Instantiate(prefabs[(int)t], new Vector3(0, 50, 0), Quaternion.identity)).ToList();
		Do("run 1");
		pieces.ForEach(tower.InsertTowerPiece);
	}

	/// <summary>
	/// The attacker at the origin faces +x, the defender 2 units ahead.
	/// </summary>
	static void Face(Tower attacker, Tower defender)
	{
		// Both stand at y 1, the height a walking player keeps in the axis test.
		attacker.transform.position = new Vector3(0, 1, 0);
		defender.transform.position = new Vector3(2, 1, 0);
		// A yaw of 90 degrees turns the body's forward from +z to +x, toward the other tower.
		attacker.GetComponent<PlayerMotor>().rotationObject.localRotation = Quaternion.Euler(0, 90, 0);
	}

	[Fact]
	public void SpawnerDropsRandomPiecesInItsEllipseOntoTheGround()
	{
		Do("run 400");
		var live = Collectables();
		Assert.True(live.Count >= 4);
		// The spawner's count must match the collectables in the scene exactly.
		Assert.Equal(live.Count, Find<CollectSpawner>().spawnerCount);
		Assert.True(live.Select(c => c.piece.type).Distinct().Count() > 1);
		// Landed pieces must lie within 5 units of the centre in x and z. The physics rests a
		// falling body exactly on top of the box it lands on, so the height can be compared for
		// equality at 0.5.
		Assert.All(live.Where(c => c.transform.position.y < 1), c => Assert.True(Mathf.Abs(c.transform.position.x) <= 5 && Mathf.Abs(c.transform.position.z) <= 5 && c.transform.position.y == 0.5f));
	}

	[Fact]
	public void StraysAreRemovedPastAThousandUnitsOrPutBackFromTheKillPlane()
	{
		// 150 frames give the spawner time to place at least the two collectables used below.
		Do("run 150");
		var (far, low) = (Collectables()[0], Collectables()[1]);
		int live = Find<CollectSpawner>().spawnerCount;
		// Past the thousand-unit limit the piece is destroyed within one frame and the count drops
		// by one. The other piece, at y -8, comes back above the centre within 40 frames.
		far.transform.position = new Vector3(2000, 0, 0);
		low.transform.position = new Vector3(50, -8, 0);
		Do("run 1");
		Assert.True(far == null);
		Assert.Equal(live - 1, Find<CollectSpawner>().spawnerCount);
		Do("run 40");
		Assert.Equal((0f, 0f), (low.transform.position.x, low.transform.position.z));
		Assert.True(low.transform.position.y > 25);
	}

	[Fact]
	public void AxesWalkThePlayerTurnItAndTheStackAndSetWalk()
	{
		var motor = Named("Player1").GetComponent<PlayerMotor>();
		float x = motor.transform.position.x;
		// Controller axes count from 0, so Controller0 moves Player1, while joystick buttons count
		// from 1, so Joystick3Button0 acts for Player3.
		Do("axis Controller0Axis1 1", "run 100");
		Assert.True(motor.transform.position.x - x > 3);
		Assert.Equal(1, motor.transform.position.y);
		Assert.InRange(motor.rotationObject.localRotation.eulerAngles.y, 85, 95);
		// The stack's container follows the body's yaw; the last argument asks for equality to two
		// decimal places.
		Assert.Equal(motor.rotationObject.localRotation.eulerAngles.y, Player(1).pieceContainer.localRotation.eulerAngles.y, 2);
		Assert.Equal(1, motor.anim[0].GetFloat("Walk"));
	}

	[Fact]
	public void WallsPushThePlayerOutAndItFallsOffAnEdge()
	{
		var player = Named("Player2").transform;
		Do("axis Controller1Axis1 1", "run 250");
		// Pushing +x for 250 frames stops between x 8 and 9, where a wall holds the player. From x
		// 12 the body drops below 0 within 10 frames.
		Assert.InRange(player.position.x, 8, 9);
		Do("axis Controller1Axis1 0");
		player.position = new Vector3(12, 1, 0);
		Do("run 10");
		Assert.True(player.position.y < 0);
	}

	[Fact]
	public void WalkingIntoCollectablesStacksTheirPiecesInThePlayersColour()
	{
		Do("run 150");
		var tower = Player(2);
		var spawner = Find<CollectSpawner>();
		foreach (var c in Collectables().Take(2))
		{
			int live = spawner.spawnerCount;
			// Half a unit below the player the two boxes overlap, so the next physics step sends
			// the enter message that collects the piece.
			c.transform.position = tower.transform.position + Vector3.down * 0.5f;
			Do("run 1");
			Assert.True(c == null);
			// Each collected piece becomes pieces[0], so the second one goes below the first.
			Assert.Same(c.piece, tower.pieces[0]);
			Assert.Equal(live - 1, spawner.spawnerCount);
		}
		Assert.Equal(2, tower.PieceCount);
		// Pieces chain upward: the lowest is parented to pieceContainer, each other piece to the
		// one below it, and the head to the top piece. Their local heights of 0.8 and 0.7 are
		// compared to three decimal places.
		Assert.Equal(tower.pieceContainer, tower.pieces[0].transform.parent);
		Assert.Equal(tower.pieces[0].transform, tower.pieces[1].transform.parent);
		Assert.Equal(0.8f, tower.pieces[1].transform.localPosition.y, 3);
		Assert.Equal(tower.pieces[1].transform, tower.head.parent);
		Assert.Equal(0.7f, tower.head.localPosition.y, 3);
		// Blue is Player2's colour, the second one in BodiesTakeTheirPlayersColours.
		Assert.Equal(Color.blue, tower.pieces[1].model.GetComponent<Renderer>().sharedMaterial.color);
	}

	[Fact]
	public void TriggersFromBodiesThatAreNoCollectableStackNothing()
	{
		var tower = Player(1);
		var fake = new GameObject("Fake") { tag = "Collectable" };
		// It is tagged Collectable but has no Collectable script, and its kinematic body keeps it
		// from falling during the step.
		fake.AddComponent<Rigidbody>().isKinematic = true;
		fake.AddComponent<BoxCollider>();
		fake.transform.position = tower.transform.position;
		Player(2).transform.position = tower.transform.position;
		Do("run 1");
		// The warning must show up in the captured console output, and nothing is stacked.
		Assert.Contains("Warning: No Collectable script found", log.ToString());
		Assert.Equal(0, tower.PieceCount);
	}

	[Fact]
	public void AttacksHurtTheOtherTowerAndDropItsDeadPieceAsACollectable()
	{
		var (attacker, defender) = (Player(1), Player(2));
		Face(attacker, defender);
		Stack(attacker, Sword);
		Stack(defender, Shield, Sword);
		var (piece, above) = (defender.pieces[0], defender.pieces[1]);
		Do("key Space");
		Assert.Equal(10, piece.health);
		Assert.Equal(("Attack", "Hit"), (attacker.pieces[0].anim.trigger, piece.anim.trigger));
		int live = Find<CollectSpawner>().spawnerCount;
		// The first strike takes the piece from 20 to 10 health and the second kills it. It then
		// leaves the tower as a new collectable, with health back at 20 and white instead of the
		// player's colour, while the piece above stays blue.
		Face(attacker, defender);
		Do("key Joystick1Button0");
		Assert.Equal(new[] { above }, defender.pieces);
		Assert.Equal(Color.blue, above.model.GetComponent<Renderer>().sharedMaterial.color);
		Assert.Equal(20, piece.health);
		Assert.Same(piece, piece.GetComponentInParent<Collectable>().piece);
		Assert.Equal(live + 1, Find<CollectSpawner>().spawnerCount);
		Assert.Equal(Color.white, piece.model.GetComponent<Renderer>().sharedMaterial.color);
	}

	[Fact]
	public void AStrikeOnAnUpperPieceSwaysThePieceBelowUntilTheStackTopples()
	{
		var (attacker, defender) = (Player(1), Player(2));
		Face(attacker, defender);
		// Raised by 1.2, more than one piece height of 0.8, the strike meets the upper shield
		// rather than the lower one.
		attacker.transform.position += Vector3.up * 1.2f;
		Stack(defender, Shield, Shield);
		var (below, struck) = (defender.pieces[0], defender.pieces[1]);
		Stack(attacker, Sword);
		Do("key Space");
		// The struck piece plays Hit while the piece below keeps its full 20 health; four frames
		// later the struck piece has left the stack.
		Assert.Equal((20f, "Hit"), (below.health, struck.anim.trigger));
		Do("run 4");
		Assert.Equal(new[] { below }, defender.pieces);
	}

	[Fact]
	public void ANegativeFactorReboundsOnTheAttacker()
	{
		var (attacker, defender) = (Player(3), Player(4));
		Face(attacker, defender);
		Stack(attacker, Shield);
		Stack(defender, Magic);
		Do("key Joystick3Button0");
		// A shield striking magic rebounds: the striker's piece drops from 20 to 15 while the
		// defending piece stays at 20.
		Assert.Equal((15f, 20f), (attacker.pieces[0].health, defender.pieces[0].health));
	}

	[Fact]
	public void AnAttackThatReachesOnlyItsOwnTowerHurtsNoOne()
	{
		var tower = Player(1);
		Stack(tower, Sword, Magic);
		Do("key Space");
		// With nobody in front, both pieces keep 20 health and each one plays Attack.
		Assert.Equal(new[] { (20f, "Attack"), (20f, "Attack") }, tower.pieces.Select(p => (p.health, p.anim.trigger)));
	}

	[Fact]
	public void MovingSwaysTheStackAndTiltedPiecesDropOnePerStep()
	{
		var tower = Player(1);
		Stack(tower, Sword, Shield, Magic);
		Do("axis Controller0Axis1 1", "run 10", "axis Controller0Axis1 0");
		// After 10 frames of walking the bottom piece leans, which shows as a nonzero z in its
		// rotation quaternion.
		Assert.NotEqual(0, tower.pieces[0].transform.localRotation.z);
		var upright = tower.pieces[0];
		// Tipping the middle piece 120 degrees about x makes it count as tilted. Two frames then
		// remove one piece each, leaving only the upright bottom piece.
		tower.pieces[1].transform.localRotation = Quaternion.Euler(120, 0, 0);
		Do("run 1");
		Assert.Equal(2, tower.PieceCount);
		Do("run 1");
		Assert.Equal(new[] { upright }, tower.pieces);
	}

	[Fact]
	public void CameraFollowsThePlayersThenTheWinnerAndStopsOnReset()
	{
		var camera = Camera.main.GetComponent<CameraController>();
		var players = camera.Players.Select(p => p.transform).ToList();
		Stack(Player(1), Sword, Sword, Sword, Sword);
		Do("run 200");
		var mean = players.Aggregate(Vector3.zero, (sum, p) => sum + p.position / 4);
		// spread is the largest distance between any two players.
		float spread = players.Max(a => players.Max(b => Vector3.Distance(a.position, b.position)));
		int tallest = players.Max(p => p.GetComponent<Tower>().PieceCount);
		Assert.True(tallest > 0);
		// The camera sits behind the players' mean by spread + tallest + 10 and above it by
		// tallest/2 + 1. For example, a spread of 6 with a four-piece tower puts it 20 units back
		// and 3 up; the test allows 1.5 units of slack.
		Assert.True(Vector3.Distance(mean - (spread + tallest + 10) * Vector3.forward + Vector3.up * (tallest / 2f + 1), camera.transform.position) < 1.5f);
		camera.ShowPlayer(camera.Players[2]);
		Do("run 200");
		// Showing one player puts the camera 10 units back and 1 up from that player, and shows
		// the Winner object.
		Assert.True(Vector3.Distance(players[2].position - 10 * Vector3.forward + Vector3.up, camera.transform.position) < 1.5f);
		Assert.True(Named("Winner").activeSelf);
		// reset keeps the camera still until StartGameplay is called.
		camera.reset();
		var stopped = camera.transform.position;
		Do("run 20");
		Assert.Equal(stopped, camera.transform.position);
		camera.StartGameplay();
		Do("run 1");
		Assert.NotEqual(stopped, camera.transform.position);
	}

	[Fact]
	public void MoreThanTwentyPiecesWins()
	{
		// Twenty pieces are not yet a win; the twenty-first makes Player 3 win, which is both
		// logged and shown.
		Stack(Player(3), Enumerable.Repeat(Sword, 20).ToArray());
		Do("run 1");
		Assert.DoesNotContain("wins", log.ToString());
		Stack(Player(3), Magic);
		Do("run 1");
		Assert.Contains("Player 3 wins!", log.ToString());
		Assert.True(Named("Winner").activeSelf);
	}

	[Fact]
	public void BackButtonReloadsTheBootScene()
	{
		var game = Find<GameController>();
		// Button 6 on Joystick2 is Back: within 3 frames the level's GameController is gone, the
		// menu is back and the players are hidden.
		Do("key Joystick2Button6", "run 3");
		Assert.Contains("Back", log.ToString());
		Assert.True(game == null);
		Assert.NotNull(Find<MainMenuController>());
		Assert.False(Named("Player2").activeSelf);
	}

	[Fact]
	public void DestroyPieceRemovesWithoutACollectableAndOutOfRangeIsIgnored()
	{
		var tower = Player(4);
		Stack(tower, Sword, Shield);
		var (removed, kept) = (tower.pieces[0], tower.pieces[1]);
		int live = Find<CollectSpawner>().spawnerCount;
		// Indexes 2 and -1 lie outside a two-piece tower, so they change nothing.
		tower.RemovePiece(2);
		tower.DropPiece(-1);
		// DestroyPiece removes the bottom piece without making a collectable, so the spawner count
		// stays the same, and the kept piece is reparented to pieceContainer.
		removed.DestroyPiece();
		Assert.Equal(new[] { kept }, tower.pieces);
		Assert.Equal(tower.pieceContainer, kept.transform.parent);
		Assert.Equal(live, Find<CollectSpawner>().spawnerCount);
		Do("run 1");
		// The destroyed object is gone only after a frame has run.
		Assert.True(removed == null);
	}

	[Fact]
	public void WeightedPickFollowsTheWeights()
	{
		var pick = new ProbabilityUtility<string>();
		// An empty picker returns null.
		Assert.Null(pick.PickItem());
		pick.RegisterItem("light", 1);
		pick.RegisterItem("heavy", 3);
		// Weight 3 out of 4 means about 3000 of 4000 draws should be heavy. The range of ±200 is
		// roughly seven standard deviations, since sqrt(4000·0.75·0.25) ≈ 27.
		Assert.InRange(Enumerable.Range(0, 4000).Count(_ => pick.PickItem() == "heavy"), 2800, 3200);
	}

	[Fact]
	public void BodiesTakeTheirPlayersColours()
	{
		var bodies = Enumerable.Range(1, 4).Select(n => Named("Player" + n).GetComponent<PlayerMotor>().rotationObject.GetComponent<Renderer>());
		// The colours follow the player numbers in order.
		Assert.Equal(new[] { Color.red, Color.blue, Color.yellow, Color.magenta }, bodies.Select(r => r.sharedMaterial.color));
	}
}
