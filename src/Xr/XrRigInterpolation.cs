/*
 * Moves the local XR rig to follow the networked character during Render, only on the client with
 * input authority. The rig and its head (the TrackedPoseDriver child) are looked up every frame
 * until both exist. The gap between rig and XrRigTargetPosition is measured once per simulation
 * tick, and it either snaps the rig, moves it so the head goes toward the character's head point,
 * or blends velocity with the gap.
 */
using Fusion;
using UnityEngine;
using UnityEngine.InputSystem.XR;

namespace Xr
{
    public partial class XrRigInterpolation : NetworkBehaviour
    {
        private User.Character _character;
        private bool _foundXrRig;
        private int _lastTick;
        private User.Player _player;
        private Rigidbody _rigidbody;
        private Transform _rigidbodyVisual;
        private Transform _xrHead;
        private Transform _xrRig;

        public override void Spawned()
        {
            _player = GetComponentInParent<User.Player>();
            _character = GetComponent<User.Character>();
            _rigidbody = GetComponent<Rigidbody>();
            _rigidbodyVisual = GetComponent<NetworkRigidbody>().InterpolationTarget;
        }


        public override void Render()
        {
            if (!HasInputAuthority)
            {
                return;
            }

            if (!_foundXrRig)
            {
                _xrRig = _player.XRRigInstance != null ? _player.XRRigInstance.transform : null;
                var poseDriver = _xrRig != null ? _xrRig.GetComponentInChildren<TrackedPoseDriver>() : null;
                _xrHead = poseDriver != null ? poseDriver.transform : null;
                if (_xrRig != null && _xrHead != null)
                {
                    _foundXrRig = true;
                }
                else
                {
                    return;
                }
            }

            // The gap is measured once per tick, so frames between ticks reuse it.
            if (_lastTick != Runner.Simulation.Tick)
            {
                _correctionVector = _character.XrRigTargetPosition - _xrRig.position;
                _lastTick = Runner.Simulation.Tick;
            }

            // A gap over 0.25 m is too large to smooth, so the rig jumps to the target.
            if (_correctionVector.sqrMagnitude > 0.25f * 0.25f)
            {
                _xrRig.position = _character.XrRigTargetPosition;
                return;
            }

            if (_player.HeadLocked)
            {
                var headOffset = _rigidbodyVisual.TransformPoint(_character.LocalHeadPosition) - _xrHead.position;
                // Height comes from the rig gap, not from the head, so only the horizontal head
                // offset is tracked.
                headOffset.y = _correctionVector.y;
                // The step is capped at 5 m per second of frame time.
                _xrRig.position += Vector3.ClampMagnitude(headOffset, 5.0f * Time.deltaTime);
                return;
            }

            // Moves 70% of this frame's velocity step plus 30% of the gap; standing still with a
            // 0.1 m gap moves the rig 0.03 m.
            _xrRig.position += Vector3.LerpUnclamped(_rigidbody.velocity * Time.deltaTime, _correctionVector, 0.3f);
        }
    }
}
