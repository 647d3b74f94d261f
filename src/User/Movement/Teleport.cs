/*
 * Lets the player aim a curved ray with the right controller's up input and teleports the
 * character on release. While up is held, each tick curve-casts against the teleport layer and
 * checks that the head has a clear line of sight to the landing point. A valid point is stored in
 * LastHitPosition and arms UpWasPressed. On release the line of sight is checked again; if it is
 * clear, the cooldown starts, the old position is kept for PlayTeleportEffect, and the character
 * moves. Only the input-authority client draws the arc and the landing marker.
 */
using System.Collections.Generic;
using ExtensionMethods;
using Fusion;
using Network;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using VFX;

namespace User.Movement
{
    public partial class Teleport : NetworkBehaviour
    {
        [SerializeField]
        private GameObject hitPrefab;

        [PropertyAttributes.Layer]
        [SerializeField]
        private int teleportLayer;

        [SerializeField]
        private float cooldown;

        [SerializeField]
        private Transform head;

        [SerializeField]
        [PropertyAttributes.Layer]
        private int playerLayer;

        [SerializeField]
        private ParticleSystem teleportParticleSystemPrefab;

        private Transform _character;

        private CooldownManager _cooldownManager;

        private GameObject _hitObjectInstance;

        private LineRenderer _lineRenderer;

        private NetworkedEffect _teleportEffect;

        /// <summary>
        /// Set once a valid target has been seen while aiming, and cleared on every release whether
        /// or not the teleport happened.
        /// </summary>
        [Networked]
        private NetworkBool UpWasPressed { get; set; }

        public override void Spawned()
        {
            _cooldownManager = GetComponentInParent<CooldownManager>();
            _character = transform.parent.GetComponentInChildren<Character>().transform;
            _lineRenderer = GetComponent<LineRenderer>();
            // Every peer creates a marker instance, but only the input-authority peer ever turns
            // it on.
            _hitObjectInstance = Instantiate(hitPrefab);
            _hitObjectInstance.SetActive(false);
            _teleportEffect = this.GetComponent<NetworkedEffect>("teleportEffect");
        }

        public override void FixedUpdateNetwork()
        {
            // While the cooldown runs, neither aiming nor release is processed, so an armed
            // release that arrives during it is handled only once the cooldown ends.
            if (_cooldownManager.IsCooldownActive)
                return;

            if (!GetInput(out Network.NetworkInputData inputData))
            {
                return;
            }

            var controller = new NetworkControllerWrapper.RightController(inputData.RightController);

            if (controller.IsUpPressed)
            {
                // This mask holds only the teleport layer's bit; for example, layer 8 gives 256.
                int layerMask = 1 << teleportLayer;
                if (ExtPhysics.CurveCast(transform.position, transform.forward, Physics.gravity, 20, out RaycastHit hit,
                    300, layerMask, out List<Vector3> curvePoints))
                {
                    // Exclude player layer so the ray is not blocked by player geometry.
                    layerMask = ~(1 << playerLayer);

                    // we assume the player wants to go there from head position
                    Vector3 origin = head.position;

                    // The target counts only if the straight ray from the head first hits within 1
                    // mm of the curve's hit point, meaning nothing stands between the head and the
                    // target.
                    bool showPreview = Physics.Raycast(new Ray(origin, hit.point - origin), out RaycastHit secondHit,
                        500, layerMask, QueryTriggerInteraction.Ignore) && Vector3.Distance(secondHit.point, hit.point) < 0.001f;

                    // An invalid aim leaves the earlier LastHitPosition and UpWasPressed in place,
                    // so releasing at that moment still aims at the last valid point.
                    if (showPreview)
                    {
                        LastHitPosition = hit.point;
                        UpWasPressed = true;
                    }

                    if (Object.HasInputAuthority)
                    {
                        if (showPreview)
                        {
                            _lineRenderer.positionCount = curvePoints.Count;
                            _lineRenderer.SetPositions(curvePoints.ToArray());

                            _hitObjectInstance.transform.position = hit.point;
                            _hitObjectInstance.SetActive(true);
                        }
                        else
                        {
                            _lineRenderer.positionCount = 0;
                            _hitObjectInstance.SetActive(false);
                        }
                    }
                }
            }
            else if (UpWasPressed)
            {
                // Repeats the aiming check, this time against the stored point.
                int layerMask = ~(1 << playerLayer);
                Vector3 origin = head.position;
                if (Physics.Raycast(new Ray(origin, LastHitPosition - origin), out RaycastHit hit, 500,
                    layerMask, QueryTriggerInteraction.Ignore) && Vector3.Distance(hit.point, LastHitPosition) < 0.001f)
                {
                    // Cooldown starts before the move.
                    _cooldownManager.ActivateCooldown(cooldown);
                    OldCharacterPosition = _character.position;
                    _character.position = LastHitPosition;
                    _teleportEffect.StartEffect();
                }

                // A blocked release is not tried again: a teleport needs a new aim and release.
                UpWasPressed = false;

                if (Object.HasInputAuthority)
                {
                    _lineRenderer.positionCount = 0;
                    _hitObjectInstance.SetActive(false);
                }
            }
        }

        public void PlayTeleportEffect()
        {
            ParticleSystem particleSystem = Instantiate(teleportParticleSystemPrefab, OldCharacterPosition, Quaternion.identity);
            particleSystem.transform.LookAt(LastHitPosition);
            particleSystem.Play();
        }
    }
}
