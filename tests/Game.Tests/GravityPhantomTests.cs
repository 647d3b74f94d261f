/*
 * Checks the Gravity and Phantom spells in scripted sessions of the Duel and SinglePlayer scenes,
 * reading the "[engine]" and "[print]" lines of the output. The second player sends no input, so
 * OtherCasts turns that player's head and casts a spell for it straight through the SpellManager.
 * This lets a test hit the caster or a held shield from the other side. Tests that need such a
 * cast, or a scene change such as an extra collider, call Play.Start and then run the script in
 * several Play.Continue steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fusion;
using Spells;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GravityPhantomTests
    {
        /// <summary>
        /// Lets 3.5 s pass, adds the second player and waits 0.2 s more.
        /// </summary>
        private const string Duel = "wait 3.5\njoin\nwait 0.2\n";
        /// <summary>
        /// Brings the right hand to (0, 1.2, 0.5) in rig space, world (0, 1.2, -4.5) for the
        /// caster, and presses grab there after 0.4 s.
        /// </summary>
        private const string Grab = "right 0 1.2 0.5 over 0.3\nwait 0.4\npress right/grab\nwait 0.2\n";

        /// <summary>The second player (who sends no input) turns its head that way and casts the spell of those runes.</summary>
        private static void OtherCasts(Quaternion headRotation, params string[] runes)
        {
            var manager = Object.FindObjectOfType<SpellManager>();
            // Reads SpellManager's private spellList field by reflection, so these tests depend on
            // that field's name.
            var list = (SpellList)typeof(SpellManager).GetField("spellList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            // The last of the active players is taken as the other player.
            PlayerRef other = manager.Runner.ActivePlayers.Last();
            // Set directly because this player has no script: identity faces +z, away from the
            // caster, and a yaw of 180 faces the caster.
            manager.Runner.GetPlayerObject(other).GetComponent<User.Player>().Head.rotation = headRotation;
            // GetSpell is given a set of runes, so the order in which they are passed does not
            // matter.
            manager.CastSpell(other, list.GetSpell(new HashSet<string>(runes)).SpellPrefab, null, Vector3.zero, Quaternion.identity);
        }

        [Fact]
        public void TheGravityProjectileSteersWhereTheHandPointsAndHurtsWhatItHits()
        {
            Play.Start("Duel");
            Play.Continue(Duel);
            // The other player's body has a second collider: both are entered at once, and hurt once.
            var body = Object.FindObjectsOfType<User.Character>().Single(c => c.transform.position.z > 0).gameObject.AddComponent<BoxCollider>();
            body.center = new Vector3(0, 0.9f, 0);
            body.size = new Vector3(0.4f, 1.8f, 0.4f);
            // After the cast, the hand yaws 20° one way for 0.5 s, then 20° the other way for 0.5
            // s, then points straight, with 2 s left for the projectile to arrive.
            string output = Play.Continue(Play.Draw("right", "Gravity").Replace("wait 0.2\n", "wait 0.1\n") + @"
print GravityProjectile(Clone)
right 0.3 1.3 0.4 0 20 0
wait 0.5
print GravityProjectile(Clone) GravityProjectile.Velocity.magnitude
print GravityProjectile(Clone)
right 0.3 1.3 0.4 0 -20 0
wait 0.5
right 0.3 1.3 0.4 0 0 0
wait 2");
            // The first print, right after the cast, is about 0.5 m before the head at z -5,
            // within 0.3 m.
            Assert.True(Play.Near(new Vector3(0, 1, -4.5f), Play.Positions(output, "GravityProjectile(Clone)")[0], 0.3f));
            // The speed stays 5 while the projectile turns.
            Assert.Equal("5", Play.Values(output, "GravityProjectile(Clone)", "GravityProjectile.Velocity.magnitude").Single());
            // After 0.5 s with the hand yawed 20°, the projectile is more than 0.5 m toward +x.
            Assert.True(Play.Positions(output, "GravityProjectile(Clone)")[1].x > 0.5f);
            // It hurts once, for 10, though both colliders are entered; no second change starts
            // from 90.
            Assert.Contains("[Player:1] Old: 100 New: 90", output);
            Assert.DoesNotContain("[Player:1] Old: 90", output);
            Assert.Contains("[engine] particle system played: GravityHitParticles", output);
            // The hit sound at volume 0.64 is the line just before the projectile's despawn.
            Assert.Matches(@"sound played: GravityHit volume 0.64 at .*\n\[engine\] despawned: GravityProjectile\(Clone\)", output);
        }

        [Fact]
        public void TheMeteorStrikesTheOtherPlayersGroundFromHighUp()
        {
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Strong", "Gravity") + @"
print HitMarker
wait 1.1
print Meteor(Clone)
wait 2.5
print Player(Clone)#2 Player.Health
print GravityMeteor(Clone)");
            // The marker lies 1 cm above the ground where the other player stands, at z 5.
            Assert.True(Play.Near(new Vector3(0, 0.01f, 5), Play.Positions(output, "HitMarker").Single()));
            // It falls at 45 degrees onto the marker: as far before it as above it.
            Vector3 meteor = Play.Positions(output, "Meteor(Clone)").Single();
            // On a 45° path the height above the marker equals the distance before it along z: a
            // meteor at y 9.01 would be at z -4.
            Assert.True(meteor.y > 8 && Mathf.Abs(meteor.y - 0.01f - (5 - meteor.z)) < 0.1f);
            // The meteor takes 30.
            Assert.Equal("70", Play.Values(output, "Player(Clone)#2", "Player.Health").Single());
            Assert.Contains("[engine] particle system played: MeteorImpact", output);
            Assert.Contains("[engine] despawned: Meteor(Clone)", output);
            Assert.Contains("[print] GravityMeteor(Clone)#1: not found", output);
        }

        [Fact]
        public void AShieldInTheMeteorsWayBlocksIt()
        {
            Play.Start("Duel");
            // The caster holds a Defensive Phantom shield low and forward, at (0, 0.6, 1.2) in rig
            // space, before the other player casts the meteor at the caster.
            Play.Continue(Duel + Play.Draw("right", "Defensive", "Phantom") + Grab + "right 0 0.6 1.2 over 0.3\nwait 0.4\n");
            OtherCasts(Quaternion.identity, "Gravity", "Strong");
            string output = Play.Continue("wait 4\nprint Player(Clone)#1 Player.Health\n");
            // The caster keeps full health, and both the shield and the meteor despawn.
            Assert.Equal("100", Play.Values(output, "Player(Clone)#1", "Player.Health").Single());
            Assert.Contains("[engine] despawned: PhantomShield(Clone)", output);
            Assert.Contains("[engine] despawned: Meteor(Clone)", output);
        }

        [Fact]
        public void TheGravityFieldDeflectsWhatIsInsideUntilItsLifetimeEnds()
        {
            // With the hand pitched 45°, the trigger places the gravity field. A gravity
            // projectile is then drawn with the hand level and printed 0.3 s apart.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Defensive", "Gravity") + @"
right 0.3 1.3 0.4 45 0 0
wait 0.3
press right/trigger
wait 0.1
release right/trigger
wait 1.8
right 0.3 1.3 0.4 0 0 0
" + Play.Draw("right", "Gravity").Replace("wait 0.2\n", "wait 0.1\n") + @"
print GravityProjectile(Clone)
wait 0.3
print GravityProjectile(Clone)
wait 1.5
print GravityField(Clone)");
            // The projectile, which flies level where the hand points, rises inside the field.
            Vector3[] projectile = Play.Positions(output, "GravityProjectile(Clone)");
            // Rising more than 0.5 m in 0.3 s shows the field's push.
            Assert.True(projectile[1].y > projectile[0].y + 0.5f);
            // The field ends within the last 1.5 s.
            Assert.Contains("[engine] despawned: GravityField(Clone)", output);
            Assert.Contains("[print] GravityField(Clone)#1: not found", output);
        }

        [Fact]
        public void APhantomIsGrabbedToFightAndDroppedItFallsForGood()
        {
            // The phantom is printed before the grab. The grab is released and pressed again 0.2 s
            // later, and cooldown and grab state are read 0.5 s after that.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Phantom") + "print PhantomWeapon(Clone)\n" + Grab + @"
print Player(Clone) RuneManager.MayDraw
release right/grab
wait 0.2
press right/grab
wait 0.5
print PhantomWeapon(Clone)
print Player(Clone) CooldownManager.CooldownTime
print PhantomWeapon(Clone) GrabbableObject.IsGrabbed()
wait 2");
            // The weapon appears at world (0, 1.2, -4.5), which is where the Grab pose brings the
            // hand.
            Assert.Contains("[print] PhantomWeapon(Clone)#1: position (0.00, 1.20, -4.50) rotation (0.00, 0.00, 0.00)", output);
            // No runes may be drawn while the weapon is held.
            Assert.Equal("False", Play.Values(output, "Player(Clone)", "RuneManager.MayDraw").Single());
            // Once dropped, it falls below 1 m despite the second grab press.
            Assert.True(Play.Positions(output, "PhantomWeapon(Clone)")[1].y < 1f);
            Assert.Equal("1", Play.Values(output, "Player(Clone)", "CooldownManager.CooldownTime").Single());
            // "Grab now" is logged exactly once, for the first grab only.
            Assert.Single(output.Split('\n'), l => l == "Grab now");
            Assert.Contains("Timed Despawn after 2s", output);
        }

        [Fact]
        public void AHeldPhantomHurtsTheOtherPlayerOnceAndGoesWhenItsOwnerIsHurt()
        {
            Play.Start("Duel");
            // Holding the stick forward for 5 s walks the caster, phantom in hand, to the other
            // player, whose health is read afterwards.
            string output = Play.Continue(Duel + Play.Draw("right", "Phantom") + Grab + "press left/stick 0 1\nwait 5\nrelease left/stick\nwait 0.5\nprint Player(Clone)#2 Player.Health\n");
            // A single hit of 20.
            Assert.Equal("80", Play.Values(output, "Player(Clone)#2", "Player.Health").Single());
            Assert.Contains("[engine] despawned: PhantomWeapon(Clone)", output);
            output = Play.Continue("wait 1.5\n" + Play.Draw("right", "Phantom") + Grab);
            OtherCasts(Quaternion.identity, "Dark", "Strong");
            // Substring keeps only what was written after the previous output, so the earlier
            // despawn line cannot satisfy the asserts below.
            output = Play.Continue("wait 2\n").Substring(output.Length);
            // The other player's Strong Dark spell takes 25 from the caster, and the held weapon
            // despawns because of it.
            Assert.Contains("[Player:0] Old: 100 New: 75", output);
            Assert.Contains("Health Changed Despawn Weapon now", output);
            Assert.Contains("[engine] despawned: PhantomWeapon(Clone)", output);
        }

        [Fact]
        public void EachSwordSwingSendsASliceThatHurtsTheFirstOtherPlayer()
        {
            // Three swings of 0.2 s with the sword held: to x 0.6, back to x -0.2, then to x 0.4.
            // Health is read after the first swing.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Strong", "Phantom") + Grab + @"
right 0.6 1.2 0.5 over 0.2
wait 0.5
print PhantomSwordSlice(Clone)
wait 1.5
print Player(Clone)#2 Player.Health
right -0.2 1.2 0.5 over 0.2
wait 0.5
right 0.4 1.2 0.5 over 0.2
wait 0.5");
            Vector3 slice = Play.Positions(output, "PhantomSwordSlice(Clone)").Single();
            // The first slice has moved past z -4 and lies right of centre, between x 0.2 and 0.5.
            Assert.True(slice.x > 0.2f && slice.x < 0.5f && slice.z > -4f);
            // The first slice takes 15.
            Assert.Equal("85", Play.Values(output, "Player(Clone)#2", "Player.Health").Single());
            // Each of the three swings spawns one slice.
            Assert.Equal(3, output.Split('\n').Count(l => l.StartsWith("[engine] spawned: PhantomSwordSlice(Clone)")));
            Assert.Contains("[engine] despawned: PhantomSword(Clone)", output);
        }

        [Fact]
        public void NoSwingIsReadWhileThePlayerMoves()
        {
            // The swing happens while the stick is held sideways, so the player is moving at the
            // same time.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Strong", "Phantom") + Grab + @"
press left/stick 1 0
right 0.6 1.2 0.5 over 0.2
wait 0.5
release left/stick
wait 0.5");
            // No slice is spawned, nor is one mentioned in any line.
            Assert.DoesNotContain("PhantomSwordSlice", output);
        }

        [Fact]
        public void TheShieldBlocksTheOtherPlayersSpellsAndLetsTheCastersPass()
        {
            Play.Start("Duel");
            // The shield is held low before the caster, at (0, 0.5, 0.8) in rig space.
            Play.Continue(Duel + Play.Draw("right", "Defensive", "Phantom") + Grab + "right 0 0.5 0.8 over 0.3\nwait 0.4\n");
            var manager = Object.FindObjectOfType<SpellManager>();
            // The caster's own Dark bolts are cast by rune set and must pass the shield for 0.5 s
            // without ending it.
            manager.CastSpell(manager.Runner.LocalPlayer, new HashSet<string> { "Dark" }, null);
            string output = Play.Continue("wait 0.5\n");
            Assert.DoesNotContain("despawned: PhantomShield", output);
            // The other player, turned to face the caster, casts Dark bolts at the shield.
            OtherCasts(Quaternion.Euler(0, 180, 0), "Dark");
            output = Play.Continue("wait 0.75\nprint PhantomShield(Clone)\nwait 0.5\nprint PhantomShield(Clone)\n");
            // A dark bolt keeps the shield for half a second, so more bolts of the volley are blocked.
            Assert.Matches(@"DarkHit volume 0.64 at \([-\d.]+, [-\d.]+, -4.\d\d\)\n\[engine\] despawned: DarkProjectile\(Clone\) \(input authority \[Player:1\]\)", output);
            // The shield is found 0.75 s after that cast and gone 0.5 s later; EndsWith makes the
            // "not found" print the last line.
            Assert.Single(Play.Positions(output, "PhantomShield(Clone)"));
            Assert.EndsWith("[print] PhantomShield(Clone)#1: not found\n", output);
        }

        [Fact]
        public void SpellsEndAtTheBorderOrAfterTheirTimeAndTheirParticlesLiveOn()
        {
            // Dark bolts are cast and their trail is printed 2.2 s later. A phantom is then drawn
            // and left ungrabbed, and it is printed 9.8 s and 10.1 s after that.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Dark") + "wait 2.2\nprint BoltTrail\n" + Play.Draw("right", "Phantom") +
                "wait 9.8\nprint PhantomWeapon(Clone)\nwait 0.3\nprint PhantomWeapon(Clone)\nprint BoltTrail\n");
            // A bolt that misses leaves the border (radius 25) and ends 5 ticks later, with its effect at the exit point.
            Assert.Matches(@"particle system played: BorderDespawnEffect\(Clone\)", output);
            // A sound at z from 25 to 26.99 lies just past the border's radius of 25.
            Assert.Matches(@"sound played: DarkHit volume 0.64 at \([-\d.]+, [-\d.]+, 2[56]\.\d\d\)", output);
            Assert.Single(Play.Positions(output, "BoltTrail"));
            // BoltTrail is printed twice: found after 2.2 s, and gone by the end.
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[print] BoltTrail#1")));
            Assert.Contains("[print] BoltTrail#1: not found", output);
            // Not grabbed, the phantom ends after its 10 s.
            Assert.Contains("Timed Despawn after 10s", output);
            Assert.Contains("[print] PhantomWeapon(Clone)#1: not found", output);
        }
    
        [Fact]
        public void AHeldPhantomOutlivesItsTime()
        {
            // The phantom is grabbed and held for 11 s, past its 10 s time.
            string output = Play.Run("SinglePlayer", "wait 3.5\n" + Play.Draw("right", "Phantom") + Grab + "wait 11\nprint PhantomWeapon(Clone)\n");
            Assert.DoesNotContain("Timed Despawn", output);
            // No timed despawn happens, and the weapon is still found at the end.
            Assert.Single(Play.Positions(output, "PhantomWeapon(Clone)"));
        }
    }
}
