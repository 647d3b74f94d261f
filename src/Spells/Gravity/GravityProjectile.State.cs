/*
 * Holds GravityProjectile's velocity as networked state.
 */
using Fusion;
using UnityEngine;

namespace Spells.Gravity {
	public partial class GravityProjectile {
		[Networked]
		private Vector3 Velocity { get; set; }
	}
}
