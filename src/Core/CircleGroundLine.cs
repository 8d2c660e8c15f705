using engine.pools;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// The ring prefab's behaviour: a ring the ball stands inside, with a planet or cloud view in it and
    /// the planet's name as a label.
    /// </summary>
    public class CircleGroundLine : MonoBehaviour
    {
        public Transform _transform;
        public Collider2D _collider;
        public Food _food;
        public int _idx;
        public float _speed;
        public bool _isFree;

        /// <summary>How far the ring has turned, in degrees; the ball on it turns with it.</summary>
        public float _rotation;

        public string _text;
        public float _textOffsetY;
        private Sprite _circleSprite;
        private Sprite _viewSprite;
        private Vector3 _viewScale;
        private Sprite _otherBgSprite;
        private float _viewRotation;
        private bool _isAutoRotate;
        private float _rotateTime;

        void Awake()
        {
            _transform = transform;
            _collider = GetComponent<Collider2D>();
        }

        public float Radius
        {
            get { return _circleSprite.bounds.size.x / 2; }
        }

        public Vector3 GetCenterPoint()
        {
            return _transform.position;
        }

        public void SetCircleSprite(Sprite sprite)
        {
            _circleSprite = sprite;
        }

        public void SetCirclePos(Vector2 pos)
        {
            _transform.position = pos;
        }

        public void SetViewSprite(Sprite sprite, Vector3 scale, string text, float textOffsetY, Sprite otherBgSprite)
        {
            _viewSprite = sprite;
            _viewScale = scale;
            _text = text;
            _textOffsetY = textOffsetY;
            _otherBgSprite = otherBgSprite;
        }

        /// <summary>The view's own slow spin.</summary>
        public void StartAutoRunRoate()
        {
            _isAutoRotate = true;
        }

        /// <summary>
        /// The ring turns at _speed degrees a second for the next 0.1 s; the pass that calls this runs
        /// every 0.1 s for rings in view, so rings out of view stand still.
        /// </summary>
        public void RunRotate()
        {
            _rotateTime = .1f;
        }

        void Update()
        {
            if (_isAutoRotate)
            {
                _viewRotation += 20 * Time.deltaTime;
            }

            if (_rotateTime > 0)
            {
                _rotateTime -= Time.deltaTime;
                _rotation -= _speed * Time.deltaTime;
            }
        }

        public void SetColliderEnable(bool isEnable)
        {
            _collider.enabled = isEnable;
        }

        public void Free()
        {
            if (!_isFree)
            {
                _isFree = true;
                GameObjectPool.Free(gameObject);
            }
        }
    }
}
