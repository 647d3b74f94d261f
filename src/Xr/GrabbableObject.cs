/*
 * Lets a networked object be picked up by a Hand touching it and released when that hand lets go.
 * Trigger enter and exit keep a set of touching hands, and FixedUpdateNetwork, while Enabled and
 * outside resimulation, either drops the held object once the grab button is up or takes a
 * touching hand that is pressing grab and holds nothing. A grab gives the hand owner's input
 * authority to the object, hides that player's wand and starts the FollowController with the
 * hand's handedness. Hand.HasGrabbed is set on grab and cleared on drop or despawn, so that a hand
 * holding this object is skipped by every other GrabbableObject.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using User;

namespace Xr
{
    [RequireComponent(typeof(FollowController))]
    [OrderAfter(typeof(FollowController))]
    public class GrabbableObject : NetworkBehaviour
    {
        public delegate void OnGrabEventHandler();
        public delegate void OnDropEventHandler();

        public event OnGrabEventHandler Grab;

        public event OnDropEventHandler Drop;

        /// <summary>
        /// Hands whose trigger collider currently overlaps this object; only candidates from this
        /// set can grab.
        /// </summary>
        private HashSet<Hand> _collidedHands;

        [Networked]
        public NetworkBool Enabled { get; set; }

        [Networked]
        private FollowController FollowController { get; set; }

        [Networked]
        private Hand HandToFollow { get; set; }

        private void Awake()
        {
            _collidedHands = new HashSet<Hand>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }

            // While held, enters are not recorded; exits always are, so a hand that moved away
            // cannot grab after the drop.
            if (HandToFollow != null)
            {
                return;
            }

            var hand = other.gameObject.GetComponent<Hand>();

            if (hand == null)
            {
                return;
            }

            _collidedHands.Add(hand);
        }

        private void OnTriggerExit(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }

            var hand = other.gameObject.GetComponent<Hand>();

            if (hand == null)
            {
                return;
            }

            _collidedHands.Remove(hand);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Clears the flag so a hand that held a despawned object can grab again.
            if (HandToFollow != null)
            {
                HandToFollow.HasGrabbed = false;
            }
        }

        public override void Spawned()
        {
            Enabled = true;
            // Set reference in network to avoid errors caused by not beeing able to find 
            // the component from another gameobject.
            FollowController = GetComponent<FollowController>();
        }

        protected virtual void OnGrab()
        {
            Grab?.Invoke();
        }

        protected virtual void OnDrop()
        {
            Drop?.Invoke();
        }

        public override void FixedUpdateNetwork()
        {
            if (Enabled == false)
            {
                return;
            }

            // Resimulated ticks would run the grab and drop steps, with their events and wand
            // changes, more than once.
            if (Runner.IsResimulation)
            {
                return;
            }

            if (HandToFollow != null)
            {
                if (HandToFollow.IsGrabButtonPressed == false)
                {
                    Debug.Log("Drop now");
                    // ResetHand runs before OnDrop, so Drop handlers already see IsGrabbed() as
                    // false and the wand shown.
                    ResetHand();
                    OnDrop();
                }
            }
            else
            {
                // HashSet order is unspecified, so if both hands qualify, the code does not say
                // which one wins.
                Hand handToFollow = _collidedHands.FirstOrDefault(hand => hand.IsGrabButtonPressed && hand.HasGrabbed == false);

                if (handToFollow != null)
                {
                    Debug.Log("Grab now");

                    HandToFollow = handToFollow;
                    Object.AssignInputAuthority(HandToFollow.Object.InputAuthority);
                    OnGrab();

                    // Hide wand
                    Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>().ShowWand = false;

                    FollowController.Handedness = handToFollow.Handedness;
                    FollowController.StartFollowController();
                    HandToFollow.HasGrabbed = true;
                }
            }
        }

        /// <summary>
        /// Stops following and frees the hand, then shows the wand of the current input authority's
        /// player; it stops the FollowController even when nothing is held.
        /// </summary>
        public void ResetHand()
        {
            FollowController.StopFollowController();
            if (HandToFollow != null)
            {
                HandToFollow.HasGrabbed = false;
                HandToFollow = null;
            }

            // Show wand
            Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>().ShowWand = true;
        }

        public bool IsGrabbed()
        {
            return HandToFollow != null;
        }
    }
}
