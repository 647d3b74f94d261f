// Stand-in for UnityEngine.Transform: the engine can't be had here. A local pose under an optional
// parent; world values are composed from the parents (scale without shear).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        private Transform _parent;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up => rotation * Vector3.up;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 TransformPoint(Vector3 point) => position + TransformVector(point);

        public Vector3 InverseTransformPoint(Vector3 point) => InverseTransformVector(point - position);

        public Vector3 TransformVector(Vector3 vector) => rotation * Vector3.Scale(lossyScale, vector);

        public Vector3 InverseTransformVector(Vector3 vector) =>
            Vector3.Scale(Inverse(lossyScale), Quaternion.Inverse(rotation) * vector);

        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == _parent) return;
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            if (_parent != null) _parent.children.Remove(this);
            else gameObject.scene?.roots.Remove(gameObject);
            _parent = newParent;
            if (_parent != null)
            {
                _parent.children.Add(this);
                gameObject.scene = null;
            }
            else
            {
                // Unparenting puts the object among the roots of the active scene, whereas Unity
                // keeps it in the scene it already belonged to; the two agree here because this
                // stub's SceneManager holds a single active scene.
                gameObject.scene = SceneManager.GetActiveScene();
                gameObject.scene?.roots.Add(gameObject);
            }

            if (!worldPositionStays) return;
            localScale = _parent == null ? worldScale : Vector3.Scale(worldScale, Inverse(_parent.lossyScale));
            rotation = worldRotation;
            position = worldPosition;
        }

        /// <summary>A descendant by a path of names, such as "Camera Offset/Camera".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }

            return current;
        }

        private static Vector3 Inverse(Vector3 scale) =>
            new(scale.x == 0 ? 0 : 1 / scale.x, scale.y == 0 ? 0 : 1 / scale.y, scale.z == 0 ? 0 : 1 / scale.z);
    }
}
