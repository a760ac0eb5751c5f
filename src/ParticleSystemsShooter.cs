/*
 * Fire plays every assigned particle system at once, skipping empty slots in the array.
 */
using UnityEngine;

public class ParticleSystemsShooter : MonoBehaviour {
	public ParticleSystem[] particleSystems = new ParticleSystem[0];

	public void Fire() {
		for(int i=0; i<particleSystems.Length; i++) {
			if( particleSystems[i] != null ) {
				particleSystems[i].Play();
			}
		}
	}
}
