// Does the engine's part for the game: builds the scene in code as the scene file would hold it (blank materials
// stand in for art), runs frames and turns the player's taps into mouse input. Reads one command a line from
// standard input: "tap X Y" (a tap at screen pixel X, Y; 1080 x 1920), "wait S" (S seconds of frames), "reset" (the
// button that calls Controller.Reset); after each it prints what the player sees. Progress is kept in playerprefs.txt.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Example
{
	public static void Main()
	{
		Load("playerprefs.txt");
		Engine.Frame();
		Show();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			Console.WriteLine("> " + line);
			var controller = GameObject.Find("Controller");
			if (words[0] == "tap" && words.Length == 3) Engine.Tap(Number(words[1]), Number(words[2]));
			else if (words[0] == "wait" && words.Length == 2) Engine.Run(Number(words[1]));
			else if (words[0] == "reset")
			{
				controller.GetComponent<Controller>().Reset();
				Engine.Frame();
			}
			else
			{
				Console.WriteLine("commands: tap X Y, wait S, reset");
				continue;
			}
			// A reloaded scene starts on the next frame.
			if (GameObject.Find("Controller") != controller) Engine.Frame();
			Show();
		}
	}

	static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

	// Registers the scene, loads it and wakes it; Start runs on the next frame.
	public static void Load(string prefs)
	{
		PlayerPrefs.path = prefs;
		Engine.scenes.Clear();
		Engine.scenes.Add(Build);
		Application.LoadLevel(0);
		Engine.Frame();
	}

	static void Show()
	{
		foreach (Transform screen in GameObject.Find("Canvas").transform)
			if (screen.gameObject.activeSelf) Console.WriteLine("  [" + screen.gameObject.name + "]" + Describe(screen));
		var chest = GameObject.Find("Chest").transform.Cast<Transform>().Skip(1).Where(t => t.gameObject.activeSelf).Select(t => t.gameObject.name);
		Console.WriteLine("  blocks " + GameObject.FindGameObjectsWithTag("StackBlock").Length + ", ragdolls " + GameObject.Find("RagdollMaster").transform.childCount
			+ ", camera height " + Camera.main.transform.position.y.ToString("F2") + " " + string.Join(" ", chest));
	}

	static string Describe(Transform node)
	{
		if (!node.gameObject.activeSelf) return "";
		var text = node.GetComponent<Text>();
		var image = node.GetComponent<Image>();
		var own = text != null ? " \"" + text.text + "\"" + (text.color.Equals(Color.red) ? " (red)" : "") : image != null ? " bar " + image.fillAmount.ToString("F2") : "";
		return own + string.Concat(node.Cast<Transform>().Select(Describe));
	}

	static GameObject Make(string name, GameObject parent, float x, float y, float z, string tag = "Untagged")
	{
		var made = new GameObject(name) { tag = tag };
		made.transform.SetParent(parent?.transform, false);
		made.transform.localPosition = new Vector3(x, y, z);
		return made;
	}

	static GameObject Hide(GameObject hidden)
	{
		hidden.SetActive(false);
		return hidden;
	}

	static GameObject Box(GameObject owner, float x, float y, float z, bool trigger)
	{
		var box = owner.AddComponent<Collider>();
		box.size = new Vector3(x, y, z);
		box.isTrigger = trigger;
		return owner;
	}

	static Text Label(string name, GameObject parent, string text = "")
	{
		var label = Make(name, parent, 0, 0, 0).AddComponent<Text>();
		label.text = text;
		return label;
	}

	public static void Build()
	{
		var controller = Make("Controller", null, 0, 0, 0).AddComponent<Controller>();
		var prefabs = Hide(Make("Prefabs", null, 0, 0, 0));

		// The tower's layer: three blocks side by side, each with a model to paint.
		var stack = Make("Stack", prefabs, 0, 0, 0, "Stack");
		stack.AddComponent<StackParent>().rot = 90;
		for (int i = 0; i < 3; i++)
		{
			var block = Box(Make("Block", stack, 0, 0, (i - 1) * 0.5f, "StackBlock"), 1.5f, 0.4f, 0.48f, false);
			var script = block.AddComponent<StackBlock>();
			block.AddComponent<Rigidbody>().isKinematic = true;
			script.model = Make("Model", block, 0, 0, 0);
			script.model.AddComponent<Renderer>();
		}

		// The ragdoll: three parts that die with it.
		var ragdoll = Make("Ragdoll", prefabs, 0, 0, 0);
		var parts = ragdoll.AddComponent<Ragdoll>();
		parts.ragdollRigidbodies = new Rigidbody[3];
		for (int i = 0; i < 3; i++)
		{
			var part = Box(Make("Part", ragdoll, 0, i * 0.35f, 0, "Ragdoll"), 0.3f, 0.3f, 0.3f, false);
			parts.ragdollRigidbodies[i] = part.AddComponent<Rigidbody>();
			parts.ragdollRigidbodies[i].isKinematic = true;
			part.AddComponent<RagdollDeath>().myparent = ragdoll;
		}
		controller.ragdollRigidbodies = new Rigidbody[3];
		controller.ragdollPrefab = ragdoll;
		controller.explosion = Make("Explosion", prefabs, 0, 0, 0);
		controller.explosion.AddComponent<KillMe>().waitTime = 1;
		controller.ragdollAnim = Make("Splat", prefabs, 0, 0, 0);
		controller.ragdollAnim.AddComponent<Animator>();
		controller.ragdollAnim.AddComponent<KillMe>().waitTime = 1;

		// The camera rig turns around the tower with the camera, its zones and the cannon.
		var camMaster = Make("CamMaster", null, 0, 0, 0);
		camMaster.AddComponent<Spinner>().speed = 0.05f;
		var camera = Make("Main Camera", camMaster, 0, 3.5f, -5.5f, "MainCamera");
		camera.transform.localEulerAngles = new Vector3(10, 0, 0);
		camera.AddComponent<Camera>();
		controller.camMaster = camMaster;
		controller.activator = Hide(Box(Make("Activator", camMaster, 0, 0.7f, 0), 2, 1.2f, 2, true));
		controller.activator.AddComponent<Activator>();
		controller.heightDetector = Hide(Box(Make("HeightDetector", camMaster, 0, 4.73f, 0), 2, 0.8f, 2, true));
		controller.heightDetector.AddComponent<HeightDetector>();
		controller.cannon = Make("Cannon", camMaster, 0, 1.5f, -5);
		controller.ragdollSpawn = Make("RagdollSpawn", controller.cannon, 0, 0, 0);
		controller.sidePos = Make("SidePos", camMaster, 1, 1.5f, -5);
		controller.topPos = Make("TopPos", camMaster, 0, 2, -5);
		controller.targetPos = Make("TargetPos", camMaster, 0, 2, 0);

		controller.towerMaster = Make("TowerMaster", null, 0, 0, 0);
		controller.stackSpawner = Make("StackSpawner", null, 0, 0.215f, 0);
		controller.ragdollMaster = Make("RagdollMaster", null, 0, 0, 0);
		controller.basePlatform = Box(Make("BasePlatform", null, 0, -0.25f, 0), 4, 0.5f, 4, false);
		controller.sheathMaster = Make("SheathMaster", null, 0, 0, 0);
		controller.sheathDeath = Box(Make("SheathDeath", controller.sheathMaster, 0, 0.425f, 0, "DeathInside"), 2.2f, 0.85f, 2.2f, true);
		// Walls on the four sides: blocks crossing "Score" count, anything crossing "Death" is removed.
		foreach (var (tag, distance) in new[] { ("Score", 3f), ("Death", 12f) })
			for (int side = 0; side < 4; side++)
				Box(Make(tag, null, side == 0 ? distance : side == 1 ? -distance : 0, 0, side == 2 ? distance : side == 3 ? -distance : 0, tag),
					side < 2 ? 0.2f : 2 * distance, 30, side < 2 ? 2 * distance : 0.2f, true);

		// The chest lands with the animation whose clip events clear the board and spew the gems.
		controller.chest = Make("Chest", null, 0, 0, -2);
		var chestModel = Make("ChestModel", controller.chest, 0, 0, 0);
		var landing = chestModel.AddComponent<Animator>();
		landing.AddEvent("Chest_Land", 0.5f, "ClearBoard");
		landing.AddEvent("Chest_Land", 1, "SpewGems");
		var chest = chestModel.AddComponent<Chest>();
		chest.controller = controller.gameObject;
		chest.gemsPrefab = Hide(Make("Gems", controller.chest, 0, 0, 0));
		chest.confetti = Hide(Make("Confetti", controller.chest, 0, 0, 0));

		var canvas = Make("Canvas", null, 0, 0, 0);
		controller.startScreen = Make("StartScreen", canvas, 0, 0, 0);
		controller.startLevelUI = Label("Level", controller.startScreen);
		controller.startGemUI = Label("Gems", controller.startScreen);
		controller.gamePlayScreen = Hide(Make("GameplayScreen", canvas, 0, 0, 0));
		controller.gameplayLevelNumber = new[] { Label("Level", controller.gamePlayScreen), Label("NextLevel", controller.gamePlayScreen) };
		controller.gameplayTotalShots = Label("Shots", controller.gamePlayScreen);
		controller.barFill = Make("Bar", controller.gamePlayScreen, 0, 0, 0).AddComponent<Image>();
		controller.barFill.fillAmount = 0;
		controller.youDidIt = Hide(Make("YouDidIt", canvas, 0, 0, 0));
		controller.winLevel = Label("WinLevel", controller.youDidIt);
		controller.chestTimeUI = Hide(Label("ChestTime", canvas, "CHEST TIME!").gameObject);
		controller.youLose = Hide(Make("YouLose", canvas, 0, 0, 0));
		controller.failCompletePercentage = Label("Percentage", controller.youLose);
		Label("Retry", controller.youLose, "TAP TO PLAY");
		chest.youWin = Hide(Label("YouWin", canvas, "YOU WIN! TAP TO PLAY").gameObject);
		controller.FTUE = new[] { "Tap the tower to fire", "Knock the blocks off the tower", "Hit a bomb to blow it up" }
			.Select((hint, i) => Hide(Label("Hint" + (i + 1), canvas, hint).gameObject)).ToArray();

		// Tables by level (index 0 is unused): level 1 small, level 2 with bombs, level 3 and on taller than max.
		controller.material1 = Enumerable.Repeat(new Material("Blank1"), 4).ToArray();
		controller.material2 = Enumerable.Repeat(new Material("Blank2"), 4).ToArray();
		controller.heavyMaterial = new Material("Heavy");
		controller.bombMaterial = new Material("Bomb");
		controller.levelStack = new[] { stack, stack, stack, stack };
		controller.levelLayers = new[] { 5, 5, 7, 16 };
		controller.levelShot = new[] { 10, 10, 10, 12 };
		controller.levelHeavyRatio = new[] { 1000, 1000, 4, 4 };
		controller.levelBombs = new[] { 0, 0, 2, 1 };
		controller.max = 12;
		controller.force = 200;
		controller.boomForce = 3000;
		controller.timeToGameOver = 3;
	}
}
