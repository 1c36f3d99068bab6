// Replaces iTween, the tweening library that the scripts call, which is not part of this project: MoveTo moves an
// object's world y and ScaleTo its local scale y to the value given, over "time" seconds, on a linear or
// easeInOutSine curve. Written for this project from its calls.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInOutSine }

	bool scale;
	float from, to, duration, elapsed;
	EaseType ease;

	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Tween(target, args, false);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Tween(target, args, true);
	}

	static void Tween(GameObject target, Hashtable args, bool scale)
	{
		var tween = target.AddComponent<iTween>();
		tween.scale = scale;
		tween.from = scale ? target.transform.localScale.y : target.transform.position.y;
		tween.to = Convert.ToSingle(args["y"]);
		tween.duration = Convert.ToSingle(args["time"]);
		tween.ease = (EaseType) args["easetype"];
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = Math.Min(1, elapsed / duration);
		if (ease == EaseType.easeInOutSine) t = (float) (1 - Math.Cos(Math.PI * t)) / 2;
		float y = from + (to - from) * t;
		if (scale) transform.localScale = new Vector3(transform.localScale.x, y, transform.localScale.z);
		else transform.position = new Vector3(transform.position.x, y, transform.position.z);
		if (elapsed >= duration) Destroy(this);
	}
}
