using UnityEngine;

public class WinLoseTracker : MonoBehaviour
{
	/// <summary>
	/// win belongs to the class rather than any instance, starts true, and is shared by every
	/// script that reads WinLoseTracker.win; the event methods do nothing.
	/// </summary>
	[System.NonSerialized]
	public static bool win = true;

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
