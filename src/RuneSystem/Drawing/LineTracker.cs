/*
 * Turns one controller's trigger and tip into rune strokes each network tick. Pressing the trigger
 * spawns a predicted Rune and starts an effect picked by the manager's spell modifier. Holding it
 * appends projected tip points. Releasing it hands the rune to the manager. Nothing runs unless
 * the manager allows drawing and input is present, and the manager subscribes to the start and end
 * events at spawn.
 */
using System;
using Fusion;
using Network;
using UnityEngine;
using VFX;

namespace RuneSystem.Drawing
{
    // ReSharper disable once InconsistentNaming
    public partial class LineTracker : NetworkBehaviour
    {
        [SerializeField] private RuneManager runeManager;
        [SerializeField] private Rune runePrefab;
        [SerializeField] private DrawingPlane drawingPlane;

        [SerializeField] private User.Handedness handedness;

        [SerializeField] private NetworkedEffect networkedEffectNormal;
        [SerializeField] private NetworkedEffect networkedEffectDefensive;
        [SerializeField] private NetworkedEffect networkedEffectStrong;

        private Transform _thisTransform;

        public Vector3 TipOffset => tipOffset;

        public delegate void RuneDrawingEventHandler(LineTracker lineTracker);

        public event RuneDrawingEventHandler RuneDrawingStarted;
        public event RuneDrawingEventHandler RuneDrawingEnded;

        public override void Spawned()
        {
            _thisTransform = transform;
            // Negative infinity marks "no previous point", so the first sample of a stroke only
            // sets the start without adding a segment.
            LastPosition = Vector2.negativeInfinity;
            runeManager.RegisterTrackerEvents(this);
            Debug.Log("LineTracker loaded.");
        }

        public override void FixedUpdateNetwork()
        {
            if (!runeManager.MayDraw) return;

            if (!GetInput(out NetworkInputData input)) return;

            ProcessInputs(input);

            drawingPlane.UpdatePlane();

            // TransformVector rotates and scales the local tip offset into world space without
            // translating it, then adds it to the controller position from input.
            var tipNetworkedPosition =
                NetworkControllerWrapper.GetController(input, handedness).Position +
                transform.TransformVector(tipOffset);
            var tipCurrentPosition = drawingPlane.ProjectToPlane(tipNetworkedPosition);

            var delta = Vector2.Distance(LastPosition, tipCurrentPosition);
            // Moves of 0.01 plane units or less are skipped, which thins the stroke; against
            // negative infinity the distance is infinite, so the first sample always passes.
            if (delta <= 0.01f) return;
            if (CurrentRune == null) return;

            if (!float.IsNegativeInfinity(LastPosition.x))
                CurrentRune.AddLineSegment(tipCurrentPosition);

            LastPosition = tipCurrentPosition;
        }


        // Handle NetworkInput to detect when trigger was pressed.
        private void ProcessInputs(NetworkInputData input)
        {
            var controller = NetworkControllerWrapper.GetController(input, handedness);
            var isDrawing = CurrentRune != null;
            // Compares the trigger with whether a rune is in progress, so a held trigger starts a
            // stroke once and a released one ends it once.
            if (controller.IsTriggerPressed && !isDrawing)
                DrawingStarted();
            else if (!controller.IsTriggerPressed && isDrawing)
                DrawingEnded();
        }


        private void DrawingStarted()
        {
            // The key combines the low byte of the tick, of the input authority and of the rune
            // tag; each cast keeps only the lowest 8 bits.
            var predictionKey = new NetworkObjectPredictionKey
            {
                Byte0 = (byte)Runner.Simulation.Tick,
                Byte1 = (byte)Object.InputAuthority.RawEncoded,
                Byte2 = (byte)PredictedSpawnHelper.Tag.Rune
            };


            var rune = Runner.Spawn(runePrefab, _thisTransform.position, _thisTransform.rotation,
                onBeforeSpawned: null,
                predictionKey: predictionKey).GetComponent<Rune>();
            if (Object.HasStateAuthority)
            {
                // only set DrawingPlane if this is the owner of the LineTracker - will be set to the Rune by networking if the StateAuthority is different
                rune.DrawingPlane = drawingPlane;
            }

            CurrentRune = rune;
            // An unlisted modifier throws after CurrentRune has already been set.
            CurrentEffect = runeManager.CurrentSpellModifier switch
            {
                SpellModifier.Normal => networkedEffectNormal,
                SpellModifier.Strong => networkedEffectStrong,
                SpellModifier.Defensive => networkedEffectDefensive,
                _ => throw new ArgumentOutOfRangeException()
            };

            CurrentEffect.StartEffect();

            RuneDrawingStarted?.Invoke(this);
        }

        private void DrawingEnded()
        {
            // The rune is handed over before CancelDrawing clears CurrentRune and stops the effect.
            runeManager.AddRune(CurrentRune);
            CancelDrawing();
        }

        /// <summary>
        /// Ends a stroke without passing the rune to the manager; RuneDrawingEnded fires in both
        /// paths.
        /// </summary>
        public void CancelDrawing()
        {
            CurrentRune = null;
            LastPosition = Vector2.negativeInfinity;
            RuneDrawingEnded?.Invoke(this);
            // With no effect set, only the reset and the event happen.
            if (CurrentEffect == null) return;

            CurrentEffect.StopEffect();
        }
    }
}
