using UnityEngine;

/// <summary>
/// Component without behaviour. Start and Update are empty.
/// </summary>
public class Main : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
