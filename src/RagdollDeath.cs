using UnityEngine;

public class RagdollDeath : MonoBehaviour
{
	//This script is present on a trigger collider that destroys the entire ragdoll
	//http://forum.unity3d.com/threads/destroy-an-object-by-two-way-parenting-of-another-object.90972/#post-1717575
	public GameObject myparent;

	public virtual void Awake()
	{

	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	if (Input.GetMouseButtonDown(0))
	{
	}
	}

	public virtual void OnTriggerEnter(Collider other)
	{
	// Either death tag kills the ragdoll, but only while this body is non-kinematic; destroying
	// myparent removes the whole ragdoll with this child.
	if (other.tag == "Death" || other.tag == "DeathInside")
	if (!GetComponent<Rigidbody>().isKinematic)
	{
	//http://answers.unity3d.com/questions/1001084/force-component-to-call-its-awake-function.html
	myparent.GetComponent<Ragdoll>().dead = true;
	Destroy(myparent);
	}
	}

	public virtual void Main()
	{
	}
}
