/*
 * Collects hand-drawn rune strokes for one networked player, recognises them against stored shapes
 * and passes the recognised names to the spell manager. Spawned loads the shape templates into a
 * DollarRecognizer. Trackers report when a stroke starts and ends through RegisterTrackerEvents,
 * which keeps the networked list of active trackers that AddRune later checks. Each finished rune
 * is stored, may change the spell modifier, and triggers a cast once no other tracker is still
 * drawing. ClearRunes despawns the runes and resets the modifier to Normal.
 */
using Fusion;

using Network;

using RuneSystem.Detection;

using Spells;

using System.Collections.Generic;

using System.Linq;

using UnityEngine;

using UnityEngine.InputSystem;

using User;



namespace RuneSystem.Drawing

{

    public partial class RuneManager : NetworkBehaviour

    {

        /// <summary>
        /// The plane is moved and turned to the head's rotation when the first stroke of an empty
        /// sequence begins, and it is refreshed every rendered frame.
        /// </summary>
        [SerializeField] private DrawingPlane drawingPlane;


        /// <summary>
        /// Compared with recogniser match names in AddRune, so it must equal a name stored in the
        /// loaded rune templates.
        /// </summary>
        [SerializeField] private string strongRuneName = "Strong";

        [SerializeField] private string defensiveRuneName = "Defensive";

        [SerializeField] private GameObject head;

        [SerializeField] InputActionProperty saveRuneAction;



        private DollarRecognizer _dollarRecognizer;

        private SpellManager _spellManager;



        [Networked] public NetworkBool MayDraw { get; set; }

        [field: SerializeField] public SpellModifier CurrentSpellModifier { get; private set; }

        [Networked] public Handedness LastUsedHandedness { get; private set; } = Handedness.Left;

        /// <summary>
        /// Holds at most ten finished runes and two strokes in progress, and the Contains check
        /// keeps each tracker in the list only once.
        /// </summary>
        [Networked, Capacity(10)] private NetworkLinkedList<Rune> _runes { get; }

        [Networked, Capacity(2)] private NetworkLinkedList<LineTracker> _activeTrackers { get; }



        /// <summary>
        /// Object is checked first so the networked lists are not read before this behaviour is
        /// spawned or after it becomes invalid.
        /// </summary>
        public bool HasActiveRunes => Object != null && Object.IsValid && (_activeTrackers.Any(t => t.CurrentRune != null) || _runes.Count > 0);



        // Awake is called when the script instance is being loaded

        private void Awake()

        {

            _spellManager = FindObjectOfType<SpellManager>();

            CurrentSpellModifier = SpellModifier.Normal;

        }


        public override void Spawned()
        {

            MayDraw = true;



            _dollarRecognizer = new DollarRecognizer();


            List<(string, List<Vector2>)> coordsList = Rune.DeserializeCoords("runes");

            int i = 0;



            foreach ((string name, List<Vector2> value) in coordsList)

            {

                // A template without a name gets its load index, so the third unnamed entry
                // becomes "Rune 2".
                string runeName = name.Length == 0 ? $"Rune {i}" : name;

                _dollarRecognizer.SavePattern(runeName, value);

                i++;

            }



            // In the editor only, the save action writes the coordinates of the most recently
            // added rune to the Resources text file.
            if (Application.isEditor)

            {

                saveRuneAction.action.started += (context) => {

                    Debug.Log("Saving new rune.");

                    if (_lastRuneOriginalPositions != null)

                    {

                        Rune.SerializeCoords(@"./Assets/Resources/runes.txt", _lastRuneOriginalPositions, simplify: 5);

                    }

                    };

                saveRuneAction.action.Enable();

            }

        }



        public override void FixedUpdateNetwork()

        {

            // Pressing down on the right controller discards the whole sequence: stored runes are
            // despawned first, then any stroke still in progress is cancelled and its rune object
            // despawned.
            if (GetInput(out NetworkInputData data) && new NetworkControllerWrapper.RightController(data.RightController).IsDownPressed)

            {

                ClearRunes();

                // A copy: CancelDrawing ends the stroke, which takes its tracker off the list.
                foreach (LineTracker tracker in _activeTrackers.ToList())
                {
                    Rune rune = tracker.CurrentRune;
                    if (rune == null) continue;

                    tracker.CancelDrawing();
                    NetworkObject obj = rune.GetComponent<NetworkObject>();

                    if (obj != null)
                        Runner.Despawn(obj);
                }
            }
        }


        public override void Render()
        {

            drawingPlane.UpdatePlane();

            foreach (Rune rune in _runes)

                rune.UpdateLineRenderer();



            foreach (LineTracker tracker in _activeTrackers)

                if (tracker != null && tracker.CurrentRune != null)

                    tracker.CurrentRune.UpdateLineRenderer();
        }


        public void RegisterTrackerEvents(LineTracker lineTracker)
        {
            lineTracker.RuneDrawingStarted += (tracker) =>
            {
                // The plane moves only when nothing is being drawn and no runes are stored, so
                // later runes in the same sequence share one plane.
                if (_activeTrackers.Count == 0)
                {
                    // First rune stroke initializes the drawing plane.
                    if (_runes.Count == 0)
                    {
                        Transform trackerTransform = tracker.transform;
                        MoveDrawingPlane(trackerTransform.position + trackerTransform.TransformVector(tracker.TipOffset));
                    }                                         
                }

                if (!_activeTrackers.Contains(tracker))
                    _activeTrackers.Add(tracker);
            };
            lineTracker.RuneDrawingEnded += (tracker) =>
            {
                if (_activeTrackers.Contains(tracker))
                    _activeTrackers.Remove(tracker);
            };
        }


        public void AddRune(Rune rune)
        {
            if (rune == null) return;

            _lastRuneOriginalPositions = rune.Coords.ToArray();



            _runes.Add(rune);

            // Handedness comes from the tracker still drawing this rune, so AddRune has to run
            // before that tracker's end event removes it from the active list.
            LastUsedHandedness = _activeTrackers.FirstOrDefault(t => t.CurrentRune == rune).GetComponent<FollowController>().Handedness;

            HashSet<string> detections = RecogniseRunes();

            // Strong wins when both names are recognised. If neither is recognised, the modifier
            // keeps its previous value and does not go back to Normal.
            if (detections.Contains(strongRuneName))
                CurrentSpellModifier = SpellModifier.Strong;
            else if (detections.Contains(defensiveRuneName))
                CurrentSpellModifier = SpellModifier.Defensive;


            // A cast waits while another stroke is unfinished: with both trackers active and only
            // one rune added, no cast happens until the other rune arrives.
            if (_activeTrackers.All(t => t.CurrentRune == null || t.CurrentRune == rune))

                TryCastSpell();

        }



        private void MoveDrawingPlane(Vector3 position)

        {

            Transform drawingPlaneTransform = drawingPlane.transform;

            drawingPlaneTransform.position = position;

            drawingPlaneTransform.rotation = head.transform.rotation;

            drawingPlane.UpdatePlane();

        }



        private void TryCastSpell()
        {
            var normalizedPatterns = RecogniseRunes();

            // ClearRunes is passed so the spell manager can discard the runes itself. Here, a
            // single stored rune stays in the list, while two or more are cleared after the cast.
            _spellManager.CastSpell(Object.InputAuthority, normalizedPatterns, ClearRunes);

            if (_runes.Count >= 2)
                ClearRunes();
        }



        /// <summary>
        /// Every stored rune is recognised again on each call. Identical matches collapse in the
        /// set, and runes with no match are skipped.
        /// </summary>
        private HashSet<string> RecogniseRunes()
        {
            HashSet<string> detections = new HashSet<string>();

            foreach (Rune rune in _runes)

            {

                DollarRecognizer.Result res = _dollarRecognizer.Recognize(rune.Coords);

                if (res.Match == null)

                    continue;

                Debug.Log($"Detected: {res.Match.Name}");
                detections.Add(res.Match.Name);
            }

            return detections;

        }



        private void ClearRunes()

        {

            foreach (Rune rune in _runes)

            {

                NetworkObject obj = rune.GetComponent<NetworkObject>();

                if (obj != null)

                    Runner.Despawn(obj);

            }



            // Once the list is empty, the next stroke to start moves the drawing plane again.
            _runes.Clear();

            CurrentSpellModifier = SpellModifier.Normal;

        }

    }

}
