// The game's features, each on a fresh load of the example's scene with its own save file. Where a block or ragdoll is
// put into a zone, the test stands in for its fall. Taps at (540, 1900) go into the sky and hit nothing.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test rebuilds the scene through Launch or Play and then finds objects by name or tag.
/// PlayerPrefs.path and WinLoseTracker.win are static, so tests run one at a time under the
/// assembly attribute above.
/// </summary>
public class GameTests
{
	// Loads the scene and runs its first frame; at a level above 0, over a save at that level with 20 gems.
	static Controller Launch(int level = 0)
	{
		// A new temp file per launch keeps saves apart. At level 0 nothing is written to it, which
		// is how the first test sees the defaults being saved.
		PlayerPrefs.path = Path.GetTempFileName();
		if (level > 0)
		{
			// The first test checks HasKey on this key after a default launch, so its presence is
			// what marks a save as existing.
			PlayerPrefs.SetString("previoussave", "Save Exists");
			PlayerPrefs.SetInt("playerLevel", level);
			PlayerPrefs.SetInt("gems", 20);
			// Saving before Example.Load puts the level and gems in the file that the load reads.
			PlayerPrefs.Save();
		}
		// The loss test expects this static to be false after a loss, so it is set back each
		// launch or the value would carry into later tests.
		WinLoseTracker.win = true;
		Example.Load(PlayerPrefs.path);
		Engine.Frame();
		return GameObject.Find("Controller").GetComponent<Controller>();
	}

	// Taps the start screen and waits until the first ragdoll is in the cannon.
	static Controller Play(int level = 0)
	{
		var controller = Launch(level);
		// The centre tap (540, 960) is the start-screen tap. A tap at the same point after a loss
		// or a win is what restarts or reloads.
		Engine.Tap(540, 960);
		Engine.Run(6.5f);
		return controller;
	}

	static GameObject[] Blocks() => GameObject.FindGameObjectsWithTag("StackBlock");
	static bool Kinematic(GameObject block) => block.GetComponent<Rigidbody>().isKinematic;

	/// <summary>
	/// No fall is simulated. The block is moved straight onto the zone, and one frame lets the zone
	/// react before the caller asserts.
	/// </summary>
	static void Put(GameObject thing, GameObject place)
	{
		thing.transform.position = place.transform.position;
		Engine.Frame();
	}

	static void Score(int blocks)
	{
		// Kinematic blocks are skipped because zones ignore them. Take yields fewer than asked if
		// there are not enough physical blocks.
		foreach (var block in Blocks().Where(b => !Kinematic(b)).Take(blocks)) Put(block, GameObject.Find("Score"));
	}

	static void FireIntoTheSky(int shots)
	{
		for (int i = 0; i < shots; i++)
		{
			// Each sky tap spends a shot without pushing anything, and the half second between
			// taps lets the next ragdoll load.
			Engine.Tap(540, 1900);
			Engine.Run(0.5f);
		}
	}

	[Fact]
	public void FirstLaunchSavesDefaultsAndLaterLaunchesReadTheSave()
	{
		var controller = Launch();
		PlayerPrefs.path = PlayerPrefs.path; // read the file again
		Assert.Equal((1, 0, true), (PlayerPrefs.GetInt("playerLevel"), PlayerPrefs.GetInt("gems"), PlayerPrefs.HasKey("previoussave")));
		// Level 1 shows "1" and "2" as the two level numbers, and 10 shots.
		Assert.Equal(new[] { "Level 1", "0", "1", "2", "10" }, new[] { controller.startLevelUI.text, controller.startGemUI.text,
			controller.gameplayLevelNumber[0].text, controller.gameplayLevelNumber[1].text, controller.gameplayTotalShots.text });
		Assert.True(controller.startScreen.activeSelf);
		// The relaunch writes a level-2 save with 20 gems, so the start screen must read those
		// values instead of the defaults.
		controller = Launch(2);
		Assert.Equal(("Level 2", "20"), (controller.startLevelUI.text, controller.startGemUI.text));
	}

	[Fact]
	public void TapOnTheStartScreenBuildsTheTower()
	{
		var controller = Launch(3);
		Engine.Tap(540, 960);
		Engine.Run(3);
		var layers = GameObject.FindGameObjectsWithTag("Stack");
		// Level 3 builds 16 layers worth 48 points. Later tests see one scored block take 48 to
		// 47.
		Assert.Equal((16, 48f), (layers.Length, controller.pointsTotal));
		// The 0.43 layer spacing is reused by the camera checks, for example 4 × 0.43 = 1.72.
		Assert.Equal(0.43f, layers[1].transform.position.y - layers[0].transform.position.y, 3);
		// Neighbouring layers alternate their yaw, 270 then 0.
		Assert.Equal((270f, 0f), (layers[0].transform.eulerAngles.y, layers[1].transform.eulerAngles.y));
		foreach (var i in new[] { 0, 1 })
			Assert.All(layers[i].transform.Cast<Transform>().Select(b => b.GetComponent<StackBlock>()).Where(b => b.GetComponent<Rigidbody>().mass < 15 && !b.bomb),
				b => Assert.Equal((i == 0 ? controller.material1 : controller.material2)[3], b.model.GetComponent<Renderer>().material));
		// The top 9 layers are physical, the 7 below kinematic.
		Assert.Equal(Enumerable.Range(0, 16).Select(i => i < 7), layers.Select(layer => Kinematic(layer.transform.GetChild(0).gameObject)));
		// Among non-bomb blocks, mass 15 and heavyMaterial go together, at least one heavy block
		// exists, and there is exactly one bomb using bombMaterial.
		var plain = Blocks().Select(b => b.GetComponent<StackBlock>()).Where(b => !b.bomb).ToArray();
		Assert.All(plain, b => Assert.Equal(b.GetComponent<Rigidbody>().mass == 15, b.model.GetComponent<Renderer>().material == controller.heavyMaterial));
		Assert.Contains(plain, b => b.GetComponent<Rigidbody>().mass == 15);
		Assert.Equal(new[] { controller.bombMaterial }, Blocks().Where(b => b.GetComponent<StackBlock>().bomb).Select(b => b.GetComponent<StackBlock>().model.GetComponent<Renderer>().material));
		Assert.False(controller.startScreen.activeSelf);
		Assert.True(controller.gamePlayScreen.activeSelf);
		// With two layers and one bomb, the shuffle gives the bomb to either layer.
		var layersWithTheBomb = Enumerable.Range(0, 20).Select(run =>
		{
			// The layer count for index 3 is replaced after Launch but before the tap, so the
			// tower built on the tap has two layers.
			Launch(3).levelLayers[3] = 2;
			Engine.Tap(540, 960);
			Engine.Run(0.5f);
			// IndexOf(true) gives the layer holding the bomb, or -1 if neither has it.
			return GameObject.FindGameObjectsWithTag("Stack").Select(layer => layer.transform.Cast<Transform>().Any(b => b.GetComponent<StackBlock>().bomb)).ToList().IndexOf(true);
		});
		// Over 20 runs both layers must get the bomb at least once, and no run may lack it.
		Assert.Equal(new[] { 0, 1 }, layersWithTheBomb.Distinct().OrderBy(i => i));
	}

	[Fact]
	public void StartLevelRaisesTheCameraOverATallTowerAndLoadsTheCannon()
	{
		var controller = Play(3);
		// The camera is raised 4 layers: 4 × 0.43 = 1.72.
		Assert.Equal(4 * 0.43f, controller.camMaster.transform.position.y, 3);
		// 3 × 1.1125 = 3.3375.
		Assert.Equal(3 * 1.1125f, controller.sheathMaster.transform.localScale.y, 3);
		// pointsTotal is 80% of the remembered 48: 48 × 0.8 = 38.4.
		Assert.Equal((48f, 38.4f), (controller.pointsTotalRemember, controller.pointsTotal));
		Assert.True(controller.activator.activeSelf && controller.heightDetector.activeSelf && controller.readyToFire);
		Assert.Equal(controller.newGuy.GetComponent<Ragdoll>().ragdollRigidbodies, controller.ragdollRigidbodies);
		Assert.DoesNotContain(controller.FTUE, hint => hint.activeSelf);
	}

	[Fact]
	public void FireSpendsAShotAndPushesTheRagdollTowardTheTappedPoint()
	{
		var controller = Play();
		// Stopping the spinner keeps the camera still, so the ray cast below and the tap see the
		// same scene.
		controller.camMaster.GetComponent<Spinner>().speed = 0;
		Assert.True(controller.FTUE[0].activeSelf);
		var fired = controller.newGuy;
		var part = controller.ragdollRigidbodies[0].transform;
		var from = part.position;
		// The ray is cast before the tap from the same screen point, which gives the point the
		// shot should aim at.
		Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(540, 500, 0)), out var hit);
		Engine.Tap(540, 500);
		Engine.Frame();
		var cannon = controller.cannon.transform.position;
		// The expected push is cannon-to-hit, plus 5% of cannon-to-sidePos, plus half of
		// cannon-to-topPos.
		var push = (hit.point - cannon) + (controller.sidePos.transform.position - cannon) * 0.05f + (controller.topPos.transform.position - cannon) * 0.5f;
		// After one frame the part must have moved by that push times force × deltaTime², within
		// 0.001.
		Assert.True(Vector3.Distance(push * (controller.force * Time.deltaTime * Time.deltaTime), part.position - from) < 0.001f);
		Assert.Equal((9, "9"), (controller.shotsRemaining, controller.gameplayTotalShots.text));
		Assert.False(controller.FTUE[0].activeSelf);
		Engine.Run(1.5f);
		// After 1.5 s the next ragdoll is loaded and the second hint is shown.
		Assert.True(controller.FTUE[1].activeSelf && controller.readyToFire && controller.newGuy != fired);
	}

	[Fact]
	public void KnockedOffBlocksScoreAndFillTheBar()
	{
		var controller = Play(3);
		var blocks = Blocks().Where(b => b.transform.position.y > 3).ToArray();
		// The timer is lowered so that the 1.5 asserted below shows scoring sets it.
		controller.timeToGameOver = 0.5f;
		Put(blocks[0], GameObject.Find("Score"));
		// Scoring marks the block but leaves it in place.
		Assert.True(blocks[0].GetComponent<StackBlock>().scored && blocks[0] != null);
		Assert.Equal((47f, 1.5f), (controller.pointsRemainingRemember, controller.timeToGameOver));
		// 1 - (47 - 9) / 48 = 1 - 38/48 ≈ 0.2083.
		Assert.Equal(1 - (47 - 9) / 48f, controller.barFill.fillAmount, 4);
		// sheathDeath destroys the block and also takes a point, 47 to 46.
		Put(blocks[1], controller.sheathDeath);
		Assert.True(blocks[1] == null);
		Assert.Equal(46, controller.pointsRemainingRemember);
	}

	[Fact]
	public void WinSavesProgressAndTheChestSpewsGems()
	{
		var controller = Play();
		// The cannon's y is noted to check that it sinks by 3 after the win.
		float cannon = controller.cannon.transform.position.y;
		Score(7);
		Assert.Equal("LEVEL 1 COMPLETE!", controller.winLevel.text);
		// Winning level 1 from the default save gives 20 gems and saves level 2.
		Assert.Equal((20, 2), (PlayerPrefs.GetInt("gems"), PlayerPrefs.GetInt("playerLevel")));
		Assert.Equal(1, controller.barFill.fillAmount);
		Assert.True(!controller.sheathMaster.activeSelf && controller.chestTimeUI.activeSelf && controller.youDidIt.activeSelf);
		Assert.Equal(0, controller.camMaster.GetComponent<Spinner>().speed);
		// The chest faces the camera's yaw plus 90°, wrapped into 0–360.
		Assert.Equal((controller.camMaster.transform.eulerAngles.y + 90) % 360, controller.chest.transform.eulerAngles.y, 2);
		var top = Blocks().OrderBy(b => b.transform.position.y).Last();
		float height = top.transform.position.y;
		var chest = controller.chest.transform.GetChild(0).GetComponent<Chest>();
		// Timeline from the win: by 1.1 s the cannon is down, the top block has risen and gems
		// show. By 1.9 s there is confetti. By 3.9 s youWin shows and tapToPlay is set.
		Engine.Run(1.1f);
		Assert.Equal(cannon - 3, controller.cannon.transform.position.y, 3);
		Assert.True(top.transform.position.y > height && chest.gemsPrefab.activeSelf && !chest.confetti.activeSelf);
		Engine.Run(0.8f);
		Assert.True(chest.confetti.activeSelf && !chest.youWin.activeSelf);
		Engine.Run(2);
		Assert.True(chest.youWin.activeSelf && controller.tapToPlay);
	}

	[Fact]
	public void LossShowsThePercentageAndATapRestartsTheLevelAtOnce()
	{
		var controller = Play();
		Score(1);
		FireIntoTheSky(10);
		Engine.Run(3);
		// One scored block at level 1 reads as 8% after the ten shots are gone.
		Assert.Equal("8% Complete", controller.failCompletePercentage.text);
		Assert.True(controller.youLose.activeSelf && !WinLoseTracker.win && !controller.tapToPlay);
		Engine.Run(1);
		Engine.Tap(540, 960);
		Engine.Frame();
		var again = GameObject.Find("Controller").GetComponent<Controller>();
		// The tap destroys the old Controller, and the reloaded one goes straight into gameplay
		// with the full 10 shots.
		Assert.True(controller == null && again.started && again.gamePlayScreen.activeSelf);
		Assert.Equal(10, again.shotsRemaining);
	}

	[Fact]
	public void TapAfterAWinAndTheResetButtonReloadTheSavedProgress()
	{
		Play();
		Score(7);
		// The 4 s covers the chest sequence until tapToPlay is set.
		Engine.Run(4);
		Engine.Tap(540, 960);
		Engine.Frame();
		var controller = GameObject.Find("Controller").GetComponent<Controller>();
		Assert.Equal(("Level 2", "20"), (controller.startLevelUI.text, controller.startGemUI.text));
		// Reset needs two frames before the old Controller is gone and the reloaded one reads the
		// saved level 2.
		controller.Reset();
		Engine.Frame();
		Engine.Frame();
		Assert.True(controller == null);
		Assert.Equal("Level 2", GameObject.Find("Controller").GetComponent<Controller>().startLevelUI.text);
	}

	[Fact]
	public void CameraFollowsTheFallingTowerDown()
	{
		var controller = Play(3);
		// At level 3, 6 blocks are inside the height detector at the start, and a second later
		// heightToMove is 4.
		Assert.Equal(6, controller.heightDetector.GetComponent<HeightDetector>().total);
		Engine.Run(1);
		Assert.Equal(4, controller.heightToMove);
		// The upper blocks are moved far off, which empties the detector and makes the tower fall.
		foreach (var block in Blocks().Where(b => b.transform.position.y > 3)) block.transform.position = new Vector3(100, 0, 0);
		Engine.Run(1.5f);
		Assert.Equal(1, controller.heightToMove);
		// The camera drops 3 layers: 1.72 - 1.29 = 0.43.
		Assert.Equal(4 * 0.43f - 3 * 0.43f, controller.camMaster.transform.position.y, 3);
		Assert.False(controller.sheathDeath.activeSelf);
		Assert.Equal(0, controller.sheathMaster.transform.localScale.y, 3);
	}

	[Fact]
	public void ActivatorMakesAKinematicBlockPhysical()
	{
		var controller = Play(3);
		// The first kinematic block comes from the lower seven layers.
		var block = Blocks().First(Kinematic);
		Put(block, controller.activator);
		Assert.False(Kinematic(block));
	}

	[Fact]
	public void RagdollHittingABombBlowsItUp()
	{
		var controller = Play(2);
		Assert.True(controller.FTUE[2].activeSelf);
		var bombs = Blocks().Where(b => b.GetComponent<StackBlock>().bomb).ToArray();
		// Level 2 places two bombs, each in a different layer.
		Assert.Equal(2, bombs.Select(b => b.transform.parent).Distinct().Count());
		var bomb = bombs[0];
		var at = bomb.transform.position;
		// Nearness is taken before the blast, because only bombs nearer than 6 units to the camera
		// add the Splat.
		bool near = Vector3.Distance(at, Camera.main.transform.position) < 6;
		// A neighbour within 0.6 is picked to check that the explosion pushes it away.
		var neighbour = Blocks().First(b => b != bomb && Vector3.Distance(b.transform.position, at) < 0.6f);
		float before = Vector3.Distance(neighbour.transform.position, at);
		var fired = controller.newGuy;
		// The shot is spent first so the ragdoll moved onto the bomb is the fired one. The sky tap
		// adds no push.
		Engine.Tap(540, 1900);
		Put(controller.ragdollRigidbodies[0].gameObject, bomb);
		Assert.False(controller.FTUE[2].activeSelf);
		Assert.True(bomb == null && fired == null && GameObject.Find("Explosion") != null);
		Assert.Equal(near, controller.camMaster.transform.Cast<Transform>().Any(t => t.gameObject.name == "Splat"));
		// One more frame lets the explosion move the neighbour.
		Engine.Frame();
		Assert.True(Vector3.Distance(neighbour.transform.position, at) > before);
	}

	[Fact]
	public void PhysicalRagdollDiesInADeathZone()
	{
		var controller = Play();
		// A ragdoll that has not been fired survives the Death zone. The part is then put back at
		// the spawn, fired, and dies there.
		Put(controller.ragdollRigidbodies[1].gameObject, GameObject.Find("Death"));
		Assert.True(controller.newGuy != null);
		controller.ragdollRigidbodies[1].transform.position = controller.ragdollSpawn.transform.position;
		var fired = controller.newGuy;
		Engine.Tap(540, 500);
		Put(controller.ragdollRigidbodies[1].gameObject, GameObject.Find("Death"));
		Assert.True(fired == null);
	}

	[Fact]
	public void KillMeRemovesItsObjectAndSpinnerTurnsItsObject()
	{
		var controller = Launch();
		float angle = controller.camMaster.transform.eulerAngles.y;
		// The explosion instance is expected to remove itself between 0.9 s and 1.1 s.
		var explosion = (GameObject) Object.Instantiate(controller.explosion, null, false);
		Engine.Run(0.9f);
		// After 0.9 s the camera has turned 45 × 0.05 = 2.25 degrees.
		Assert.Equal(angle + 45 * 0.05f, controller.camMaster.transform.eulerAngles.y, 3);
		Assert.True(explosion != null);
		Engine.Run(0.2f);
		Assert.True(explosion == null);
	}

	[Fact]
	public void LevelsPastTheEndOfTheTablesReuseTheLastEntry()
	{
		var controller = Launch(5);
		// Level 5 uses the last table entries: 12 shots, 48 blocks and one bomb.
		Assert.Equal("12", controller.gameplayTotalShots.text);
		Engine.Tap(540, 960);
		Engine.Run(3);
		Assert.Equal(48, Blocks().Length);
		Assert.Single(Blocks(), b => b.GetComponent<StackBlock>().bomb);
	}

	[Fact]
	public void ZonesScoreAPhysicalBlockOnceIgnoreKinematicOnesAndDeathOnlyDestroys()
	{
		var controller = Play(3);
		var physical = Blocks().Where(b => !Kinematic(b)).ToArray();
		var kinematic = Blocks().First(Kinematic);
		var walls = GameObject.FindGameObjectsWithTag("Score");
		// The same block on a second scoring wall adds nothing. The kinematic block is ignored by
		// both the wall and Death. Death destroys the physical block without taking a point, so
		// only 48 to 47 results.
		Put(physical[0], walls[0]);
		Put(physical[0], walls[1]);
		Put(kinematic, walls[2]);
		Put(kinematic, GameObject.Find("Death"));
		Put(physical[1], GameObject.Find("Death"));
		Assert.Equal(47, controller.pointsRemainingRemember);
		Assert.True(kinematic != null && physical[1] == null);
	}

	[Fact]
	public void LossPercentageIsCappedAt97()
	{
		var controller = Play(3);
		// Two more blocks are made physical so that 38 can be scored.
		foreach (var block in Blocks().Where(Kinematic).Take(2)) Put(block, controller.activator);
		// 38 points is just under pointsTotal 38.4, so there is no win, and the percentage shown
		// stops at 97.
		Score(38);
		FireIntoTheSky(12);
		Engine.Run(3);
		Assert.False(controller.win);
		Assert.Equal("97% Complete", controller.failCompletePercentage.text);
	}

	[Fact]
	public void ShotIntoTheSkyIsSpentWithoutForceAndTheCounterTurnsRedAtThree()
	{
		var controller = Play();
		var fired = controller.newGuy;
		var part = controller.ragdollRigidbodies[0];
		var from = part.transform.position;
		Engine.Tap(540, 1900);
		Engine.Frame();
		Assert.Equal(9, controller.shotsRemaining);
		// A shot into the sky leaves the part kinematic and unmoved.
		Assert.True(part.isKinematic && part.transform.position.Equals(from));
		// An unused fired ragdoll is removed between 3.8 s and 4.1 s.
		Engine.Run(3.8f);
		Assert.True(fired != null);
		Engine.Run(0.3f);
		Assert.True(fired == null);
		// After 6 shots, 4 remain and the counter is not red. The 7th shot leaves "3" and turns it
		// red.
		FireIntoTheSky(5);
		Assert.NotEqual(Color.red, controller.gameplayTotalShots.color);
		FireIntoTheSky(1);
		Assert.Equal(("3", Color.red), (controller.gameplayTotalShots.text, controller.gameplayTotalShots.color));
	}

	[Fact]
	public void OnlyBombsNearerThanSixUnitsCallBoomGuy()
	{
		var controller = Play();
		controller.camMaster.GetComponent<Spinner>().speed = 0;
		var byDistance = Blocks().OrderBy(b => Vector3.Distance(b.transform.position, Camera.main.transform.position)).ToArray();
		Assert.True(Vector3.Distance(byDistance.Last().transform.position, Camera.main.transform.position) >= 6);
		// The farthest block is turned into a bomb first, then the nearest. The 1.1 s between the
		// two runs lets the explosion clear and the next ragdoll load.
		var splats = new[] { byDistance.Last(), byDistance.First() }.Select(bomb =>
		{
			bomb.GetComponent<StackBlock>().Bomb();
			Engine.Tap(540, 1900);
			Put(controller.ragdollRigidbodies[0].gameObject, bomb);
			bool splat = controller.camMaster.transform.Cast<Transform>().Any(t => t.gameObject.name == "Splat");
			Engine.Run(1.1f);
			return splat;
		}).ToArray();
		Assert.Equal(new[] { false, true }, splats);
	}

	[Fact]
	public void HeightDetectorCountsABlockInOnceAndOutOnce()
	{
		var controller = Play();
		var detector = controller.heightDetector.GetComponent<HeightDetector>();
		var block = Blocks()[0];
		var counts = new int[4];
		for (int i = 0; i < 4; i++)
		{
			// Even steps put the block in the detector and odd steps move it out onto the base
			// platform. Only the first entry counts, so the totals read 1, 0, 0, 0.
			if (i % 2 == 0) Put(block, controller.heightDetector);
			else Put(block, controller.basePlatform);
			counts[i] = detector.total;
		}
		Assert.Equal(new[] { 1, 0, 0, 0 }, counts);
	}
}
