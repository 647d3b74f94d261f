/*
 * Networked velocity and a separate deflection velocity for DarkProjectile.
 */
using Fusion;
using UnityEngine;

namespace Spells.Dark {
	public partial class DarkProjectile {
		[Networked]
		private Vector3 Velocity { get; set; }
		[Networked]
		private Vector3 DeflectionVelocity { get; set; }
	}
}
