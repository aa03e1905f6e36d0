/*
 * A projectile that spins about its local z axis at 180 degrees per second.
 */
using UnityEngine;

public class BeamProjectile : Projectile
{
	private void Start()
	{
	}

	private void Update()
	{
		transform.Rotate(Vector3.forward * Time.deltaTime * 180f);
	}
}
