/*
 * Networked link to a GravityMeteor that can be set from outside but read only inside the class.
 */
using Fusion;

namespace Spells.Gravity
{
	public partial class GravityMeteorHit
	{
		[Networked] public GravityMeteor GravityMeteor { private get; set; }
	}
}
