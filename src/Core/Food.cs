using engine.pools;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// Food at a ring's edge. Eaten food sets _isPow, stops colliding and flies to the main view's pow
    /// count at the top left of the screen, adds one to it and frees itself.
    /// </summary>
    public class Food : MonoBehaviour
    {
        public Transform _transform;
        public Collider2D _collider;
        public int _idx;
        public CircleGroundLine _circleGroundLine;
        public bool _isPow;
        public bool _isFree;
        private float _rotation;
        private bool _isAutoRotate;

        void Awake()
        {
            _transform = transform;
            _collider = GetComponent<Collider2D>();
        }

        public float Radius
        {
            get { return .25f; }
        }

        public void StartAutoRunRoate()
        {
            _isAutoRotate = true;
        }

        public void Eat()
        {
            _isPow = true;
            _collider.enabled = false;
        }

        void Update()
        {
            if (_isAutoRotate)
            {
                _rotation += 90 * Time.deltaTime;
            }

            if (_isPow)
            {
                Camera camera = Camera.main;
                float halfHeight = camera.orthographicSize;
                float halfWidth = halfHeight * Screen.width / Screen.height;
                Vector3 powPos = camera.transform.position + new Vector3(-halfWidth, halfHeight, 0);
                _transform.position = Vector3.MoveTowards(_transform.position, powPos, 20 * Time.deltaTime);
                if ((_transform.position - powPos).magnitude < .01f)
                {
                    PlayerData.inst._powCnt++;
                    Free();
                }
            }
        }

        /// <summary>Back to its pool, and off its circle, so a recycled circle leaves it alone.</summary>
        public void Free()
        {
            if (!_isFree)
            {
                _isFree = true;
                if (_circleGroundLine != null && _circleGroundLine._food == this)
                {
                    _circleGroundLine._food = null;
                }

                GameObjectPool.Free(gameObject);
            }
        }
    }
}
