/*
 * Runs scenes through Play.Run with a script of waits, device poses and print commands, then
 * checks the printed output. The checks cover three things: the local player spawns with input
 * authority, the spawn box counts down while the head is locked, and a round that ends at zero
 * health puts both players back in their boxes. Each test reads its values back from that one
 * output text by object name, with suffixes like #1 and #2 used where the Duel scene has two of an
 * object.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("SinglePlayer")]
        [InlineData("Duel")]
        public void TheLocalPlayerSpawnsAndTheDevicesPosesReachHeadHandsBodyAndRig(string scene)
        {
            // Waiting 3.5 seconds lets the three-second countdown checked below run out before any
            // pose is set, so the head is free to follow the device.
            string output = Play.Run(scene, @"
wait 3.5
head 0.3 1.7 0.4 0 90 0
right 0.5 1.2 0.6 0 90 0
wait 2
print Head
print RightHand
print Character
print Camera");
            Assert.Contains("[engine] spawned: Player(Clone) (input authority [Player:0])", output);
            Vector3 head = Play.Positions(output, "Head").Single(), hand = Play.Positions(output, "RightHand").Single();
            Vector3 body = Play.Positions(output, "Character").Single(), camera = Play.Positions(output, "Camera").Single();
            // The networked head and hand are where the device put them, in the rig's space.
            Assert.True(Play.Near(camera, head));
            // Worked: right pose minus head pose is (0.5 - 0.3, 1.2 - 1.7, 0.6 - 0.4) = (0.2,
            // -0.5, 0.2), so the device's relative offset must survive unchanged.
            Assert.True(Play.Near(new Vector3(0.2f, -0.5f, 0.2f), hand - head));
            // The body has followed the head, and the rig has followed the body, from the box at z = -5.
            Assert.True(Vector2.Distance(new Vector2(head.x, head.z), new Vector2(body.x, body.z)) <= 0.31f);
            Assert.True(body.z > -5f && body.x > 0f);
        }

        [Fact]
        public void TheSpawnBoxCountsDownWhileTheHeadIsLocked()
        {
            // Prints land at 0.1, 1.1, 2.1 and 3.2 seconds, one per countdown value; by the last
            // one three seconds have passed, so the text is empty and the lock is off.
            string output = Play.Run("Duel", @"
wait 0.1
print SpawnBox TextMeshPro.text
print Player(Clone) Player.HeadLocked
head 1 1.7 1
wait 1
print SpawnBox TextMeshPro.text
print Head
wait 1
print SpawnBox TextMeshPro.text
wait 1.1
print SpawnBox TextMeshPro.text
print Player(Clone) Player.HeadLocked
head 1 1.7 1.6 over 1
wait 1.5
print Head");
            Assert.Equal(new[] { "00:03", "00:02", "00:01", "" }, Play.Values(output, "SpawnBox", "TextMeshPro.text"));
            Assert.Equal(new[] { "True", "False" }, Play.Values(output, "Player(Clone)", "Player.HeadLocked"));
            Vector3[] heads = Play.Positions(output, "Head");
            // Locked, the head stays above the box however the headset moves; free, it follows the device.
            Assert.True(Play.Near(new Vector3(0, 1.7f, -5), heads[0]));
            // The device moves from z 1 to z 1.6, and the head lands at -5 + 0.6 = -4.4: once
            // free, it follows the device's movement from the box, not its absolute position.
            Assert.True(Play.Near(new Vector3(0, 1.7f, -4.4f), heads[1]));
        }
    
        [Fact]
        public void WhenAPlayersHealthFallsToZeroTheRoundEndsAndStartsAgainInTheBoxes()
        {
            // Each fountain is a right-hand Draw followed by two seconds; four of them run after a
            // second player joins.
            string fountain = Play.Draw("right", "Strong", "Dark") + "wait 2\n";
            string output = Play.Run("Duel", "wait 3.5\njoin\nwait 0.2\n" + string.Concat(Enumerable.Repeat(fountain, 4)) + @"
print SpawnBox#1 TextMeshPro.text
print SpawnBox#2 TextMeshPro.text
print Player(Clone)#2 Player.HeadLocked
wait 3
print SpawnBox#1 TextMeshPro.text
print Player(Clone)#1 Player.Health
print Player(Clone)#2 Player.Health
print Player(Clone)#1 CooldownManager.IsCooldownActive
print Player(Clone)#1 CooldownManager.CooldownTime
print Character#1
print Character#2");
            Assert.Contains("[Player:1] Old: 25 New: 0", output);
            // The first value is read before the three-second wait and the second after it, so the
            // result text gives way to a new countdown.
            Assert.Equal(new[] { "You won", "00:03" }, Play.Values(output, "SpawnBox#1", "TextMeshPro.text"));
            Assert.Equal("You lost", Play.Values(output, "SpawnBox#2", "TextMeshPro.text").Single());
            Assert.Equal("True", Play.Values(output, "Player(Clone)#2", "Player.HeadLocked").Single());
            Assert.Equal("100", Play.Values(output, "Player(Clone)#1", "Player.Health").Single());
            Assert.Equal("100", Play.Values(output, "Player(Clone)#2", "Player.Health").Single());
            // Reset, not run out: a cooldown that ends keeps its time.
            Assert.Equal("False", Play.Values(output, "Player(Clone)#1", "CooldownManager.IsCooldownActive").Single());
            Assert.Equal("0", Play.Values(output, "Player(Clone)#1", "CooldownManager.CooldownTime").Single());
            Assert.True(Play.Near(new Vector3(0, 0, -5), Play.Positions(output, "Character#1").Single()));
            Assert.True(Play.Near(new Vector3(0, 0, 5), Play.Positions(output, "Character#2").Single()));
        }
    }
}
