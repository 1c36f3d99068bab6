/*
 * Plays a win sequence: SpewGems, run as a coroutine, shows the gems, confetti and win objects in
 * turn with timed pauses, then sets the Controller's tapToPlay flag; ClearBoard forwards to that
 * same Controller.
 */
using System;
using System.Collections;

[Serializable]
public class Chest : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject controller;
	public UnityEngine.GameObject gemsPrefab;
	public UnityEngine.GameObject youWin;
	public UnityEngine.GameObject confetti;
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
	public virtual void OnTriggerEnter2D(UnityEngine.Collider2D other)
	{
	}
	public virtual void OnCollisionEnter2D(UnityEngine.Collision2D coll)
	{
	}
	public virtual void ClearBoard()
	{
		controller.GetComponent<Controller>().ClearBoard();
	}
	public virtual IEnumerator SpewGems()
	{
		this.gemsPrefab.active = true;
		yield return new UnityEngine.WaitForSeconds(0.75f);
		this.confetti.active = true;
		yield return new UnityEngine.WaitForSeconds(1.0f);
		this.youWin.active = true;
		yield return new UnityEngine.WaitForSeconds(1.0f);
		// Set only after about 2.75 seconds (0.75 + 1 + 1), once all three objects are showing.
		controller.GetComponent<Controller>().tapToPlay = true;
	}
}
