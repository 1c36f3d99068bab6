/*
 * Runs a level in which ragdolls are launched at a stacked tower of blocks. Awake loads saved gems
 * and level, or seeds them on first run. Start fills the UI and, after a win, calls LoadLevel and
 * StartLevel at once; otherwise Update does so on the first tap. LoadLevel builds the layers and
 * places bombs, StartLevel raises the camera, scales the points and loads the first ragdoll, and
 * each tap runs Fire. DeadBlock updates the bar and declares a win, CheckGameOver declares a loss
 * after the last shot, and every per-level table is indexed by playerLevel, clamped to its last
 * entry.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]
public class Controller : MonoBehaviour {
	public GameObject ragdoll;
	public Rigidbody[] ragdollRigidbodies;
	public float force;
	public GameObject cannon;
	public GameObject targetPos;
	public GameObject sidePos;
	public GameObject topPos;
	public GameObject ragdollMaster;
	public GameObject ragdollPrefab;
	public GameObject ragdollSpawn;
	public GameObject towerMaster;
	public GameObject camMaster;
	public GameObject sheathMaster;
	public bool readyToFire;
	public bool tapToPlay;
	/// <summary>
	/// Per-level tables, indexed by playerLevel and clamped to the last entry past the end; level 1
	/// reads index 1, so index 0 is not read while playerLevel stays at least 1.
	/// </summary>
	public GameObject[] levelStack;
	public int[] levelLayers;
	public int[] levelShot;
	public int[] levelHeavyRatio;
	public int[] levelBombs;

	public int playerLevel = 1;
	public int gems;

	public int shotsRemaining;
	/// <summary>
	/// StartLevel keeps the unscaled pair in the Remember fields and cuts these two to 80%, so the
	/// loss percentage uses the scaled pair and the progress bar the unscaled one.
	/// </summary>
	public float pointsRemaining;
	public float pointsRemainingRemember;
	public float pointsTotal;
	public float pointsTotalRemember;

	public GameObject stackSpawner;
	public Material[] material1;
	public Material[] material2;
	public Material heavyMaterial;
	public Material bombMaterial;

	/// <summary>
	/// Layer count that fits without moving the camera; StartLevel raises the camera for each layer
	/// above it.
	/// </summary>
	public int max;
	public GameObject heightDetector;

	/// <summary>
	/// Layers above max still to be lowered; CheckDetector counts it down to 1, and DeadBlock
	/// allows a win only once it is at most 1.
	/// </summary>
	public int heightToMove;

	public GameObject activator;

	public GameObject startScreen;
	public GameObject gamePlayScreen;

	public Text startLevelUI;
	public Text startGemUI;
	public Text[] gameplayLevelNumber;
	public Text gameplayTotalShots;
	public Image barFill;
	public Text failCompletePercentage;
	public Text winLevel;
	public bool started;

	public GameObject sheathDeath;
	public GameObject[] stackLayers;

	public float boomForce;
	public GameObject explosion;

	/// <summary>
	/// Seconds CheckGameOver waits after the last shot; DeadBlock raises it back to 1.5 whenever it
	/// falls lower, so blocks still being scored delay the loss.
	/// </summary>
	public float timeToGameOver = 3;

	public GameObject newGuy;
	public GameObject youWin;
	public GameObject youLose;

	public bool win;
	public bool lose;

	public GameObject ragdollAnim;

	public GameObject chestTimeUI;

	public bool dropStack = true;

	public GameObject chest;

	public GameObject basePlatform;

	public GameObject youDidIt;

	/// <summary>
	/// Win threshold: LoadLevel adds 3 per block of the bottom layer, e.g. 3 blocks give 9, and
	/// DeadBlock wins once the unscaled remaining points drop below it.
	/// </summary>
	public float min;

	public GameObject[] FTUE;

	void Awake () {
		// First run: seed defaults so the reads below give 0 gems and level 1.
		if(!PlayerPrefs.HasKey("previoussave")){
			print("No save found - creating defaults");
			PlayerPrefs.SetInt("gems",0);
			PlayerPrefs.SetInt("playerLevel",1);
			PlayerPrefs.SetString("previoussave","Save Exists");
			PlayerPrefs.Save();
		}

		playerLevel = PlayerPrefs.GetInt("playerLevel");
		gems = PlayerPrefs.GetInt("gems");
	}

	void Start () {
		startLevelUI.text = "Level " + playerLevel.ToString();
		startGemUI.text = gems.ToString();
		gameplayLevelNumber[0].text = playerLevel.ToString();
		gameplayLevelNumber[1].text = (playerLevel+1).ToString();

		// Clamp to the last shot entry, e.g. level 12 with 10 entries reads index 9.
		int safety = playerLevel;
		if(safety >= levelShot.Length){
			safety = levelShot.Length -1;
		}else {
			safety = playerLevel;
		}

		gameplayTotalShots.text = levelShot[safety].ToString();
		shotsRemaining = levelShot[safety];

		// WinLoseTracker.win is read through the class, so it outlives the scene reload after a
		// win and lets the next level skip the start screen.
		if(!WinLoseTracker.win) {
			StartCoroutine(LoadLevel());
			started = true;
			StartCoroutine(StartLevel());

			startScreen.SetActive(false);
			gamePlayScreen.SetActive(true);
		}
	}

	void Update () {
		// After a win or loss tapToPlay is set, and any tap reloads the scene.
		if(Input.GetMouseButtonDown(0) && tapToPlay == true) {
			Application.LoadLevel(Application.loadedLevel);
		} else if(Input.GetMouseButtonDown(0) && readyToFire && shotsRemaining > 0 && !win && !lose) {
			// Tutorial: hide the first hint and show the second 1.5 s later, or hide the second on
			// the following shot.
			if(FTUE[0].activeSelf == true) {
				FTUE[0].SetActive(false);

				StartCoroutine(NextFTUE());
			} else if(FTUE[1].activeSelf == true) {
				FTUE[1].SetActive(false);
			}

			StartCoroutine(Fire());	

		} else if(Input.GetMouseButtonDown(0) && !started) {
			StartCoroutine(LoadLevel());

			started = true;
			StartCoroutine(StartLevel());

			startScreen.SetActive(false);
			gamePlayScreen.SetActive(true);
		}
	}

	IEnumerator NextFTUE() {
		yield return new WaitForSeconds(1.5f);

		FTUE[1].SetActive(true);
	}

	public void OnTriggerEnter2D(Collider2D other) {
	}

	public void OnCollisionEnter2D(Collision2D coll) {
	}

	IEnumerator Fire () {
		shotsRemaining--;

		// Three or fewer shots left turn the counter red; the last shot also starts CheckGameOver.
		if(shotsRemaining <= 3) {
			gameplayTotalShots.color = Color.red;
		}

		gameplayTotalShots.text = shotsRemaining.ToString();

		if(shotsRemaining == 0) {
			StartCoroutine(CheckGameOver());
		}

		readyToFire = false;

		RaycastHit hit = new RaycastHit();
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		// Only when the click ray hits a collider are the bodies made dynamic and pushed; on a
		// miss they are left as they are, but the shot is still spent.
		if(Physics.Raycast(ray,out hit)){
			for(int i = 0; i < ragdollRigidbodies.Length; i++) {
				ragdollRigidbodies[i].isKinematic = false;
			}

			// Each body gets the aim vector at full force plus pushes toward sidePos (0.05) and
			// topPos (0.5), all measured from the cannon.
			Vector3 fireVector = hit.point - cannon.transform.position;
			Vector3 sideVector = sidePos.transform.position - cannon.transform.position;
			Vector3 topVector = topPos.transform.position - cannon.transform.position;

			for(int i = 0; i < ragdollRigidbodies.Length; i++) {
				ragdollRigidbodies[i].AddForce(fireVector * force);
				ragdollRigidbodies[i].AddForce(sideVector * 0.05f * force);
				ragdollRigidbodies[i].AddForce(topVector * 0.5f * force);
			}
		}

		// The ragdoll's countdown runs whether or not it was launched; a new ragdoll loads 0.2 s
		// later if shots remain.
		StartCoroutine(newGuy.GetComponent<Ragdoll>().CountdownToDeath());

		yield return new WaitForSeconds(0.2f);

		if(shotsRemaining > 0) {
			StartCoroutine(Load());
		}
	}

	IEnumerator CheckGameOver() {
		// Counts down frame by frame, and DeadBlock can extend the count; a win reached meanwhile
		// skips the loss.
		while(timeToGameOver > 0) {
			timeToGameOver -= Time.deltaTime;
			yield return null;
		}

		if(!win) {
			// Share of scaled points cleared, capped at 97; e.g. 20 of 80 left gives 75%.
			float percent = (1f - pointsRemaining/pointsTotal) * 100f;
			if(percent > 97) percent = 97;
			failCompletePercentage.text = percent.ToString("F0") + "% Complete";

			lose = true;
			youLose.SetActive(true);
			WinLoseTracker.win = false;
			// Taps reload only after one more second.
			yield return new WaitForSeconds(1);

			tapToPlay = true;
		}
	}

	IEnumerator Load() {
		newGuy = Instantiate(ragdollPrefab,ragdollMaster.transform,false) as GameObject;
		newGuy.transform.position = ragdollSpawn.transform.position;

		// Lifts the new ragdoll by one unit per second over ten frames.
		for(int i = 0; i < 10; i++){
			newGuy.transform.localPosition = new Vector3(newGuy.transform.localPosition.x, newGuy.transform.localPosition.y + (1 * Time.deltaTime), newGuy.transform.localPosition.z);
			yield return null;
		}

		// Copies as many bodies as ragdollRigidbodies already holds, so the prefab's list must be
		// at least that long; Fire then pushes the new ragdoll.
		for(int i = 0; i < ragdollRigidbodies.Length; i++) {
			ragdollRigidbodies[i] = newGuy.GetComponent<Ragdoll>().ragdollRigidbodies[i];
		}

		// Firing is allowed only once the new bodies are in place.
		readyToFire = true;
	}

	public void Reset(){
		Application.LoadLevel(Application.loadedLevel);
	}

	public IEnumerator LoadLevel() {
		int levelLayersSafety = playerLevel;
		if(levelLayersSafety >= levelLayers.Length){
			levelLayersSafety = levelLayers.Length -1;
		} else {
			levelLayersSafety = playerLevel;
		}

		// One layer per pass, each placed 0.43 units above the previous by moving stackSpawner.
		for(int i = 0; i < levelLayers[levelLayersSafety]; i++) {
			int levelStackSafety = playerLevel;
			if(levelStackSafety >= levelStack.Length) {
				levelStackSafety = levelStack.Length - 1;
			} else {
				levelStackSafety = playerLevel;
			}

			int materialSafety = playerLevel;
			if(materialSafety >= material1.Length) {
				materialSafety = material1.Length - 1;
			} else {
				materialSafety = playerLevel;
			}

			GameObject newStack = Instantiate(levelStack[levelStackSafety],towerMaster.transform,false) as GameObject;
			newStack.transform.position = stackSpawner.transform.position;
			stackSpawner.transform.position = new Vector3(stackSpawner.transform.position.x, stackSpawner.transform.position.y + 0.43f, stackSpawner.transform.position.z);

			// Even layers are turned by their rot and use material1, odd layers use material2, so
			// the colours alternate.
			if(i % 2 == 0) {
				newStack.transform.eulerAngles = new Vector3(newStack.transform.eulerAngles.x, newStack.transform.eulerAngles.y - newStack.GetComponent<StackParent>().rot, newStack.transform.eulerAngles.z);

				foreach(Transform child in newStack.transform) {
					child.GetComponent<StackBlock>().model.GetComponent<Renderer>().material = material1[materialSafety];

					// Only the bottom layer adds to min, 3 per block.
					if(i == 0) {
						min = min + 3;
					}

					// Only the top nine layers start removeKinematic; e.g. with 15 layers that is
					// layers 6 to 14.
					if(levelLayers[levelLayersSafety] - i <= 9) {
						StartCoroutine(child.GetComponent<StackBlock>().removeKinematic());
					}
				}
			} else {
				foreach(Transform child in newStack.transform) {
					child.GetComponent<StackBlock>().model.GetComponent<Renderer>().material = material2[materialSafety];

					if(i == 0) {
						min = min + 3;
					}

					if(levelLayers[levelLayersSafety] - i <= 9) {
						StartCoroutine(child.GetComponent<StackBlock>().removeKinematic());
					}
				}
			}

			// Only the first 11 layers are animated, each starting 7 units up and tweened down
			// block by block over 0.25 s, or as a whole over 0.1 s; later layers appear in place,
			// and layer 10 adds a half-second pause.
			if(dropStack == true) {
				if(i < 11) {
					newStack.transform.position = new Vector3(newStack.transform.position.x, newStack.transform.position.y + 7,newStack.transform.position.z);

					foreach(Transform child in newStack.transform) {
						iTween.MoveTo(child.gameObject,iTween.Hash("y",child.transform.position.y - 7,"time",0.25f,"easetype",iTween.EaseType.linear));
						yield return null;
					}
					yield return null;
				}
				if(i == 10) {
					yield return new WaitForSeconds(0.5f);
				}
			} else {
				if(i < 11) {
					newStack.transform.position = new Vector3(newStack.transform.position.x, newStack.transform.position.y + 7,newStack.transform.position.z);
					iTween.MoveTo(newStack.gameObject,iTween.Hash("y",newStack.transform.position.y - 7,"time",0.1f,"easetype",iTween.EaseType.linear));
					yield return new WaitForSeconds(0.05f);
				}
				if(i == 10) {
					yield return new WaitForSeconds(0.5f);
				}
			}
		}

		int levelSafety = playerLevel;
		if(levelSafety >= levelBombs.Length) {
			levelSafety = levelBombs.Length - 1;
		} else {
			levelSafety = playerLevel;
		}

		// Shuffle the Stack-tagged layers (Fisher-Yates), then bomb one random block in each of
		// the first levelBombs layers, so no layer gets two.
		if(levelBombs[levelSafety] > 0) {
			stackLayers = GameObject.FindGameObjectsWithTag("Stack");

			for(int i = stackLayers.Length - 1 ; i > 0 ; i--){
				var rand = Random.Range(0,i+1);
				var temp = stackLayers[i];
				stackLayers[i] = stackLayers[rand];
				stackLayers[rand] = temp;
			}
			for(int i = 0; i < levelBombs[levelSafety]; i++) {
				stackLayers[i].transform.GetChild(Random.Range(0,stackLayers[i].transform.childCount)).GetComponent<StackBlock>().Bomb();
			}
		}
	}

	public IEnumerator StartLevel() {
		int levelLayersSafety = playerLevel;
		if(levelLayersSafety >= levelLayers.Length) levelLayersSafety = levelLayers.Length -1;
		else levelLayersSafety = playerLevel;
		// Waits out the drop animation, which is longer when blocks fall one by one.
		if(dropStack == true) {
			yield return new WaitForSeconds(4.5f);
		} else {
			yield return new WaitForSeconds(1.2f);
		}

		// E.g. 14 layers with max 10: the camera rises 4 × 0.43 = 1.72 and the sheath scales to 3
		// × 1.1125 = 3.3375.
		heightToMove = levelLayers[levelLayersSafety] - max;
		if(heightToMove > 0) {
			iTween.MoveTo(camMaster, iTween.Hash("y",camMaster.transform.position.y + (heightToMove * 0.43f),"time",1.5f,"easetype",iTween.EaseType.easeInOutSine));
			iTween.ScaleTo(sheathMaster, iTween.Hash("y",(heightToMove-1) * 1.1125f,"time",1.5f,"easetype",iTween.EaseType.easeInOutSine));
		}
		yield return new WaitForSeconds(1.5f);

		// The unscaled pair drives the bar and the win check; the 80% pair feeds only the loss
		// percentage and the final bar fill.
		pointsTotalRemember = pointsTotal;
		pointsRemainingRemember = pointsRemaining;

		print(pointsRemaining);

		pointsRemaining = pointsRemaining * 0.8f;
		pointsTotal = pointsTotal * 0.8f;

		activator.SetActive(true);
		heightDetector.SetActive(true);

		// FTUE 0 shows on level 1, FTUE 2 on level 2.
		if(playerLevel == 1) {
			FTUE[0].SetActive(true);
		} else if(playerLevel == 2) {
			FTUE[2].SetActive(true);
		}

		StartCoroutine(Load());
		StartCoroutine(CheckDetector());
	}

	public IEnumerator CheckDetector() {
		// Each second, if the detector counts 3 or fewer blocks, steps the camera down 0.43 and
		// the sheath by 1.1125 every 0.2 s until more than 2 are counted or heightToMove reaches
		// 1.
		while(heightToMove > 1) {
			yield return new WaitForSeconds(1);

			if(heightDetector.GetComponent<HeightDetector>().total <= 3) {
				bool finished = false;
				while(!finished && heightToMove > 1) {
					heightToMove--;
					iTween.MoveTo(camMaster,iTween.Hash("y",camMaster.transform.position.y - 0.43f,"time",0.2f,"easetype",iTween.EaseType.linear));
					iTween.ScaleTo(sheathMaster,iTween.Hash("y",sheathMaster.transform.localScale.y - 1.1125f,"time",0.2f,"easetype",iTween.EaseType.linear));
					yield return new WaitForSeconds(0.2f);
					if(heightDetector.GetComponent<HeightDetector>().total > 2) {
						finished = true;
					}
				}

				// Below 3 remaining layers sheathDeath is turned off.
				if(heightToMove < 3) {
					sheathDeath.SetActive(false);
				}
			}
		}
		// Once lowering ends, the sheath shrinks to zero height.
		iTween.ScaleTo(sheathMaster,iTween.Hash("y",0,"time",0.2f,"easetype",iTween.EaseType.linear));

	}

	public void DeadBlock(GameObject block) {
		if(timeToGameOver < 1.5f) {
			timeToGameOver = 1.5f;
		}

		// Each block scores once through its scored flag; repeat calls only refresh the timer and
		// the bar.
		if(!block.GetComponent<StackBlock>().scored) {
			block.GetComponent<StackBlock>().scored = true;
			pointsRemaining -= 1 ;
			pointsRemainingRemember -= 1;
		}


		// E.g. remembered total 60, remaining 40, min 9 gives 1 - 31/60 ≈ 0.48.
		barFill.fillAmount = 1 - (pointsRemainingRemember - min)/ pointsTotalRemember;

		// Needs remaining points below min, no result yet and the camera within one layer of the
		// bottom; grants 20 gems and saves the next level.
		if(pointsRemainingRemember < min && !lose && !win && heightToMove <= 1) {
			winLevel.text = "LEVEL " + playerLevel.ToString() + " COMPLETE!";

			iTween.MoveTo(cannon, iTween.Hash("y", cannon.transform.position.y - 3,"time",1, "easetype",iTween.EaseType.easeInOutSine));

			gems += 20;

			playerLevel++;

			PlayerPrefs.SetInt("gems",gems);
			PlayerPrefs.SetInt("playerLevel",playerLevel);
			PlayerPrefs.Save();

			// Zeroing the points fills the bar completely.
			pointsRemaining = 0;
			barFill.fillAmount = 1 - (pointsRemaining / pointsTotal);
			win = true;
			sheathMaster.SetActive(false);
			WinLoseTracker.win = true;

			chestTimeUI.SetActive(true);
			Chest();
		}
	}

	public void BoomGuy() {
		GameObject newBoom = Instantiate(ragdollAnim, camMaster.transform, false) as GameObject;

		// Integer Random.Range excludes 3, so each of the three splats is chosen.
		int random = Random.Range(0,3);

		if(random == 0) {
			newBoom.GetComponent<Animator>().Play("Ragdollsplat1",0,0);
		} else if(random == 1) {
			newBoom.GetComponent<Animator>().Play("Ragdollsplat2",0,0);
		} else {
			newBoom.GetComponent<Animator>().Play("Ragdollsplat3",0,0);
		}
	}

	public void Chest() {
		youDidIt.SetActive(true);

		// Stops the Spinner and turns the chest 90 degrees from the camera's heading before it
		// lands.
		camMaster.GetComponent<Spinner>().speed = 0;

		float angle = camMaster.transform.eulerAngles.y + 90;
		chest.transform.eulerAngles = new Vector3(chest.transform.eulerAngles.x, angle, chest.transform.eulerAngles.z);
		chest.transform.GetChild(0).GetComponent<Animator>().Play("Chest_Land",0,0);
	}

	public void ClearBoard() {
		GameObject[] blocks = GameObject.FindGameObjectsWithTag("StackBlock");
		foreach (var block in blocks)
		{
			if (block != null)
			{
				// Only blocks above a point 2 units below the camera are pushed away from the base
				// platform, with the vertical part tripled, scaled by 1500 for force and 1000 for
				// torque.
				if(block.transform.position.y > Camera.main.transform.position.y - 2 ) {
					Vector3 forceVector = block.transform.position - basePlatform.transform.position;
					forceVector.y = forceVector.y * 3;
					block.GetComponent<Rigidbody>().AddForce(forceVector*1500);
					block.GetComponent<Rigidbody>().AddTorque(forceVector*1000);
				}
			}
		}
	}
}
