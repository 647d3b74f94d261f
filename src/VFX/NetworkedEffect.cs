#if !SERVER_BUILD
using System;
using Fusion;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Scripting;

namespace VFX
{
    public class NetworkedEffect : NetworkBehaviour
    {
        [SerializeField] private string identifier;
        
        public string Identifier => identifier;
        
        [SerializeField] private UnityEvent onEffectStart = new UnityEvent();
        [SerializeField] private UnityEvent onEffectStop = new UnityEvent();
        
        public EffectTargets EffectTargets
        {
            get => effectTargets;
            set => effectTargets = value;
        }
        
        public UnityEvent OnEffectStart => onEffectStart;
        public UnityEvent OnEffectStop => onEffectStop;
        
        [SerializeField] public EffectTargets effectTargets = EffectTargets.All;
        [Networked(OnChanged = nameof(OnStartEffect))] private int StartEffectCounter { get; set; }
        [Networked(OnChanged = nameof(OnStopEffect))] private int StopEffectCounter { get; set; }

        [Preserve]
        public static void OnStartEffect(Changed<NetworkedEffect> changed)
        {
            if (CheckOnChangedTargets(changed)) return;
            
            changed.LoadOld();
            int oldCounter = changed.Behaviour.StartEffectCounter;
            changed.LoadNew();
            
            NetworkedEffect behaviour = changed.Behaviour;
            int newCounter = behaviour.StartEffectCounter;
            
            if (behaviour.onEffectStart.GetPersistentEventCount() > 0)
                Debug.Log("Start Effect: " + behaviour.onEffectStart.GetPersistentTarget(0));
            
            if (newCounter > oldCounter) behaviour.onEffectStart.Invoke();
        }
        
        [Preserve]
        public static void OnStopEffect(Changed<NetworkedEffect> changed)
        {
            if (CheckOnChangedTargets(changed)) return;
            
            changed.LoadOld();
            int oldCounter = changed.Behaviour.StopEffectCounter;
            changed.LoadNew();
            
            NetworkedEffect behaviour = changed.Behaviour;
            if (behaviour.StopEffectCounter > oldCounter) behaviour.onEffectStop.Invoke();
        }

        private static bool CheckOnChangedTargets(Changed<NetworkedEffect> changed)
        {
            switch (changed.Behaviour.EffectTargets)
            {
                case EffectTargets.StateAuthority:
                {
                    if (!changed.Behaviour.Object.HasStateAuthority) return true;
                    break;
                }
                case EffectTargets.InputAuthority:
                {
                    if (!changed.Behaviour.Object.HasInputAuthority) return true;
                    break;
                }
                case EffectTargets.Proxies:
                {
                    if (!changed.Behaviour.Object.IsProxy) return true;
                    break;
                }
                case EffectTargets.All:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return false;
        }

        public void StartEffect()
        {
            StartEffectCounter += 1;
        }
        
        public void StopEffect()
        {
            StopEffectCounter += 1;
        }
    }
}
#endif
