/*
 * Checks the Dark and Light spells by playing the Duel and SinglePlayer scenes from device scripts
 * and reading what the run writes: "[engine]" lines for spawns, particle systems and sounds, and
 * "[print]" lines for positions and member values. Play.Run starts a scene and runs a script,
 * Play.Start only loads one, and Play.Continue runs more of the same session. The asserts show
 * that the returned text holds everything written since the start, so counts and value lists also
 * cover earlier steps. Poses are in rig space: the hand pose 0.1 1.3 0.4 is logged at world (0.10,
 * 1.30, -4.60), so the caster's rig stands at z -5.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DarkLightTests
    {
        /// <summary>
        /// Lets 3.5 s pass, adds the second player with the join command and waits 0.2 s more
        /// before any runes are drawn.
        /// </summary>
        private const string Duel = "wait 3.5\njoin\nwait 0.2\n";
        // Grabs what stands in front of the head and throws it 4 m ahead.
        private const string Throw = "right 0 1.0 0.5 over 0.3\nwait 0.4\npress right/grab\nwait 0.2\nright 0 1.2 0.9 over 0.2\nwait 0.2\nrelease right/grab\n";

        /// <summary>
        /// Counts the lines that begin with the given text, so a prefix such as "[engine] spawned:
        /// DarkProjectile(Clone)" counts every spawn, whatever follows on the line.
        /// </summary>
        private static int Count(string output, string line) => output.Split('\n').Count(l => l.StartsWith(line));

        /// <summary>
        /// Collects the first player's flash durations in log order: "Flash Player [Player:0] for
        /// 2.5s" gives 2.5, and a flash of [Player:1] is not matched.
        /// </summary>
        private static float[] Flashes(string output) => Regex.Matches(output, @"Flash Player \[Player:0\] for ([\d.]+)s")
            .Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void DarkBoltsFlyFromBeforeTheHeadAndHurtOnlyTheOtherPlayer()
        {
            // Every "wait 0.2" of the drawn runes becomes "wait 0.1". The spell is printed right
            // after the cast, and both players' health is printed 2.5 s later.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Dark").Replace("wait 0.2\n", "wait 0.1\n") +
                "print DarkProjectilesSpell(Clone)\nwait 2.5\nprint Player(Clone)#1 Player.Health\nprint Player(Clone)#2 Player.Health");
            // The head stands at world z -5, so the spell stands 0.5 m before it at 1 m height,
            // within 5 cm.
            Assert.True(Play.Near(new Vector3(0, 1, -4.5f), Play.Positions(output, "DarkProjectilesSpell(Clone)").Single(), 0.05f));
            Assert.Equal(7, Count(output, "[engine] spawned: DarkProjectile(Clone)"));
            Assert.Equal("100", Play.Values(output, "Player(Clone)#1", "Player.Health").Single());
            float health = float.Parse(Play.Values(output, "Player(Clone)#2", "Player.Health").Single());
            // The caster keeps 100. The other player's loss only has to be a positive multiple of
            // 5, so the assert holds however many of the seven bolts hit.
            Assert.True(health < 100 && health % 5 == 0);
            // Each of the seven bolts ends with one hit particle system and one DarkHit sound.
            Assert.Equal(7, Count(output, "[engine] particle system played: DarkHitParticles(Clone)"));
            Assert.Equal(7, Count(output, "[engine] sound played: DarkHit"));
            Assert.Contains("[engine] despawned: DarkProjectilesSpell(Clone)", output);
            // Turned away (yaw 180), the same V is drawn before the head, mirrored in the world: the bolts fly off behind.
            output = Play.Continue("head 0 1.6 0 0 180 0\nwait 0.2\n" + Play.Draw("right", "Dark").Replace("right 0.", "right -0.").Replace(" 0.4", " -0.4") +
                "wait 2.5\nprint Player(Clone)#2 Player.Health");
            // The output still holds the first volley, so 14 spawns means seven new bolts.
            Assert.Equal(14, Count(output, "[engine] spawned: DarkProjectile(Clone)"));
            string[] healths = Play.Values(output, "Player(Clone)#2", "Player.Health");
            // The first entry was printed after the first volley and the second after this one.
            // Equal values mean no bolt of the second volley hit.
            Assert.Equal(healths[0], healths[1]);
        }

        [Fact]
        public void TheFountainStandsUnderTheOtherPlayerAndHurtsOnceAfterItsDelay()
        {
            // Strong and Dark runes give the fountain. Health is read at the cast, 1.5 s later and
            // 2.5 s later, and the fountain is printed again at the end.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Strong", "Dark") + @"
print DarkFountain(Clone)
print Player(Clone)#2 Player.Health
wait 1.5
print Player(Clone)#2 Player.Health
wait 1
print Player(Clone)#2 Player.Health
print DarkFountain(Clone)");
            // The other player stands at z 5, and the fountain lies 1 cm above the ground under
            // it.
            Assert.True(Play.Near(new Vector3(0, 0.01f, 5), Play.Positions(output, "DarkFountain(Clone)").First()));
            // One loss of 25 within 1.5 s and none in the next second: it hurts once, after a
            // delay shorter than 1.5 s.
            Assert.Equal(new[] { "100", "75", "75" }, Play.Values(output, "Player(Clone)#2", "Player.Health"));
            Assert.Contains("[print] DarkFountain(Clone)#1: not found", output);
        }

        [Fact]
        public void AloneTheFountainStandsAtTheOriginAndHurtsEveryoneInside()
        {
            // Holding the stick forward for 2.5 s walks the lone player. The asserts show that the
            // player then stands inside a fountain placed at the origin.
            string output = Play.Run("SinglePlayer", "wait 3.5\npress left/stick 0 1\nwait 2.5\nrelease left/stick\nwait 0.5\n" +
                Play.Draw("right", "Strong", "Dark") + "print DarkFountain(Clone)\nwait 2\nprint Player(Clone) Player.Health");
            Assert.True(Play.Near(new Vector3(0, 0.01f, 0), Play.Positions(output, "DarkFountain(Clone)").Single()));
            // The same single loss of 25 as in the duel.
            Assert.Equal("75", Play.Values(output, "Player(Clone)", "Player.Health").Single());
        }

        [Fact]
        public void TheSmokeGrenadesFuseStartsOnTheDropAndItsSmokeStaysForItsTime()
        {
            // The grenade is held 3 s before Throw releases it. The two prints come 1.5 s and 2.1
            // s after the release, on either side of the 2 s fuse, and the last 5 s let the smoke
            // end.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Defensive", "Dark") + "print DarkSmokeGrenade(Clone)\nwait 3\n" +
                Throw + "wait 1.5\nprint DarkSmokeGrenade(Clone) DarkSmokeGrenade.SmokeTimer.IsRunning\nwait 0.6\nprint DarkSmokeGrenade(Clone) DarkSmokeGrenade.SmokeTimer.IsRunning\nwait 5");
            // Like the dark spell, it appears 0.5 m before the head at z -5.
            Assert.True(Play.Near(new Vector3(0, 1, -4.5f), Play.Positions(output, "DarkSmokeGrenade(Clone)").Single()));
            // Not by the time it was held (3 s), but 2 s after the drop.
            Assert.Equal(new[] { "False", "True" }, Play.Values(output, "DarkSmokeGrenade(Clone)", "DarkSmokeGrenade.SmokeTimer.IsRunning"));
            Assert.Contains("[engine] particle system played: SmokeParticles", output);
            Assert.Contains("[engine] sound played: SmokeExplosion", output);
            Assert.Contains("[engine] sound played: GrenadeCollision", output);
            Assert.Contains("[engine] despawned: DarkSmokeGrenade(Clone)", output);
        }

        [Fact]
        public void TheLightBeamReachesTheBorderHurtsTheOtherPlayerOnceAndFades()
        {
            // The hand points straight ahead, the trigger fires the beam, and the visual's
            // material is printed 0.1 s and 0.6 s after the press.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Light") + @"
right 0.1 1.3 0.4 0 0 0
wait 0.3
press right/trigger
wait 0.1
print Beam
print BeamVisual MeshRenderer.material
wait 0.5
print BeamVisual MeshRenderer.material
release right/trigger
wait 1
print LightBeamSpell(Clone)
print Player(Clone)#2 Player.Health");
            // From the hand at z -4.6 to the border sphere (radius 25) is 29.6 m; the beam's middle is half way.
            Assert.True(Play.Near(new Vector3(0.1f, 1.3f, 10.2f), Play.Positions(output, "Beam").Single(), 0.1f));
            // The other player loses 20 once, though the beam stays on for 0.6 s.
            Assert.Equal("80", Play.Values(output, "Player(Clone)#2", "Player.Health").Single());
            // The _Fade value is taken from the printed material, whose text lists each property
            // by its name.
            float[] fade = Play.Values(output, "BeamVisual", "MeshRenderer.material")
                .Select(m => float.Parse(Regex.Match(m, @"_Fade ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            // Bright at first (above 0.8), and below half 0.5 s later.
            Assert.True(fade[0] > 0.8f && fade[1] < 0.5f);
            // The logged volume is clamped to 0..1 and shown with two decimals, at the hand's
            // world point.
            Assert.Contains("[engine] sound played: LightBeam volume 0.64 at (0.10, 1.30, -4.60)", output);
            Assert.Contains("[print] LightBeamSpell(Clone)#1: not found", output);

            // A wall 19.5 m ahead, past half the way to the border, halves the beam's reach instead.
            Play.Start("Duel");
            // Play.Start loads the scene anew without a script, so the wall is in place before the
            // Duel script adds the other player.
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0, 1.5f, 15);
            wall.size = new Vector3(5, 5, 0.2f);
            string walled = Play.Continue(Duel + Play.Draw("right", "Light") + "right 0.1 1.3 0.4 0 0 0\nwait 0.3\npress right/trigger\nwait 0.1\nprint Beam\n");
            // A middle at z 5.2 is 9.8 m from the hand, so the beam reaches 19.6 m instead of 29.6
            // m.
            Assert.True(Play.Near(new Vector3(0.1f, 1.3f, 5.2f), Play.Positions(walled, "Beam").Single(), 0.1f));
        }

        [Fact]
        public void TheFlashBangFlashesWhoFacesItAndTheTinnitusPlays()
        {
            // The caster throws the flash bang, and exposure is read 2.3 s, 3.8 s and 5.3 s after
            // the throw ends.
            string output = Play.Run("Duel", Duel + Play.Draw("right", "Strong", "Light") + Throw + @"
wait 2.3
print Player(Clone) Flashable._colorAdjustments.postExposure
wait 1.5
print Player(Clone) Flashable._colorAdjustments.postExposure
wait 1.5
print Player(Clone) Flashable._colorAdjustments.postExposure");
            // Only the caster faces it: the other player looks away, along +z.
            Assert.Single(Flashes(output));
            Assert.DoesNotContain("Flash Player [Player:1]", output);
            float[] exposure = Play.Values(output, "Player(Clone)", "Flashable._colorAdjustments.postExposure").Select(float.Parse).ToArray();
            // Above 3.5 soon after, lower 1.5 s later, and exactly 0 after 3 s: the flash has worn
            // off.
            Assert.True(exposure[0] > 3.5f && exposure[1] < exposure[0] && exposure[2] == 0);
            // The tinnitus sound is logged with a volume below 1.
            Assert.Matches(@"\[engine\] sound played: Tinnitus volume 0\.\d+", output);
            Assert.Contains("[engine] despawned: LightFlashBang(Clone)", output);
        }

        [Fact]
        public void AFlashNeedsAClearViewAndLastsLongerTheMoreDirectlyItIsSeen()
        {
            // Each cast throws a flash bang, turns the head to the given yaw 0.5 s after the
            // release, waits 2 s for the flash and then faces forward again.
            string Cast(string look) => Play.Draw("right", "Strong", "Light") + Throw + "wait 0.5\n" + look + "wait 2\nhead 0 1.7 0 0 0 0\nwait 0.2\n";
            Play.Start("SinglePlayer");
            // Four throws in one session: facing straight, at yaw 25, at yaw 180, and a last one
            // whose flash will have a wall in the way.
            Play.Continue("wait 3.5\n" + Cast("") + Cast("head 0 1.7 0 0 25 0\n") + Cast("head 0 1.7 0 0 180 0\n") +
                Play.Draw("right", "Strong", "Light") + Throw + "wait 0.5\n");
            // A wall between the grenade, lying 4 m ahead, and the head.
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0, 1, -3);
            wall.size = new Vector3(2, 2, 0.1f);
            // The output holds all four throws. Only the straight one and the 25° one flash; the
            // turned-away throw and the walled one give none.
            string output = Play.Continue("wait 2\n");
            float[] flashes = Flashes(output);
            Assert.Equal(2, flashes.Length);
            // The direct flash lasts over 2.3 s, and the one seen at 25° lasts at least 0.3 s
            // less.
            Assert.True(flashes[0] > 2.3f && flashes[1] < flashes[0] - 0.3f);
            // All four grenades despawn, whether they flashed or not.
            Assert.Equal(4, Count(output, "[engine] despawned: LightFlashBang(Clone)"));
        }

        [Fact]
        public void TheHealingFieldHealsWhoIsInsideOnceASecondUpToMaxHealth()
        {
            // The fountain first brings the player to 75. Two seconds later the healing field is
            // drawn, and health is then read once a second.
            string output = Play.Run("SinglePlayer", "wait 3.5\npress left/stick 0 1\nwait 2.5\nrelease left/stick\nwait 0.5\n" +
                Play.Draw("right", "Strong", "Dark") + "wait 2\n" + Play.Draw("right", "Defensive", "Light") + @"
wait 0.9
print Player(Clone) Player.Health
wait 1
print Player(Clone) Player.Health
wait 1
print Player(Clone) Player.Health
wait 3
print LightHealingField(Clone)");
            // Each tick adds 10: 75 to 85 to 95, and then 100 rather than 105.
            Assert.Equal(new[] { "85", "95", "100" }, Play.Values(output, "Player(Clone)", "Player.Health"));
            // A tick at full health still logs a change, with old and new equal.
            Assert.Contains("[Player:0] Old: 100 New: 100", output);
            // The field is gone 5.9 s after its runes were drawn.
            Assert.Contains("[print] LightHealingField(Clone)#1: not found", output);
        }
    }
}
