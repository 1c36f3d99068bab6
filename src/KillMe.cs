/*
 * Destroys its game object waitTime seconds after Start, through a coroutine started there that
 * waits and then calls Destroy.
 */
using UnityEngine;
using System.Collections;

public class KillMe : MonoBehaviour
{
	public float waitTime;

	public virtual void Start()
	{
	StartCoroutine(TimeToDie());
	}

	public virtual void Update()
	{
	}

	public virtual IEnumerator TimeToDie ()
	{
	yield return new WaitForSeconds(waitTime);
	Destroy(gameObject);
	}

	public virtual void Main()
	{
	}
}
