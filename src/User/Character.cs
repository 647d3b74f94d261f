/*
 * Each network tick that has input, the body is steered horizontally toward the tracked head
 * position unless the player is head locked, and it is turned to the head's yaw. On the peer with
 * input authority it also adds up a target position for the XR rig, so that the rig's camera stays
 * near the body. Spawned caches the components and the squared thresholds that the tick code
 * needs, so it must run before FixedUpdateNetwork. When a trigger touches a spell owned by another
 * player, hit particles are spawned at the nearest point on this collider.
 */
using Fusion;
using Network;
using Spells;
using UnityEngine;
using Xr;

namespace User
{
    [RequireComponent(typeof(XrRigInterpolation), typeof(Rigidbody))]
    public partial class Character : NetworkBehaviour
    {
        [SerializeField]
        private float headLockThreshold;
        [SerializeField]
        private float minFollowThreshold;
        [SerializeField]
        private float maxCamFollowSpeed;
        [SerializeField]
        private float camFollowSpeed;

        [SerializeField]
        private ParticleSystem hitParticleSystem;

        private new Collider collider;
        private Player player;
        private Rigidbody rigidbody;
        private float squaredHeadLockThreshold;
        private float squaredMinFollowThreshold;
        private Camera xrCam;

        public Vector3 XrRigTargetPosition { get; private set; }
        public GameObject XrRig { get; private set; }



        private void OnTriggerEnter(Collider other)
        {
            // Spawn particles

            if (other.transform.root.GetComponentInChildren<ISpellShouldTriggerCollision>() == null) return;
            // Spells with the same input authority as this character are the player's own and
            // produce no hit effect.
            if (other.transform.root.GetComponentInChildren<NetworkObject>().InputAuthority == Object.InputAuthority) return;

            Vector3 position = collider.ClosestPoint(other.transform.position);
            Instantiate(hitParticleSystem, position, Quaternion.identity);
        }

        public override void Spawned()
        {
            rigidbody = GetComponent<Rigidbody>();
            player = GetComponentInParent<Player>();
            collider = GetComponent<Collider>();

            // Squared once here so the tick code can compare sqrMagnitude without taking square
            // roots.
            squaredHeadLockThreshold = Mathf.Pow(headLockThreshold, 2);
            squaredMinFollowThreshold = Mathf.Pow(minFollowThreshold, 2);
        }

        public override void FixedUpdateNetwork()
        {
            if (GetInput(out NetworkInputData input))
            {
                if (!player.HeadLocked)
                {
                    PlayerFollowHead(input);
                }
                // Only the head's yaw is copied, so the body stays upright whatever the head's
                // pitch or roll.
                transform.rotation = Quaternion.Euler(0f, input.Head.Rotation.eulerAngles.y, 0f);
                // Only the local player's peer moves its own rig toward the body.
                if (Object.HasInputAuthority)
                {
                    XRRigFollowPlayer();
                }
            }
        }

        private void PlayerFollowHead(Network.NetworkInputData input)
        {
            Vector2 vectorToHeadPosition =
                new Vector2(
                    input.Head.Position.x - transform.position.x,
                    input.Head.Position.z - transform.position.z);

            if (vectorToHeadPosition.sqrMagnitude > squaredMinFollowThreshold)
            {
                // Velocity scales with the head offset: with camFollowSpeed 1 and
                // headLockThreshold 0.5, an offset of (2,0) gives (4,0), which a maxCamFollowSpeed
                // of 3 clamps to (3,0).
                vectorToHeadPosition = vectorToHeadPosition * camFollowSpeed / headLockThreshold;
                vectorToHeadPosition = Vector2.ClampMagnitude(vectorToHeadPosition, maxCamFollowSpeed);
                var velocity = rigidbody.velocity;
                // Vertical velocity is kept so that gravity and jumps are not overwritten.
                rigidbody.velocity = new Vector3(vectorToHeadPosition.x, velocity.y, vectorToHeadPosition.y);
            }
        }

        private void XRRigFollowPlayer()
        {
            // The rig and camera are looked up lazily and the lookup is retried every tick, with
            // no correction applied until both are found.
            if (xrCam == null)
            {
                XrRig = player.XRRigInstance;
                if (XrRig != null)
                {
                    xrCam = XrRig.transform.Find("Camera Offset/Camera")?.GetComponent<Camera>();
                }

                if (xrCam == null)
                {
                    return;
                }
            }

            Vector3 correctionVector = CalculateXRRigCorrectionVector();
            XrRigTargetPosition += correctionVector;
        }

        private Vector3 CalculateXRRigCorrectionVector()
        {
            Vector3 playerPosition = rigidbody.position;
            // The camera position as it will be once the rig reaches its pending target, so
            // corrections from earlier ticks are not applied twice.
            Vector3 headPosition = xrCam.transform.position + (XrRigTargetPosition - XrRig.transform.position);

            Vector3 correctionVector = playerPosition - headPosition;
            // ignore vertical difference
            correctionVector.y =0;

            // When not head locked, only the part beyond headLockThreshold is pulled back: at a
            // distance of 1.5 with a threshold of 0.5 the head moves 1.0 toward the body, and
            // within 0.5 it does not move. When head locked, the full horizontal offset is
            // corrected.
            if(!player.HeadLocked) {
                if (correctionVector.sqrMagnitude > squaredHeadLockThreshold)
                {
                    correctionVector -= correctionVector.normalized * (headLockThreshold);
                }
                else
                {
                    correctionVector = Vector3.zero;
                }
            }

            var correctionVectorY = transform.position.y - XrRigTargetPosition.y;
            // Tiny vertical differences are zeroed so the target does not creep by float noise.
            if (Mathf.Abs(correctionVectorY) < 0.0001f)
            {
                correctionVectorY = 0;
            }

            return new Vector3(correctionVector.x, correctionVectorY, correctionVector.z);
        }


        public void SaveRelativeHeadPosition()
        {
            // Stored in this transform's local space, so it stays valid as the body moves and
            // turns.
            LocalHeadPosition = transform.InverseTransformPoint(player.Head.transform.position);
        }
    }
}
