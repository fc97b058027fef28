/*
 * Resets canHang to true every frame; its other handlers do nothing.
 */
using UnityEngine;

public class VSControllerSelection : MonoBehaviour
{
	public bool canHang = true;

	private float timeEllapsed;

	private GameObject hangedObject;

	private void Start()
	{
	}

	private void Update()
	{
		canHang = true;
	}

	private void OnTriggerEnter(Collider other)
	{
	}
}
