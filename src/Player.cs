/*
 * Exposes a hips object reference and speed, move-force and lerp-influence values to the
 * inspector; its Unity event methods contain no code.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
	public GameObject hips;
	public float speed;
	public float moveForce;
	public float lerpInfluence;

	public virtual void Awake()
	{

	}

	public virtual void Start()
	{

	}

	public virtual void Update()
	{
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
