/*
 * Drives locomotion and hand interaction through scripted controller input, and checks the printed
 * positions, flags and physics values. The cases are teleport aiming and its blocking rules, snap
 * turns, continuous movement along the head's heading, grabbing and throwing, and aimed spells.
 * One test calls the curve cast directly, with no script. Some tests start a scene and change it
 * between script steps by retagging the floor or adding colliders, to see how aiming reacts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;
using Xunit;

namespace Game.Tests
{
    public class MovementTests
    {
        /// <summary>
        /// Every script starts with this wait before any input.
        /// </summary>
        private const string Start = "wait 3.5\n";
        /// <summary>
        /// Poses the right controller with a -30 pitch, then holds the stick forward for 0.3
        /// seconds so a teleport arc and marker can form. It does not release, so each test chooses
        /// when to release.
        /// </summary>
        private const string AimAhead = "right 0.2 1.3 0.3 -30 0 0\nwait 0.2\npress right/stick 0 1\nwait 0.3\n";

        [Fact]
        public void TeleportShowsTheArcAndMarkerThenMovesThereWithItsEffectAndCooldown()
        {
            // Aims, prints the arc and marker, releases to teleport, and checks the cooldown. It
            // then pushes forward again to show that no new marker appears.
            string output = Play.Run("Duel", Start + AimAhead + @"
print RightHand LineRenderer.positionCount
print TeleportMarker(Clone)
release right/stick
wait 0.02
print Character
print Player(Clone) CooldownManager.IsCooldownActive
press right/stick 0 1
wait 0.3
print TeleportMarker(Clone)
release right/stick
wait 0.1");
            // The arc is drawn as a polyline of more than ten points.
            Assert.True(int.Parse(Play.Values(output, "RightHand", "LineRenderer.positionCount")[0]) > 10);
            Vector3 marker = Play.Positions(output, "TeleportMarker(Clone)").Single();
            // The marker lies on the floor, and z above -3 puts it more than 2 m ahead of the
            // start at z -5.
            Assert.True(Mathf.Abs(marker.y) < 0.01f && marker.z > -3f);
            // 0.02 seconds after release, the body already stands within 0.1 of the marker.
            Assert.True(Play.Near(marker, Play.Positions(output, "Character").Single(), 0.1f));
            Assert.Contains("[engine] particle system played: TeleportParticles(Clone)", output);
            Assert.Equal("True", Play.Values(output, "Player(Clone)", "CooldownManager.IsCooldownActive").Single());
            // While cooling down there is no aiming and no second teleport.
            Assert.Contains("[print] TeleportMarker(Clone)#1: not found", output);
            // Exactly one particle line: the second push and release while cooling down play
            // nothing.
            Assert.Single(output.Split('\n'), l => l.Contains("TeleportParticles"));
        }

        [Fact]
        public void TeleportNeedsTheTeleportLayerAndTheHeadsViewAndABlockedReleaseIsNotTriedAgain()
        {
            Play.Start("SinglePlayer");
            Play.Continue(Start);
            // The floor is found by name among the box colliders. Moving it to layer 0 takes it
            // out of the teleport layer.
            GameObject floor = Object.FindObjectsOfType<BoxCollider>().Single(c => c.name == "Floor").gameObject;
            floor.layer = 0;
            string offLayer = Play.Continue(AimAhead + "print TeleportMarker(Clone)\nrelease right/stick\nwait 0.1\n");
            Assert.Contains("[print] TeleportMarker(Clone)#1: not found", offLayer);
            // Restoring the ground layer brings the marker back. The stick stays held, so the
            // later release uses this aim.
            floor.layer = Arena.Scenes.GroundLayer;
            string aimed = Play.Continue(AimAhead + "print TeleportMarker(Clone)\n");
            Vector3 target = Play.Positions(aimed, "TeleportMarker(Clone)").Single();

            // A wall between the head and the target hides it: the release does not teleport.
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            // The wall stands halfway between the target and the head at (0, 1.7, -5), and its 3
            // by 3 face blocks the line of sight between them.
            wall.transform.position = (target + new Vector3(0, 1.7f, -5)) / 2;
            wall.size = new Vector3(3, 3, 0.2f);
            string blocked = Play.Continue("wait 0.1\nprint TeleportMarker(Clone)\nrelease right/stick\nwait 0.1\nprint Character\n");
            // Only the last marker line counts: once the wall exists, the marker is gone.
            Assert.EndsWith("[print] TeleportMarker(Clone)#1: not found", blocked.Split('\n').Where(l => l.Contains("Marker")).Last());
            // The body stays at its start, (0, 0, -5).
            Assert.True(Play.Near(new Vector3(0, 0, -5), Play.Positions(blocked, "Character").Last()));
            // Once the wall is gone, no teleport comes without a new release.
            Object.Destroy(wall.gameObject);
            // With no new release after the wall is removed, the body does not move, so the
            // blocked release was not kept and tried later.
            string cleared = Play.Continue("wait 0.1\nprint Character\n");
            Assert.True(Play.Near(new Vector3(0, 0, -5), Play.Positions(cleared, "Character").Last()));
        }

        [Fact]
        public void CurveCastFollowsTheArcToAHitOrGivesUpAtItsDistance()
        {
            Play.Start("SinglePlayer");
            // Casts from (0, 1, 0) forward under gravity against the ground layer only, with a
            // limit of 300.
            Assert.True(ExtPhysics.CurveCast(new Vector3(0, 1, 0), Vector3.forward, Physics.gravity, 20, out RaycastHit hit, 300,
                1 << Arena.Scenes.GroundLayer, out List<Vector3> points));
            Assert.Equal("Floor", hit.collider.name);
            // The arc lands on the floor's top, y close to 0, more than 1 m ahead.
            Assert.True(Mathf.Abs(hit.point.y) < 0.001f && hit.point.z > 1f);
            // The returned points start at the origin and trace the arc in more than twenty steps.
            Assert.True(points.Count > 20 && points[0] == new Vector3(0, 1, 0));
            // Layer 20 alone matches nothing here, so the cast misses and stops at its limit of 5.
            Assert.False(ExtPhysics.CurveCast(new Vector3(0, 1, 0), Vector3.forward, Physics.gravity, 20, out _, 5,
                1 << 20, out List<Vector3> missed));
            // Sums the distances between successive points: the traced path stays within 5, plus a
            // small tolerance.
            Assert.True(missed.Zip(missed.Skip(1), Vector3.Distance).Sum() <= 5.1f);
        }

        [Fact]
        public void SnapTurnTurnsTheRig45DegreesOncePerPush()
        {
            // The first push is held for 0.5 seconds and still turns only once, to 45. The second
            // push moves from (0.8, 0) to (0.3, 0.9) without a release and turns once, to 90.
            // Pushing left turns back to 45.
            string output = Play.Run("SinglePlayer", Start + @"
press right/stick 1 0.2
wait 0.5
print XRRig(Clone)
release right/stick
wait 0.1
press right/stick 0.8 0
wait 0.1
press right/stick 0.3 0.9
wait 0.1
release right/stick
wait 0.1
print XRRig(Clone)
press right/stick -1 0
wait 0.1
release right/stick
wait 0.1
print XRRig(Clone)");
            // Keeps only the rotation part of each rig print, so position changes do not matter.
            string[] turns = output.Split('\n').Where(l => l.StartsWith("[print] XRRig")).Select(l => l.Substring(l.IndexOf("rotation"))).ToArray();
            Assert.Equal(new[] { "rotation (0.00, 45.00, 0.00)", "rotation (0.00, 90.00, 0.00)", "rotation (0.00, 45.00, 0.00)" }, turns);
        }

        [Fact]
        public void TheLeftStickMovesThePlayerAlongTheHeadsHeading()
        {
            // The head is yawed 90 degrees, so a forward push on the left stick should move the
            // body along +x.
            string output = Play.Run("SinglePlayer", Start + @"
head 0 1.7 0 0 90 0
press left/stick 0 1
wait 1
print Player(Clone) ContinuousMovement.IsMoving
release left/stick
wait 0.5
print Player(Clone) ContinuousMovement.IsMoving
print Character");
            // Moving is true while held, and false 0.5 seconds after release.
            Assert.Equal(new[] { "True", "False" }, Play.Values(output, "Player(Clone)", "ContinuousMovement.IsMoving"));
            Vector3 body = Play.Positions(output, "Character").Single();
            // After 1 second the body has moved more than 1 m in x, while z stays within 0.05 of
            // its start at -5.
            Assert.True(body.x > 1f && Mathf.Abs(body.z + 5) < 0.05f);
        }

        [Fact]
        public void AHandGrabsWhileItsButtonIsHeldAndAThrowLeavesWithTheHandsVelocity()
        {
            // Drawing Defensive and Dark produces the grenade. The hand moves onto it, grabs it
            // and carries it, then moves from (0.3, 1.2, 0.5) to (0.3, 1.4, 1.2) in 0.2 seconds
            // before release. That is 3.5 m/s in z and 1 m/s in y.
            string output = Play.Run("Duel", Start + Play.Draw("right", "Defensive", "Dark") + @"
right 0 1.0 0.5 over 0.3
wait 0.4
press right/grab
wait 0.2
right 0.3 1.2 0.5 over 0.3
wait 0.4
print DarkSmokeGrenade(Clone)
print Visual(Clone)
print RightController
print DarkSmokeGrenade(Clone) NetworkObject.InputAuthority
print Wand#3 MeshRenderer.enabled
right 0.3 1.4 1.2 over 0.2
wait 0.2
release right/grab
wait 0.1
print DarkSmokeGrenade(Clone) Rigidbody.velocity
print Wand#3 MeshRenderer.enabled
print Visual(Clone)");
            Vector3 grenade = Play.Positions(output, "DarkSmokeGrenade(Clone)").Single();
            // The grenade and its local visual (under the rig's controller) follow the controller.
            Assert.True(Play.Near(Play.Positions(output, "RightController").Single(), grenade));
            Assert.True(Play.Near(grenade, Play.Positions(output, "Visual(Clone)").Single()));
            // The grabbing player holds input authority over the grenade.
            Assert.Equal("[Player:0]", Play.Values(output, "DarkSmokeGrenade(Clone)", "NetworkObject.InputAuthority").Single());
            // The wand is hidden while the hand holds the grenade and shown again after the throw.
            Assert.Equal(new[] { "False", "True" }, Play.Values(output, "Wand#3", "MeshRenderer.enabled"));
            Assert.Contains("[print] Visual(Clone)#1: not found", output);
            string velocity = Play.Values(output, "DarkSmokeGrenade(Clone)", "Rigidbody.velocity").Single();
            float[] v = velocity.Trim('(', ')').Split(", ").Select(float.Parse).ToArray();
            // The thrown velocity matches the hand's last motion: z above 3 and y above 0.5.
            Assert.True(v[2] > 3f && v[1] > 0.5f);

            // A hand that touched it at the grab and moved away while it was held cannot grab it after the drop.
            output = Play.Run("Duel", Start + Play.Draw("right", "Defensive", "Dark") + @"
left 0 1.0 0.5 over 0.3
right 0 1.0 0.5 over 0.3
wait 0.4
press right/grab
wait 0.2
left -0.6 1.3 0.3 over 0.3
wait 0.4
release right/grab
wait 0.2
press left/grab
wait 0.2");
            // Only the right hand's grab logs, so the left hand's stale touch does not count.
            Assert.Single(output.Split('\n'), l => l == "Grab now");
        }

        [Fact]
        public void AnAimFollowsTheHandAndItsTriggerCastsAtTheRaysEnd()
        {
            // Gravity with Defensive makes an aim that follows the right hand. The trigger spawns
            // the field where the ray ends and starts the cooldown, and drawing is allowed again
            // once the cooldown is over.
            string output = Play.Run("SinglePlayer", Start + Play.Draw("right", "Defensive", "Gravity") + @"
right 0.3 1.3 0.4 45 0 0
wait 0.3
print GravityFieldAim(Clone)
print RightController
print Ray MeshRenderer.enabled
print HitIndicator
print HitIndicator MeshRenderer.enabled
print Player(Clone) RuneManager.MayDraw
press right/trigger
wait 0.2
print GravityField(Clone)
release right/trigger
wait 0.1
print GravityFieldAim(Clone)
print Player(Clone) CooldownManager.IsCooldownActive
wait 2
print Player(Clone) RuneManager.MayDraw");
            Assert.True(Play.Near(Play.Positions(output, "RightController").Single(), Play.Positions(output, "GravityFieldAim(Clone)").Single()));
            // The ray from the hand pitched down 45 degrees reaches the floor 1.3 m ahead.
            Assert.True(Play.Near(new Vector3(0.3f, 0, -3.3f), Play.Positions(output, "HitIndicator").Single(), 0.05f));
            // The hit marker stays level whatever the angle of the ray.
            Assert.Contains("rotation (0.00, 0.00, 0.00)", output.Split('\n').Single(l => l.StartsWith("[print] HitIndicator#1: position")));
            Assert.Equal("True", Play.Values(output, "HitIndicator", "MeshRenderer.enabled").Single());
            Assert.Contains("[engine] spawned: GravityField(Clone) (input authority [Player:0])", output);
            // The aim object is removed once its spell is cast.
            Assert.Contains("[print] GravityFieldAim(Clone)#1: not found", output);
            Assert.Equal("True", Play.Values(output, "Player(Clone)", "CooldownManager.IsCooldownActive").Single());
            // Drawing is locked right after the cast and open again 2 seconds later.
            Assert.Equal(new[] { "False", "True" }, Play.Values(output, "Player(Clone)", "RuneManager.MayDraw"));
        }

        [Fact]
        public void TheAimsHitMarkerStaysLevelOnRaisedGround()
        {
            Play.Start("SinglePlayer");
            Play.Continue(Start + Play.Draw("right", "Defensive", "Gravity"));
            // The step's center is at y 0.25 and it is 0.5 tall, so its top is at 0.5. It spans x
            // -0.7 to 1.3 and z -4.5 to -2.5, which covers the point where the ray would hit the
            // floor.
            var step = new GameObject("Step") { layer = Arena.Scenes.GroundLayer }.AddComponent<BoxCollider>();
            step.transform.position = new Vector3(0.3f, 0.25f, -3.5f);
            step.size = new Vector3(2, 0.5f, 2);
            string output = Play.Continue("right 0.3 1.3 0.4 45 0 0\nwait 0.3\nprint HitIndicator\n");
            Vector3 marker = Play.Positions(output, "HitIndicator").Single();
            // The marker sits on the step's top at y 0.5 instead of on the floor.
            Assert.True(Mathf.Abs(marker.y - 0.5f) < 0.01f);
            Assert.Contains("rotation (0.00, 0.00, 0.00)", output.Split('\n').Single(l => l.StartsWith("[print] HitIndicator#1: position")));
        }
    }
}
