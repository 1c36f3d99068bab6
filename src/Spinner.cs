/*
 * Rotates its object about the world Y axis every frame by reading, changing and writing back its
 * Euler angles.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
	public float speed;

	public virtual void Awake()
	{
	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	Vector3 angles = transform.eulerAngles;
	// speed is added once per frame, not scaled by time, so it is degrees per frame: at 60 fps a
	// speed of 2 turns 120 degrees per second.
	angles.y += speed;
	transform.eulerAngles = angles;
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
