/*
 * Releases stacked blocks to physics: when a 3D trigger meets an object tagged StackBlock whose
 * Rigidbody is kinematic, it becomes dynamic; the other callbacks do nothing.
 */
using System;

[Serializable]
public class Activator : UnityEngine.MonoBehaviour
{
	public virtual void Awake()
	{
	}
	public virtual void Start()
	{
	}
	public virtual void Update()
	{
		if (UnityEngine.Input.GetMouseButtonDown(0))
		{
		}
	}
	public virtual void OnTriggerEnter(UnityEngine.Collider other)
	{
		// The kinematic check means repeat contacts change nothing for blocks already under
		// physics.
		if (other.tag == "StackBlock" && other.GetComponent<UnityEngine.Rigidbody>().isKinematic)
		{
			other.GetComponent<UnityEngine.Rigidbody>().isKinematic = false;
		}
	}
	public virtual void OnCollisionEnter2D(UnityEngine.Collision2D coll)
	{
	}
}
