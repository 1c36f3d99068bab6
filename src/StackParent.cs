/*
 * Stores a rot value; Update checks for a left mouse click but does nothing with it, and the other
 * event methods are empty.
 */
using UnityEngine;

public class StackParent : MonoBehaviour
{
	public float rot;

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

	public virtual void Main()
	{
	}
}
