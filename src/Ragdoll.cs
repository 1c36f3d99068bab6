/*
 * Keeps an array of ragdoll rigidbodies and a dead flag, and offers a coroutine that destroys the
 * ragdoll's game object four seconds after it is started.
 */
using UnityEngine;
using System.Collections;

public class Ragdoll : MonoBehaviour
{
	public Rigidbody[] ragdollRigidbodies;
	public bool dead;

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

	public virtual void OnTriggerEnter2D(Collider2D other)
	{
	}

	public virtual void OnCollisionEnter2D(Collision2D coll)
	{
	}

	public virtual IEnumerator CountdownToDeath()
	{
	yield return new WaitForSeconds(4f);
	// Unity's overloaded equality makes a destroyed component compare equal to null, so this check
	// skips a second Destroy.
	if (this != null)
	{ //object may have already exploded
	Destroy(gameObject);
	}
	}

	public virtual void Main()
	{
	}
}
