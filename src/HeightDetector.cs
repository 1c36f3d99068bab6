/*
 * Keeps a running count of StackBlock objects inside its trigger, counting each block in and out
 * only once through its counted and exited flags; CheckDetector reads the count.
 */
using UnityEngine;

[System.Serializable]
public class HeightDetector : MonoBehaviour {
	public int total;

	void Awake () {

	}

	void Start () {
	
	}

	void Update () {
	}

	public void OnTriggerEnter(Collider other){
		if(other.tag == "StackBlock" && !other.GetComponent<StackBlock>().counted ) {
			other.GetComponent<StackBlock>().counted = true;
			total ++;
		}
	}

	public void OnTriggerExit(Collider other){
		if(other.tag == "StackBlock" && !other.GetComponent<StackBlock>().exited ) {
			other.GetComponent<StackBlock>().exited = true;
			total --;
		}
	}

	public void OnCollisionEnter2D(Collision2D coll){
	}
}
