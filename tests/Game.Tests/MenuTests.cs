/*
 * Plays the SinglePlayer and Duel scenes from text scripts through Play and checks what the
 * scripts print back. The scripts wait, pose a controller or the head, press and release named
 * inputs, and print an object or one of its members. Play.Values then pulls the printed values for
 * one object and member, in print order. Some tests start a scene and continue it in steps, so
 * they can reach into live objects between steps: reading private fields by reflection, adding a
 * cursor, or changing a mixer. Each script begins with the same wait, and clicks reuse one fixed
 * pose-and-trigger sequence.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using Cursor = Xr.Gui.Cursor;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Every script opens with this wait, so its first command comes 3.5 seconds into the
        /// scene.
        /// </summary>
        private const string Start = "wait 3.5\n";

        /// <summary>
        /// Places the right controller at the given x and y, at z 0.3 with no rotation, then
        /// presses and releases the trigger. A 0.1 second wait comes after each step, so the next
        /// command starts once the click is handled.
        /// </summary>
        private static string Click(string x, string y) => $"right {x} {y} 0.3 0 0 0\nwait 0.1\npress right/trigger\nwait 0.1\nrelease right/trigger\nwait 0.1\n";

        [Fact]
        public void ACursorPointsAtGuiWithinReachAndClicksTheButtonItPointsAt()
        {
            // The first pose pitches the controller by -60, and its trigger press changes nothing.
            // The following Click from the same spot, held level, turns the line on and moves the
            // volume one step.
            string output = Play.Run("SinglePlayer", Start + @"
right 0.6 1.6 0.3 -60 0 0
wait 0.1
print RightController LineRenderer.enabled
press right/trigger
wait 0.1
release right/trigger
wait 0.1
print AudioMenu TextMeshPro.text
" + Click("0.6", "1.6") + "print RightController LineRenderer.enabled\nprint AudioMenu TextMeshPro.text\n");
            // The line renderer shows only while the cursor points at GUI within reach: off for
            // the pitched pose, on for the level one.
            Assert.Equal(new[] { "False", "True" }, Play.Values(output, "RightController", "LineRenderer.enabled"));
            // A single click raises the shown volume by 5%, from 80% to 85%.
            Assert.Equal(new[] { "80%", "85%" }, Play.Values(output, "AudioMenu", "TextMeshPro.text"));
        }

        [Fact]
        public void APressReachesEachHandlerOnceAndNoneOfAGoneButtonOrFromAGoneCursor()
        {
            // Loaded again, the scene's cursors hold no handler of the last one's destroyed buttons.
            Play.Run("SinglePlayer", Start);
            // The previous Run already loaded the scene once, so this start loads it a second
            // time.
            Play.Start("SinglePlayer");
            Play.Continue(Start + "right 0.6 1.6 0.3 0 0 0\nwait 0.1\n");
            Cursor right = Object.FindObjectsOfType<Cursor>().Single(c => c.name == "RightController");
            // OnTriggered is private, so it is read by reflection as a delegate to list its
            // subscribers.
            var handlers = (System.Delegate)typeof(Cursor).GetField("OnTriggered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(right);
            // A destroyed UnityEngine.Object compares equal to null, so this finds any handler
            // that still targets a destroyed button.
            Assert.DoesNotContain(handlers.GetInvocationList(), h => h.Target is Object target && target == null);

            // A handler subscribed before a new cursor's Start reaches it once a press.
            var added = new GameObject("AddedCursor");
            // The added cursor copies the right controller's pose, so it points at the same GUI as
            // that controller.
            added.transform.position = right.transform.position;
            added.transform.rotation = right.transform.rotation;
            // The LineRenderer is added before the Cursor component, so it is already there when
            // the cursor uses it.
            added.AddComponent<LineRenderer>();
            // Set is given the GUI layer and the right trigger action by field name, so this
            // cursor answers the same trigger as the right controller.
            Cursor cursor = added.AddComponent<Cursor>().Set("guiLayer", Arena.Scenes.GuiLayer)
                .Set("activationInputAction", new InputActionProperty(Arena.Scenes.Actions["right/trigger"]));
            int presses = 0;
            // The handler is subscribed in the same step as AddComponent, before the new cursor's
            // Start has run. It counts only presses sent by that cursor, so the right controller's
            // own presses are ignored.
            Cursor.SubscribeOnTriggeredToAllCursors((sender, _) => presses += sender == cursor ? 1 : 0);
            const string press = "wait 0.1\npress right/trigger\nwait 0.1\nrelease right/trigger\nwait 0.1\n";
            // One press and release, with waits around it, must raise the count by exactly one.
            Play.Continue(press);
            Assert.Equal(1, presses);
            // Once destroyed, it takes no more presses.
            Object.Destroy(added);
            // The same press after Destroy leaves the count at one.
            Play.Continue(press);
            Assert.Equal(1, presses);
        }

        [Fact]
        public void TheQuitMenuOpensBeforeTheHeadAndItsButtonsCloseItOrLeaveTheDuel()
        {
            // The first menu press opens the quit menu, and a second press closes it again. A
            // click at x -0.2 hits No. A click at x 0.2 hits Yes: in the Duel it loads
            // SinglePlayer, and the wait lets that load finish before the menu opens again and Yes
            // quits.
            string output = Play.Run("Duel", Start + @"
press menu
wait 0.1
release menu
print QuitMenu
print RightController Cursor.IsActive
press menu
wait 0.1
release menu
print YesButton
print RightController Cursor.IsActive
press menu
wait 0.1
release menu
" + Click("-0.2", "1.7") + "print YesButton\npress menu\nwait 0.1\nrelease menu\n" + Click("0.2", "1.7") + "wait 0.5\n" +
                "press menu\nwait 0.1\nrelease menu\n" + Click("0.2", "1.7") + "wait 1\n");
            // The player stands at z -5, so the menu sits 1 m in front of the head at the same
            // height, turned 180 degrees to face it.
            Assert.Contains("[print] QuitMenu#1: position (0.00, 1.70, -4.00) rotation (0.00, 180.00, 0.00)", output);
            // In the Duel no other buttons exist, so closing the quit menu also switches the
            // cursor off.
            Assert.Equal(new[] { "True", "False" }, Play.Values(output, "RightController", "Cursor.IsActive"));
            // YesButton is missing twice: after the menu press that closes the menu, and after No.
            Assert.Equal(2, output.Split('\n').Count(l => l == "[print] YesButton#1: not found"));
            Assert.Contains("NoQuit button triggered.", output);
            // Yes in the Duel goes to SinglePlayer; there it quits.
            Assert.Contains("[engine] scene loaded: SinglePlayer", output);
            Assert.EndsWith("[engine] Application.Quit\n", output);
        }

        [Fact]
        public void WhileOtherButtonsExistClosingTheQuitMenuLeavesTheCursorsOn()
        {
            // SinglePlayer keeps other menus, so after the quit menu opens and closes the cursor
            // must still be active.
            string output = Play.Run("SinglePlayer", Start + "press menu\nwait 0.1\nrelease menu\npress menu\nwait 0.1\nrelease menu\nprint RightController Cursor.IsActive\n");
            Assert.Equal("True", Play.Values(output, "RightController", "Cursor.IsActive").Single());
        }

        [Fact]
        public void TheMainMenuQuitsAndOpensItsUrl()
        {
            // The lower button at x -0.6 opens the URL. The upper one quits, and the final wait
            // gives the quit time to be logged last.
            string output = Play.Run("SinglePlayer", Start + Click("-0.6", "1.4") + Click("-0.6", "1.6") + "wait 1\n");
            Assert.Contains("[engine] Application.OpenURL https://example.org/arena", output);
            Assert.EndsWith("Quit Game\n[engine] Application.Quit\n", output);
        }

        [Fact]
        public void TheAudioMenuChangesSavesAndShowsTheMasterVolume()
        {
            Play.Start("SinglePlayer");
            // Four clicks on the lower audio button lower the volume by 5% each: 80% down to 60%.
            string output = Play.Continue(Start + string.Concat(Enumerable.Repeat(Click("0.6", "1.4"), 4)) + "print AudioMenu TextMeshPro.text\n");
            Assert.Equal("60%", Play.Values(output, "AudioMenu", "TextMeshPro.text").Single());
            // The mixer list is private, so reflection reaches the first mixer to set MasterVolume
            // directly.
            var mixers = typeof(Xr.Gui.AudioMenu).GetField("audioMixers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            ((System.Collections.Generic.List<AudioMixer>)mixers.GetValue(Object.FindObjectOfType<Xr.Gui.AudioMenu>()))[0].SetFloat("MasterVolume", 10);
            // After 0.6 seconds the menu shows the mixer's new value, 90% for 10. So it reads the
            // mixer rather than only its own clicks.
            output = Play.Continue("wait 0.6\nprint AudioMenu TextMeshPro.text\n");
            Assert.Equal("90%", Play.Values(output, "AudioMenu", "TextMeshPro.text").Last());
            // Reload reads the saved prefs back. They keep -20, the value saved at 60%, and not
            // the 10 set directly on the mixer.
            PlayerPrefs.Reload();
            Assert.Equal(-20f, PlayerPrefs.GetFloat("Master"));
            // A fresh start shows 60% again, restored from the saved value.
            Arena.Program.Start("SinglePlayer");
            output = Play.Continue("wait 0.1\nprint AudioMenu TextMeshPro.text\n");
            Assert.Equal("60%", Play.Values(output, "AudioMenu", "TextMeshPro.text").Last());
        }

        [Fact]
        public void TheVolumeStaysWithinTheMixersRange()
        {
            // Five raising clicks from 80% would reach 105%, but the value stops at 100%.
            // Twenty-one lowering clicks from there would reach -5%, but it stops at 0%.
            string output = Play.Run("SinglePlayer", Start + string.Concat(Enumerable.Repeat(Click("0.6", "1.6"), 5)) +
                "print AudioMenu TextMeshPro.text\n" + string.Concat(Enumerable.Repeat(Click("0.6", "1.4"), 21)) + "print AudioMenu TextMeshPro.text\n");
            Assert.Equal(new[] { "100%", "0%" }, Play.Values(output, "AudioMenu", "TextMeshPro.text"));
        }

        [Fact]
        public void BarsShowHealthAndCooldownAndAHitIsSeenAndHeard()
        {
            // The join adds the second player, so the right-hand spell drawn next hits that
            // player.
            Play.Start("Duel");
            string output = Play.Continue("wait 3.5\njoin\nwait 0.2\n" + Play.Draw("right", "Strong", "Dark") + @"
wait 0.1
print CooldownBar MeshRenderer.enabled
print CooldownBar Transform.localScale
wait 1.5
print LifeBar#2 Transform.localScale
print LifeBar#2 MeshRenderer.material
print EnemyLifeBar Transform.localScale
print LifeBar#1 Transform.localScale
print Player(Clone)#2 Volume.weight
wait 1
print CooldownBar MeshRenderer.enabled
");
            // The cooldown bar shows just after the cast and hides again within 2.5 seconds.
            Assert.Equal(new[] { "True", "False" }, Play.Values(output, "CooldownBar", "MeshRenderer.enabled"));
            // Reads the x of the printed scale vector: the bar is already shrinking below full
            // width.
            Assert.True(float.Parse(Play.Values(output, "CooldownBar", "Transform.localScale")[0].Split(',')[0].Trim('(')) < 1f);
            // After the hit the other player keeps 0.75 of its health, and its bar is scaled to
            // 0.75 in x.
            Assert.Equal(new[] { "(0.75, 1.00, 1.00)" }, Play.Values(output, "LifeBar#2", "Transform.localScale"));
            // The bar's color tracks health: red is 1 - 0.75 = 0.25 and green is 0.75.
            Assert.StartsWith("color RGBA(0.250, 0.750, 0.000, 1.000)", Play.Values(output, "LifeBar#2", "MeshRenderer.material")[0]);
            // Our view of the enemy shows the same 0.75, while our own bar stays full.
            Assert.Equal("(0.75, 1.00, 1.00)", Play.Values(output, "EnemyLifeBar", "Transform.localScale").Single());
            Assert.Equal("(1.00, 1.00, 1.00)", Play.Values(output, "LifeBar#1", "Transform.localScale").Single());
            // The other player's hit: heard here as the enemy's; its vignette is not ours.
            Assert.Contains("[engine] sound played: EnemyHit", output);
            Assert.DoesNotContain("PlayerHit", output);
            Assert.Equal("0", Play.Values(output, "Player(Clone)#2", "Volume.weight").Single());

            // Casts Dark and Strong as the last active player, the one who joined, so this time
            // the hit lands on the first player.
            Object.FindObjectOfType<Spells.SpellManager>().CastSpell(Object.FindObjectOfType<Fusion.NetworkRunner>().ActivePlayers.Last(),
                new System.Collections.Generic.HashSet<string> { "Dark", "Strong" }, null);
            output = Play.Continue("wait 1.6\nprint Player(Clone)#1 Volume.weight\nwait 1\nprint Player(Clone)#1 Volume.weight\nwait 1.5\nprint Player(Clone)#1 Volume.weight\n");
            Assert.Contains("[engine] sound played: PlayerHit", output);
            // The three weights are taken just after the hit, 1 second later and 1.5 seconds after
            // that. The vignette is near full, then fading, then gone.
            float[] weight = Play.Values(output, "Player(Clone)#1", "Volume.weight").Select(float.Parse).ToArray();
            Assert.True(weight[0] > 0.9f && weight[1] < weight[0] && weight[2] == 0);
        }

        [Fact]
        public void EachHolderHasItsOwnBorderThatFollowsItOrABeamsTip()
        {
            // Prints both head borders, then draws Light and fires its beam with the trigger from
            // a set pose. It prints the beam's border next to the tip, and looks for the border
            // again after 2 seconds.
            string output = Play.Run("Duel", "wait 3.5\njoin\nwait 0.2\nprint Head_Border MeshRenderer.material\nprint Head_Border#2 MeshRenderer.material\n" +
                Play.Draw("right", "Light") + "right 0.1 1.3 0.4 0 0 0\nwait 0.3\npress right/trigger\nwait 0.1\nrelease right/trigger\n" +
                "print LightBeamSpell(Clone)_Border MeshRenderer.material\nprint Tip#5\nwait 2\nprint LightBeamSpell(Clone)_Border\n");
            // Each head's border material carries its own holder's position: the players stand at
            // z -5 and z 5, with heads at height 1.7.
            Assert.EndsWith("_PlayerPosition (0.00, 1.70, -5.00, 0.00)", Play.Values(output, "Head_Border", "MeshRenderer.material").Single());
            Assert.EndsWith("_PlayerPosition (0.00, 1.70, 5.00, 0.00)", Play.Values(output, "Head_Border#2", "MeshRenderer.material").Single());
            Vector3 tip = Play.Positions(output, "Tip#5").Single();
            // The beam's border follows the printed tip position instead of a head, with w 0 as on
            // the head borders.
            Assert.EndsWith(new Vector4(tip.x, tip.y, tip.z, 0).ToString(), Play.Values(output, "LightBeamSpell(Clone)_Border", "MeshRenderer.material").Single());
            // Two seconds after the shot the beam's border no longer exists.
            Assert.Contains("[print] LightBeamSpell(Clone)_Border#1: not found", output);
        }
    }
}
