/*
 * Keeps this object on the owning player's head each network tick. By default it copies the head
 * pose from network input; when the player is head-locked, it takes only the position from the
 * character's head point and leaves the rotation unchanged.
 */
using Fusion;
using UnityEngine;

namespace User
{
    [OrderAfter(typeof(Player))]
    public class FollowHeadset : NetworkBehaviour
    {
        private Character _character;
        private bool _foundPlayer;
        private Player _player;

        public override void Spawned()
        {
            _player = GetComponentInParent<Player>();
            // Falls back to the runner's player object for this object's input authority when no
            // Player is among the parents.
            if (_player == null)
            {
                _player = Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>();
            }

            _foundPlayer = _player != null;

            if (_foundPlayer)
            {
                _character = _player.GetComponentInChildren<Character>();
                return;
            }

            Debug.LogWarning("Couldn't find player in FollowHeadset.");
        }

        public override void FixedUpdateNetwork()
        {
            if (GetInput(out Network.NetworkInputData inputData))
            {
                Transform cachedTransform = transform;

                // _foundPlayer keeps _player and _character from being used when Spawned found no
                // Player.
                if (_foundPlayer && _player.HeadLocked)
                {
                    cachedTransform.position = _character.transform.TransformPoint(_character.LocalHeadPosition);
                }
                else
                {
                    cachedTransform.position = inputData.Head.Position;
                    cachedTransform.rotation = inputData.Head.Rotation;
                }
            }
        }
    }
}
