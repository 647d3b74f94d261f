using UnityEngine;

namespace Spells.Dark {
	public partial class DarkFountain {
		// Where the fountain stands when set, instead of under a player
		[SerializeField]
		private Vector3 debugTarget;
	}
}
