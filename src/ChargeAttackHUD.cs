/*
 * Unity component whose empty Start and Update give it no runtime behaviour.
 */
using UnityEngine;

public class ChargeAttackHUD : MonoBehaviour  
{
	void Start()
	{
	}

	void Update() 
	{
	}
}
