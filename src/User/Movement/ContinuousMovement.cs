using Fusion;
using Network;
using UnityEngine;

namespace User.Movement
{
    /// <summary>
    /// Moves the player's character with the left stick, along the head's heading.
    /// </summary>
    public class ContinuousMovement : NetworkBehaviour
    {
        [SerializeField] private float speed = 2f;

        private Rigidbody _character;

        [Networked] public NetworkBool IsMoving { get; private set; }

        public override void Spawned()
        {
            _character = GetComponentInParent<Player>().GetComponentInChildren<Character>().GetComponent<Rigidbody>();
        }

        public override void FixedUpdateNetwork()
        {
            if (!GetInput(out NetworkInputData input))
            {
                return;
            }

            Vector2 move = new NetworkControllerWrapper.LeftController(input.LeftController).Move;
            IsMoving = move != Vector2.zero;
            if (!IsMoving)
            {
                return;
            }

            // Only the head's yaw counts, so looking down does not slow the movement.
            Quaternion heading = Quaternion.Euler(0f, input.Head.Rotation.eulerAngles.y, 0f);
            _character.position += heading * new Vector3(move.x, 0f, move.y) * (speed * Runner.DeltaTime);
        }
    }
}
