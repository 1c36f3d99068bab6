/*
 * Each block registers itself with the scene object named Controller, adding to its point counts
 * and copying its explosion force, and on Start may become a heavy block depending on the player
 * level. Trigger colliders tagged Death, DeathInside and Score remove the block or report it to
 * the Controller, but only while its rigidbody is not kinematic. A block marked by Bomb explodes
 * on hitting a Ragdoll-tagged object, pushing nearby blocks and destroying itself and the ragdoll.
 */
using UnityEngine;
using System.Collections;

public class StackBlock : MonoBehaviour
{
	public GameObject controller;
	public bool bomb;
	public float boomForce;
	public bool markedForBomb;
	public bool counted;
	public bool exited;


	public GameObject model;
	public bool scored;

	public virtual void Awake()
	{
	//counter ++
	controller = GameObject.Find("Controller");
	// GameObject.Find returns null if no active object is named Controller, and then these calls
	// throw; Start relies on the reference found here.
	controller.GetComponent<Controller>().pointsTotal++;
	controller.GetComponent<Controller>().pointsRemaining++;
	boomForce = controller.GetComponent<Controller>().boomForce;
	}

	public virtual void Start()
	{
	//http://answers.unity3d.com/questions/5487/how-to-play-with-controller-prefabs-variables-and.html
	int levelHeavyRatioSafety = controller.GetComponent<Controller>().playerLevel;
	// Clamps the level to the last index of levelHeavyRatio: level 5 with three entries uses index
	// 2.
	if (levelHeavyRatioSafety >= controller.GetComponent<Controller>().levelHeavyRatio.Length)
	{
	levelHeavyRatioSafety = controller.GetComponent<Controller>().levelHeavyRatio.Length - 1;
	}
	else
	{
	levelHeavyRatioSafety = controller.GetComponent<Controller>().playerLevel;
	}
	// The integer Random.Range excludes its upper bound, so a ratio of 4 gives a one-in-four
	// chance of 0 and a heavy block.
	int heavyRoll = Random.Range(0, controller.GetComponent<Controller>().levelHeavyRatio[levelHeavyRatioSafety]);
	if (heavyRoll == 0 && bomb != true)
	{
	model.GetComponent<Renderer>().material = controller.GetComponent<Controller>().heavyMaterial;
	GetComponent<Rigidbody>().mass = 15;
	}
	}

	public virtual void Update()
	{
	if (Input.GetMouseButtonDown(0))
	{
	}
	}

	public virtual void OnTriggerEnter(Collider other)
	{
	// Death destroys the block without telling the Controller, DeathInside reports then destroys
	// it, and Score only reports it.
	if (other.tag == "Death")
	{
	if (!GetComponent<Rigidbody>().isKinematic)
	{
	Destroy(gameObject);
	}
	}
	else if (other.tag == "DeathInside")
	{
	if (!GetComponent<Rigidbody>().isKinematic)
	{
	//http://answers.unity3d.com/questions/5487/how-to-play-with-controller-prefabs-variables-and.html
	controller.GetComponent<Controller>().DeadBlock(gameObject);
	Destroy(gameObject);
	}
	}
	else if (other.tag == "Score")
	{
	if (!GetComponent<Rigidbody>().isKinematic)
	{
	// The block stays alive here, so each entry into a Score trigger reports it again.
	controller.GetComponent<Controller>().DeadBlock(gameObject);
	}
	}
	}

	public virtual void OnCollisionEnter(Collision collision)
	{
	//http://answers.unity3d.com/questions/264888/adding-force-inside-area-oncollisionenter.html
	if (collision.gameObject.tag == "Ragdoll" && bomb)
	{
	if (controller.GetComponent<Controller>().playerLevel == 2)
	{
	controller.GetComponent<Controller>().FTUE[2].active = false; //When bomb explodes
	}

	//Find distance between camera and bomb block
	float distance = Vector3.Distance(transform.position, Camera.main.transform.position);
	print("VECTOR IS " + distance);
	//Diamond = 3.5 , ball = 5.8, splash 12, double explo = 17.6
	if (!markedForBomb)
	{
	markedForBomb = true; //so BoomGuy is called only once
	// BoomGuy runs only for a bomb closer than 6 units to the main camera.
	if (distance < 6)
	{
	controller.GetComponent<Controller>().BoomGuy();
	}
	}
	// Spawned with no parent, then moved to the bomb's position.
	GameObject explosion = (GameObject) Instantiate(controller.GetComponent<Controller>().explosion, null, false);
		
	//explosion spawnIn...
	explosion.transform.position = transform.position;
	// A collider centred exactly on the bomb gets a zero direction and no push.
	Collider[] colliders = Physics.OverlapSphere(transform.position, 1);
	int i = 0;
	while (i < colliders.Length)
	{
		if (colliders[i].gameObject.tag == "StackBlock")
			{
			Vector3 direction = colliders[i].gameObject.transform.position - transform.position;
			// A bomb at camera height gives 3.5 - 1.2 = 2.3; one 2.3 units above the camera gives
			// 0, and higher bombs give a negative factor that pulls blocks inward.
			float heightFactor = 3.5f - (transform.position.y + 1.2f - Camera.main.transform.position.y);
			// direction is not normalized, so a block 0.8 units away is pushed twice as hard as
			// one 0.4 away.
			Vector3 push = direction * (boomForce * heightFactor) * Time.deltaTime;
			colliders[i].gameObject.GetComponent<Rigidbody>().AddForce(push);
			}
		i++;
	}
	Destroy(gameObject);//Destroy bomb
	// Requires the ragdoll object hit to carry a RagdollDeath component.
	Destroy(collision.gameObject.GetComponent<RagdollDeath>().myparent);//Destroy ragdoll
	}
	}

	public virtual void Bomb()
	{
	//http://answers.unity3d.com/questions/5487/how-to-play-with-controller-prefabs-variables-and.html
	model.GetComponent<Renderer>().material = controller.GetComponent<Controller>().bombMaterial;
	bomb = true;
	}

	public virtual IEnumerator removeKinematic()
	{
	// Keeps the block kinematic for one second, during which the trigger handlers ignore it.
	yield return new WaitForSeconds(1);
	GetComponent<Rigidbody>().isKinematic = false;
	}

	public virtual void Main()
	{
	}
}
