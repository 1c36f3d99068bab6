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

	/// <summary>
	/// Each block adds one to total and remaining points when it is created. Needs a scene object
	/// named Controller.
	/// </summary>
	public virtual void Awake()
	{
	//counter ++
	controller = GameObject.Find("Controller");
	((Controller) controller.GetComponent(typeof(Controller))).pointsTotal++;
	((Controller) controller.GetComponent(typeof(Controller))).pointsRemaining++;
	boomForce = ((Controller) controller.GetComponent(typeof(Controller))).boomForce;
	}

	public virtual void Start()
	{
	//http://answers.unity3d.com/questions/5487/how-to-play-with-controller-prefabs-variables-and.html
	int n = ((Controller) controller.GetComponent(typeof(Controller))).playerLevel;
	// Levels past the end of levelHeavyRatio reuse its last entry.
	if ((n) >= (((Controller) controller.GetComponent(typeof(Controller))).levelHeavyRatio.Length))
	{
	n = ((Controller) controller.GetComponent(typeof(Controller))).levelHeavyRatio.Length - 1;
	}
	else
	{
	n = ((Controller) controller.GetComponent(typeof(Controller))).playerLevel;
	}
	// Integer Range excludes the max, so a ratio of 4 makes one block in four heavy. Bombs never
	// turn heavy.
	int num = UnityEngine.Random.Range(0, ((Controller) controller.GetComponent(typeof(Controller))).levelHeavyRatio[n]);
	if (num == 0 && bomb != true)
	{
	((Renderer) model.GetComponent(typeof(Renderer))).material = ((Controller) controller.GetComponent(typeof(Controller))).heavyMaterial;
	((Rigidbody) GetComponent(typeof(Rigidbody))).mass = (float) 15;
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
	// Kinematic blocks ignore every zone. Death only destroys, DeathInside reports to DeadBlock
	// then destroys, and Score reports without destroying.
	if (other.tag == "Death")
	{
	if (!(((Rigidbody) GetComponent(typeof(Rigidbody))).isKinematic))
	{
	Destroy(gameObject);
	}
	}
	else if (other.tag == "DeathInside")
	{
	if (!(((Rigidbody) GetComponent(typeof(Rigidbody))).isKinematic))
	{
	//http://answers.unity3d.com/questions/5487/how-to-play-with-controller-prefabs-variables-and.html
	((Controller) controller.GetComponent(typeof(Controller))).DeadBlock(gameObject);
	Destroy(gameObject);
	}
	}
	else if (other.tag == "Score")
	{
	if (!(((Rigidbody) GetComponent(typeof(Rigidbody))).isKinematic))
	{
	((Controller) controller.GetComponent(typeof(Controller))).DeadBlock(gameObject);
	}
	}
	}

	public virtual void OnCollisionEnter(Collision collision)
	{
	//http://answers.unity3d.com/questions/264888/adding-force-inside-area-oncollisionenter.html
	if (collision.gameObject.tag == "Ragdoll" && bomb)
	{
	if (((Controller) controller.GetComponent(typeof(Controller))).playerLevel == 2)
	{
	((Controller) controller.GetComponent(typeof(Controller))).FTUE[2].active = false; //When bomb explodes
	}

	//Find distance between camera and bomb block
	float num = Vector3.Distance((Vector3) transform.position, (Vector3) UnityEngine.Camera.main.transform.position);
	print((object) ("VECTOR IS " + num));
	//Diamond = 3.5 , ball = 5.8, splash 12, double explo = 17.6
	if (!(markedForBomb))
	{
	markedForBomb = true; //so BoomGuy is called only once
	// Only bombs closer than 6 units to the camera call BoomGuy.
	if (!(num >= (float) 6))
	{
	((Controller) controller.GetComponent(typeof(Controller))).BoomGuy();
	}
	}
	GameObject explosion = (GameObject) UnityEngine.Object.Instantiate((Object) ((Controller) controller.GetComponent(typeof(Controller))).explosion, null, false);
		
	//explosion spawnIn...
	explosion.transform.position = transform.position;
	// Only StackBlocks within 1 unit are pushed, directly away from the bomb.
	Collider[] array = Physics.OverlapSphere((Vector3) transform.position, (float) 1);
	int num2 = 0;
	Collider[] array2 = array;
	int length = array2.Length;
	while (num2 < length)
	{
		if (array2[num2].gameObject.tag == "StackBlock")
			{
			Vector3 v = (array2[num2].gameObject.transform.position - transform.position);
			// A bomb 1 unit below the camera gives 3.5 - 0.2 = 3.3. Higher bombs push less, and
			// pull inward past 2.3 above.
			float num3 = 3.5f - (transform.position.y + 1.2f - UnityEngine.Camera.main.transform.position.y);
			Vector3 vector = (Vector3) ((Vector3) (v * ((float) boomForce * num3)) * Time.deltaTime);
			((Rigidbody) array2[num2].gameObject.GetComponent(typeof(Rigidbody))).AddForce(vector);
			}
		num2++;
	}
	Destroy(gameObject);//Destroy bomb
	// The ragdoll part that was hit must carry RagdollDeath with myparent set.
	Destroy(((RagdollDeath) collision.gameObject.GetComponent(typeof(RagdollDeath))).myparent);//Destroy ragdoll
	}
	}

	public virtual void Bomb()
	{
	//http://answers.unity3d.com/questions/5487/how-to-play-with-controller-prefabs-variables-and.html
	((Renderer) model.GetComponent(typeof(Renderer))).material = ((Controller) controller.GetComponent(typeof(Controller))).bombMaterial;
	bomb = true;
	}

	/// <summary>
	/// Zones ignore the block until physics takes over after one second.
	/// </summary>
	public virtual IEnumerator removeKinematic()
	{
	yield return new WaitForSeconds((float) 1);
	((Rigidbody) GetComponent(typeof(Rigidbody))).isKinematic = false;
	}

	public virtual void Main()
	{
	}
}
