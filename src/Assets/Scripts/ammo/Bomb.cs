using UnityEngine;

using Rnd = UnityEngine.Random;

public class Bomb : MonoBehaviour
{


    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
