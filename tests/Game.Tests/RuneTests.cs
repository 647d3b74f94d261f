/*
 * Covers rune drawing and what it leads to. It checks drawing with either hand and its effects,
 * spell casting and the cooldown lock, clearing with the stick, saving a new rune, the pattern
 * file format, spell lookup by rune set, and the recognizer itself. Scene tests use scripted
 * input. The file, spell-list and recognizer tests call the classes directly. Tests that write
 * files work in a fresh temporary folder copied from the project's resources and delete it at the
 * end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fusion;
using RuneSystem;
using RuneSystem.Detection;
using Spells;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RuneTests
    {
        private const string Start = "wait 3.5\n";

        [Fact]
        public void EitherHandDrawsOnAPlaneAtTheTipTurnedToTheHeadWithTheModifiersEffect()
        {
            // The head is yawed 30 degrees before the left hand draws, so the plane's turn can be
            // checked. The right trigger press at the end starts a new stroke after Strong.
            string output = Play.Run("SinglePlayer", Start + "head 0 1.7 0 0 30 0\n" + Play.Draw("left", "Strong") + @"
print DrawingPlane
print Rune(Clone) LineRenderer.positionCount
press right/trigger
wait 0.1");
            Assert.Contains("Detected: Strong", output);
            // The drawing plane is turned to the head's yaw of 30 degrees.
            Assert.Contains("rotation (0.00, 30.00, 0.00)", output.Split('\n').Single(l => l.StartsWith("[print] DrawingPlane")));
            // The tip is 0.15 m in front of the left hand, which the rig holds at x 0.1, y 1.5 from the box at z -5.
            Assert.True(Play.Near(new Vector3(0.1f, 1.5f, -4.45f), Play.Positions(output, "DrawingPlane").Single(), 0.05f));
            // The finished stroke keeps more than five line points.
            Assert.True(int.Parse(Play.Values(output, "Rune(Clone)", "LineRenderer.positionCount").Single()) > 5);
            // Normal strokes start the normal effect; after the Strong rune the strong one.
            Assert.Contains("[engine] particle system played: DrawNormal", output);
            Assert.EndsWith("[engine] particle system played: DrawStrong\n", output);
        }

        [Fact]
        public void ARecognisedRuneCastsItsSpellWhoseCooldownLocksDrawingUntilItEnds()
        {
            // Strong and then Dark are drawn. The combined set casts, and the rune is printed
            // between the two draws and again after the cooldown.
            string output = Play.Run("SinglePlayer", Start + Play.Draw("right", "Strong") + "print Rune(Clone)\n" +
                Play.Draw("right", "Dark") + "print Player(Clone) RuneManager.MayDraw\nwait 2\nprint Player(Clone) RuneManager.MayDraw\nprint Rune(Clone)");
            Assert.Contains("Detected: Strong", output);
            Assert.Contains("Detected: Dark", output);
            // Strong alone maps to no spell: the rune is kept and recognised again with Dark.
            Assert.Contains("[print] Rune(Clone)#1: position", output);
            // Only the full pair Strong and Dark casts, and the spell is spawned with the local
            // player as input authority.
            Assert.Contains("[engine] spawned: DarkFountain(Clone) (input authority [Player:0])", output);
            Assert.DoesNotContain("DarkProjectilesSpell", output);
            // Drawing stays locked during the cooldown and is open again 2 seconds later.
            Assert.Equal(new[] { "False", "True" }, Play.Values(output, "Player(Clone)", "RuneManager.MayDraw"));
            // The rune is cleared once its spell has been cast.
            Assert.Contains("[print] Rune(Clone)#1: not found", output);
        }

        [Fact]
        public void TheRightStickDownClearsFinishedRunesAndCancelsStrokes()
        {
            // Draws Defensive, then starts a left stroke and moves that hand while the trigger is
            // held. A short push of the right stick down then clears everything.
            string output = Play.Run("SinglePlayer", Start + Play.Draw("right", "Defensive") + @"
press left/trigger
wait 0.1
left -0.2 1.2 0.4 over 0.2
wait 0.2
print Player(Clone) RuneManager.CurrentSpellModifier
press right/stick 0 -1
wait 0.02
release right/stick
print Player(Clone) RuneManager.CurrentSpellModifier");
            // The finished rune and the stroke in progress, in the same tick.
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[engine] despawned: Rune(Clone)")));
            // The modifier reverts from Defensive to Normal once the runes are cleared.
            Assert.Equal(new[] { "Defensive", "Normal" }, Play.Values(output, "Player(Clone)", "RuneManager.CurrentSpellModifier"));
            // The cancelled stroke's effect stops, though its trigger is still held.
            Assert.Contains("[engine] particle system stopped: DrawDefensive", output);
        }

        [Fact]
        public void InTheEditorTheSaveActionRecordsTheLastRuneForTheNextStart()
        {
            // A unique temporary folder keeps the copied runes file apart from the project's and
            // from other runs.
            string folder = Path.Combine(Path.GetTempPath(), "arena-runes-" + System.Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "Assets", "Resources"));
            File.Copy(Path.Combine(Play.Root, "Assets", "Resources", "runes.txt"), Path.Combine(folder, "Assets", "Resources", "runes.txt"));
            // The first run passes true with the folder and saves the drawn rune. The second
            // passes false, and its later start must recognise the saved rune.
            string before = Play.Run("SinglePlayer", Start + Play.Draw("right", "U") + "press save\nwait 0.1\nrelease save\n", true, folder);
            string after = Play.Run("SinglePlayer", Start + Play.Draw("right", "U"), false, folder);
            // Before saving, the rune is not recognised, so the name only comes from the save.
            Assert.DoesNotContain("Detected: Rune 6", before);
            Assert.Contains("Saving new rune.", before);
            Assert.Contains("Detected: Rune 6", after);
            string saved = File.ReadAllLines(Path.Combine(folder, "Assets", "Resources", "runes.txt")).Last();
            // The last line must end in a comma followed by one x/y pair, so the appended rune was
            // written in the file's pattern format.
            Assert.Matches(@",[^,/]+/[^,/]+$", saved);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PatternFilesNameTheirLinesAndAMissingOneIsEmpty()
        {
            string folder = Path.Combine(Path.GetTempPath(), "arena-patterns-" + System.Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "Assets", "Resources"));
            string file = Path.Combine(folder, "Assets", "Resources", "test.txt");
            // The limit 2 keeps every second point plus the last: (0, 0), (1, 2), (3, 4).
            Rune.SerializeCoords(file, new[] { new Vector2(0, 0), new Vector2(0.5f, -1.25f), new Vector2(1, 2), new Vector2(3, 4) }, 2);
            // Lines hold a name, then x/y pairs separated by commas. This line's name is Named and
            // it has two points.
            File.AppendAllText(file, "Named,1/1,2/2\n");
            // The working directory moves to the temporary folder, so "test" is read from its
            // resources folder.
            Directory.SetCurrentDirectory(folder);
            List<(string, List<Vector2>)> patterns = Rune.DeserializeCoords("test");
            Assert.Empty(Rune.DeserializeCoords("missing"));
            // The directory is restored before the asserts, so a failing assert does not leave it
            // in a folder that is about to be deleted.
            Directory.SetCurrentDirectory(Play.Root);
            // Every second point and the last are written, and read back whole.
            Assert.Equal("", patterns[0].Item1);
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 2), new Vector2(3, 4) }, patterns[0].Item2);
            Assert.Equal("Named", patterns[1].Item1);
            Assert.Equal(2, patterns[1].Item2.Count);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheSpellListIgnoresOrderAndAMissingRuneRejectsOnlyThatSpell()
        {
            // Builds a spell from a prefab NetworkObject named after the spell and its rune names,
            // so a match can be checked by the prefab's name.
            SpellList.Spell Spell(string name, params string[] runes) => new SpellList.Spell()
                .Set("spellPrefab", new GameObject(name).AddComponent<NetworkObject>()).Set("runeNames", runes);
            var list = ScriptableObject.CreateInstance<SpellList>().Set("spells", new[]
            {
                Spell("A", "Dark", "Light"), Spell("B", "Dark", "Strong"), Spell("C", "Dark")
            });
            // {Strong, Dark} matches B even though B lists its runes in the other order.
            Assert.Equal("B", list.GetSpell(new HashSet<string> { "Strong", "Dark" }).SpellPrefab.name);
            // {Dark} matches only C. A and B need a second rune.
            Assert.Equal("C", list.GetSpell(new HashSet<string> { "Dark" }).SpellPrefab.name);
            // Gravity belongs to no spell, so the lookup gives null, while the spells without it
            // still match as above.
            Assert.Null(list.GetSpell(new HashSet<string> { "Dark", "Gravity" }));
        }

        [Fact]
        public void TheRecognizerMatchesRotatedAndScaledStrokesButNotAScribble()
        {
            var recognizer = new DollarRecognizer();
            recognizer.SavePattern("V", new[] { new Vector2(0, 0), new Vector2(1, -2), new Vector2(2, 0) });
            recognizer.SavePattern("Square", new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, -2), new Vector2(0, -2), new Vector2(0, 0) });
            Quaternion turn = Quaternion.Euler(0, 0, 20);
            Vector2[] v = { new(0, 0), new(1, -2), new(2, 0) };
            // The V is scaled by 3, turned 20 degrees about z and moved by (5, 5), and it still
            // matches V rather than Square.
            Assert.Equal("V", recognizer.Recognize(v.Select(p => (Vector2)(turn * (Vector3)(p * 3) + new Vector3(5, 5, 0)))).Match?.Name);
            // The fixed seed gives the same forty random points on every run, so the test is
            // repeatable.
            var random = new System.Random(1);
            var scribble = Enumerable.Range(0, 40).Select(_ => new Vector2((float)random.NextDouble(), (float)random.NextDouble()));
            Assert.Null(recognizer.Recognize(scribble).Match);
        }
    }
}
