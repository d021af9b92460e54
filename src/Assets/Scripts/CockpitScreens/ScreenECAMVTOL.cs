/*
 * MonoBehaviour with empty Start and Update; it displays nothing.
 */
using UnityEngine;

public class ScreenECAMVTOL : MonoBehaviour
{
	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
}
