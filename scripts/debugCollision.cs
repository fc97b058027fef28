using UnityEngine;

/// <summary>
/// Logs collision enter events and prints the name and layer of the collided object to the console.
/// </summary>
public class debugCollision : MonoBehaviour
{
   void OnCollisionEnter(Collision other)
   {
       // Fires only when this object has a collider and at least one of the pair has a
       // non-kinematic Rigidbody.
       Debug.Log("Debug-Collision Physique NORRINO : Object " + other.collider.name + " , with layer : " + other.collider.gameObject.layer + " is colliding with " + gameObject.name);
   }
}
