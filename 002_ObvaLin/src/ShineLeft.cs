/*
 * MonoBehaviour whose Start and Update have empty bodies.
 */
using UnityEngine;

public class ShineLeft : MonoBehaviour
{
    void Start () 
    {
	
    }
	
    void Update () 
    {
	
    }
}
