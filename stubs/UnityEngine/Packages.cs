// Stand-in for the engine's packages that src/ calls: the Input System (actions, settings,
// TrackedPoseDriver), XR Interaction Toolkit's CardinalUtility, URP's post-effect volumes and
// TextMeshPro. None of them can be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>`started` when the value leaves zero, `performed` on every change, while enabled.</summary>
    public class InputAction
    {
        private Vector2 _value;

        public InputAction(string name) => this.name = name;

        public string name { get; }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        public void Dispose()
        {
            Disable();
            started = null;
            performed = null;
        }

        public T ReadValue<T>() where T : struct => new CallbackContext(enabled ? _value : Vector2.zero).ReadValue<T>();

        /// <summary>Device-only: the control's new value (a button's or trigger's in x).</summary>
        public void SetValue(Vector2 value)
        {
            Vector2 old = _value;
            _value = value;
            if (!enabled || old == value) return;
            var context = new CallbackContext(value);
            if (old == Vector2.zero) started?.Invoke(context);
            performed?.Invoke(context);
        }

        public readonly struct CallbackContext
        {
            private readonly Vector2 _value;

            internal CallbackContext(Vector2 value) => _value = value;

            public T ReadValue<T>() where T : struct => _value is T vector ? vector : (T)(object)_value.x;
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputAction> _actions = new();

        /// <summary>
        /// A name that is not in the asset gives null here, unlike the Input System's indexer,
        /// which throws a KeyNotFoundException.
        /// </summary>
        public InputAction this[string actionName] => _actions.FirstOrDefault(a => a.name == actionName);

        /// <summary>Host-only: an action of the asset, such as "left/trigger".</summary>
        public InputAction AddAction(string actionName)
        {
            var action = new InputAction(actionName);
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(a => a.Enable());

        public void Disable() => _actions.ForEach(a => a.Disable());
    }

    public struct InputActionProperty
    {
        public InputActionProperty(InputAction action) => this.action = action;

        public InputAction action { get; }
    }

    public class InputSettings
    {
        /// <summary>
        /// Fixed at 0.5 and read-only here, unlike the Input System, where it is a settable
        /// setting.
        /// </summary>
        public float defaultButtonPressPoint => 0.5f;
    }

    public static class InputSystem
    {
        public static InputSettings settings { get; } = new();
    }
}

namespace UnityEngine.InputSystem.XR
{
    /// <summary>Marks the rig's headset transform; the scripted device moves it.</summary>
    public class TrackedPoseDriver : MonoBehaviour
    {
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public enum Cardinal
    {
        North,
        South,
        East,
        West
    }

    public static class CardinalUtility
    {
        /// <summary>North +y, East +x, South -y, West -x: the one nearest the value's direction.</summary>
        public static Cardinal GetNearestCardinal(Vector2 value) =>
            Mathf.Abs(value.x) > Mathf.Abs(value.y)
                ? value.x > 0 ? Cardinal.East : Cardinal.West
                : value.y >= 0 ? Cardinal.North : Cardinal.South;
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeParameter<T>
    {
        public T value { get; set; }

        public bool overrideState { get; set; }

        public override string ToString() => $"{value}";
    }

    public class FloatParameter : VolumeParameter<float>
    {
    }

    public class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> _components = new();

        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = new T();
            _components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = _components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        private VolumeProfile _profile;

        public float priority { get; set; }

        public float weight { get; set; } = 1f;

        public VolumeProfile profile => _profile ??= new VolumeProfile();
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure { get; } = new();
    }

    /// <summary>
    /// Empty here: the real URP Vignette has parameters such as intensity, which this stub lacks.
    /// </summary>
    public class Vignette : VolumeComponent
    {
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text { get; set; } = "";
    }
}
