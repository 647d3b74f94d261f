#if !SERVER_BUILD
using UnityEngine;

namespace VFX 
{
    public partial class BorderInstanceHandler : MonoBehaviour
    {
        [SerializeField] private Renderer borderPrefab;
        
        private static readonly int PlayerPosition = Shader.PropertyToID("_PlayerPosition");
        private Renderer _borderInstance;
        private bool _customPosition;

        private Material _material;

        public Vector3 BorderScale => borderPrefab.gameObject.transform.localScale;

        private void Start()
        {
            _borderInstance =
                Instantiate(borderPrefab, Vector3.zero, Quaternion.identity);
            _borderInstance.name = transform.name + "_Border";
            _material = _borderInstance.material;
        }

        private void LateUpdate()
        {
            if (!_customPosition)
            {
                _position = transform.position;
            }
            _material.SetVector(PlayerPosition, _position);
        }

        private void OnDestroy()
        {
            if (_borderInstance != null)
            {
                Destroy(_borderInstance.gameObject);
            }
        }

        public void SetCustomPosition(Vector3 position)
        {
            _customPosition = true;
            _position = position;
        }
    }
}
#endif
