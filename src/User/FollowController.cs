/*
 * Moves a networked object along with one hand controller's pose from network input, and on the
 * client with input authority swaps its networked visual for a local copy parented to the matching
 * rig controller. StartFollowController and StopFollowController set the networked Following flag
 * and start or stop a NetworkedEffect. The effect's start and stop callbacks create or remove the
 * local copy. FixedUpdateNetwork moves the object only while Following is set and input exists for
 * the tick, and StartFollowing is raised after each attempt to build the copy.
 */
using System;
using ExtensionMethods;
using Fusion;
using Spells;
using UnityEngine;
using VFX;

namespace User
{
    [RequireComponent(typeof(NetworkedEffect))]
    [OrderAfter(typeof(Player))]
    public partial class FollowController : NetworkBehaviour
    {
        public delegate void OnStartFollowingEventHandler(GameObject localVisual);

        /// <summary>
        /// Raised through OnStartFollowing with the local copy, from either the effect start
        /// callback or Spawned.
        /// </summary>
        public event OnStartFollowingEventHandler StartFollowing;

        /// <summary>
        /// Euler offset in degrees, applied after the controller rotation in FixedUpdateNetwork and
        /// used as the local rotation of the local copy.
        /// </summary>
        [SerializeField]
        private float eulerX;

        [SerializeField]
        private float eulerY;

        [SerializeField]
        private float eulerZ;

        /// <summary>
        /// Networked visual that is hidden while a local copy exists and shown again when the copy
        /// is removed; also the prefab the copy is cloned from.
        /// </summary>
        [SerializeField]
        private GameObject visual;

        private GameObject _localVisual;

        private NetworkedEffect _localVisualEffect;

        [Networked]
        [SerializeField]
        public Handedness Handedness { get; set; }

        [Networked]
        [SerializeField]
        private NetworkBool Following { get; set; }

        private void OnDestroy()
        {
            if (_localVisual != null)
            {
                // Lets every IBeforeDespawn in the local copy run its cleanup before the copy is
                // destroyed along with this object.
                foreach (IBeforeDespawn beforeDespawn in _localVisual.GetComponentsInChildren<IBeforeDespawn>())
                {
                    beforeDespawn.OnBeforeDespawn();
                }
                Debug.Log("Destroy Local Visual: " + visual.transform.parent.name);
                Destroy(_localVisual);
            }
        }

        private void OnNetworkEffectStart()
        {
            // Stops a second copy from being built when Spawned already made one.
            if (_localVisual != null)
            {
                return;
            }
            Debug.Log("Start Following");

            CreateLocalVisual();
            OnStartFollowing(_localVisual);
        }

        private void OnNetworkEffectStop()
        {
            if (_localVisual == null)
            {
                return;
            }
            Debug.Log("Stop Following Destroy");
            Utils.ObjectUtils.SafeDestroy(_localVisual);
            // Undoes the hide done in CreateLocalVisual.
            visual.SetActive(true);
        }

        public override void Spawned()
        {
            _localVisualEffect = this.GetComponent<NetworkedEffect>("followControllerLocalVisual");
            // Sets the effect to target input authority, which matches the HasInputAuthority check
            // below.
            _localVisualEffect.EffectTargets = EffectTargets.InputAuthority;
            _localVisualEffect.OnEffectStart.AddListener(OnNetworkEffectStart);
            _localVisualEffect.OnEffectStop.AddListener(OnNetworkEffectStop);

            // Handles an object that spawns with Following already set by building the local copy
            // directly instead of waiting for the effect.
            if (Following && Object.HasInputAuthority)
            {
                CreateLocalVisual();
                OnStartFollowing(_localVisual);
            }
        }

        private void CreateLocalVisual()
        {
            if (visual == null)
            {
                return;
            }
            Debug.Log("Create Local Visual: " + visual.transform.parent.name);
            visual.SetActive(false);
            // Any Handedness other than Left picks the right controller child of the rig.
            string path = Handedness == Handedness.Left ? "Camera Offset/LeftController" : "Camera Offset/RightController";
            Transform parent = FindObjectOfType<Xr.PlayerInputHandler>().transform.Find(path);
            _localVisual = Instantiate(visual, parent);
            Transform localVisualTransform = _localVisual.transform;
            // Position and scale are reset first, so the TransformPoint below applies
            // positionOffset along the rotated local axes with unit local scale.
            localVisualTransform.localPosition = Vector3.zero;
            localVisualTransform.localScale = Vector3.one;
            localVisualTransform.localRotation = Quaternion.Euler(eulerX, eulerY, eulerZ);
            localVisualTransform.position = _localVisual.transform.TransformPoint(positionOffset);
            // The final scale copies the networked visual's world scale, so the copy keeps its
            // size in the world.
            localVisualTransform.localScale = visual.transform.lossyScale;
            _localVisual.SetActive(true);
        }

        public override void FixedUpdateNetwork()
        {
            if (!Following)
            {
                return;
            }
            // Without input for this tick, the transform is left as it is.
            if (!GetInput(out Network.NetworkInputData inputData))
            {
                return;
            }

            var controller = Network.NetworkControllerWrapper.GetController(inputData, Handedness);

            Transform cachedTransform = transform;
            // The controller rotation comes first, then the fixed offset; the position offset is
            // then taken in this new frame, so positionOffset (0, 0, 0.1) places the object 0.1
            // units along its rotated forward axis, times its scale.
            cachedTransform.rotation = controller.Rotation * Quaternion.Euler(eulerX, eulerY, eulerZ);
            cachedTransform.position = controller.Position;
            cachedTransform.position = cachedTransform.TransformPoint(positionOffset);
        }

        public void StartFollowController()
        {
            // The networked flag drives FixedUpdateNetwork, while the effect separately drives the
            // local copy.
            Following = true;
            _localVisualEffect.StartEffect();
        }

        public void StopFollowController()
        {
            Following = false;
            _localVisualEffect.StopEffect();
        }

        protected virtual void OnStartFollowing(GameObject localvisual)
        {
            StartFollowing?.Invoke(localvisual);
        }
    }
}
