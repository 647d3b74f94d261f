using UnityEngine;

namespace Spells.Gravity
{
	public partial class GravityMeteor
	{
		/// <summary>
		/// Where the meteor strikes when set, instead of under a player.
		/// </summary>
		[SerializeField] private Vector3 debugTarget;
	}
}
