using System;
using FairyGUI;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// Scene singleton set in Awake: the ball. It stands on the inner ground of a ring and turns with
    /// it. During Run a tap off the UI launches it straight outward from the ring's center; in flight it
    /// eats the food it reaches and lands on the next ring it enters.
    /// </summary>
    public class Player : MonoBehaviour
    {
        public static Player inst;
        public Transform _transform;
        public float _radius = .2f;
        public float _flySpeed = 15f;
        public float _riseSpeed = 6f;

        private Camera _camera;
        private Vector3 _startPos;
        private Vector3 _cameraStartPos;
        private CircleGroundLine _atCircle;
        private CircleGroundLine _lastCircle;
        private CircleGroundLine _firstTarget;
        private CircleGroundLine _deathCircle;

        /// <summary>The ball's angle on _atCircle, in degrees, less the ring's own turn.</summary>
        private float _standAngle;

        private Vector2 _flyDir;
        private bool _isFly;
        private bool _isEatFood;
        private int _combo;
        private bool _isMoveCamera;

        void Awake()
        {
            inst = this;
            _transform = transform;
            _camera = Camera.main;
            _startPos = _transform.position;
            _cameraStartPos = _camera.transform.position;
        }

        /// <summary>The ball's place on the menu, under the first circle, with the camera at its start.</summary>
        public void InitStartGamePos()
        {
            ClearData();
            _isMoveCamera = false;
            _transform.position = _startPos;
            _transform.gameObject.SetActive(true);
            _camera.transform.position = _cameraStartPos;
            _camera.orthographicSize = GameManagers.inst.GetInitCameraOrthoSize();
        }

        public void ClearData()
        {
            _atCircle = null;
            _lastCircle = null;
            _firstTarget = null;
            _deathCircle = null;
            _isFly = false;
            _isEatFood = false;
            _combo = 0;
        }

        /// <summary>The ball rises into cg, stands on its inner ground, and then the game enters Run.</summary>
        public void MoveFirstTarget(CircleGroundLine cg)
        {
            _firstTarget = cg;
            StartMoveCamera();
        }

        /// <summary>From now on the camera follows the ball up the chain during Run.</summary>
        public void StartMoveCamera()
        {
            _isMoveCamera = true;
        }

        /// <summary>The ball stands on cg's inner ground, on its own side of cg's center, and turns with it.</summary>
        public void InitPlayerCircelGroundInside(CircleGroundLine cg)
        {
            Vector2 dir = (Vector2) _transform.position - (Vector2) cg.GetCenterPoint();
            _standAngle = MathF.Atan2(dir.y, dir.x) * 180 / MathF.PI - cg._rotation;
            _atCircle = cg;
            _isFly = false;
            StandOnCircle();
        }

        public CircleGroundLine GetDeathAtCircle()
        {
            return _deathCircle;
        }

        /// <summary>The ball stops and hides; the circle it left is kept for a revive.</summary>
        public void Death()
        {
            _deathCircle = _lastCircle;
            _isFly = false;
            _transform.gameObject.SetActive(false);
        }

        private void StandOnCircle()
        {
            float angle = (_standAngle + _atCircle._rotation) * MathF.PI / 180;
            float r = _atCircle.Radius - _radius;
            _transform.position = _atCircle.GetCenterPoint() + new Vector3(MathF.Cos(angle) * r, MathF.Sin(angle) * r, 0);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (_firstTarget != null)
            {
                Vector3 target = _firstTarget.GetCenterPoint() + new Vector3(0, _radius - _firstTarget.Radius, 0);
                _transform.position = Vector3.MoveTowards(_transform.position, target, _riseSpeed * dt);
                if (_transform.position.y >= target.y)
                {
                    InitPlayerCircelGroundInside(_firstTarget);
                    _firstTarget = null;
                    GameManagers.inst.SwitchMainToRun();
                }

                return;
            }

            if (!GameManagers.inst.IsRun())
            {
                return;
            }

            if (_atCircle != null)
            {
                StandOnCircle();
                if (Input.GetMouseButtonDown(0) && !Stage.isTouchOnUI)
                {
                    _flyDir = ((Vector2) _transform.position - (Vector2) _atCircle.GetCenterPoint()).normalized;
                    _atCircle.SetColliderEnable(false);
                    _lastCircle = _atCircle;
                    _atCircle = null;
                    _isFly = true;
                }
            }

            if (_isFly)
            {
                Fly(dt);
            }

            if (_isMoveCamera && _atCircle != null)
            {
                Vector3 cameraPos = _camera.transform.position;
                float y = _atCircle.GetCenterPoint().y + _atCircle.Radius;
                if (y > cameraPos.y)
                {
                    cameraPos.y += (y - cameraPos.y) * MathF.Min(1, 5 * dt);
                    _camera.transform.position = cameraPos;
                }
            }
        }

        private void Fly(float dt)
        {
            _transform.position += (Vector3) (_flyDir * (_flySpeed * dt));
            Vector2 pos = _transform.position;
            for (int i = 0; i < GameManagers.inst.CircleCount; i++)
            {
                CircleGroundLine cg = GameManagers.inst.GetCircleByList(i);
                Food food = cg._food;
                if (food != null && food._collider.enabled &&
                    (pos - (Vector2) food._transform.position).magnitude <= _radius + food.Radius)
                {
                    food.Eat();
                    _isEatFood = true;
                }

                if (cg._collider.enabled && (pos - (Vector2) cg.GetCenterPoint()).magnitude <= cg.Radius)
                {
                    Land(cg);
                    return;
                }
            }

            Vector3 view = _camera.WorldToViewportPoint(pos);
            if (view.x < 0 || view.x > 1 || view.y < 0 || view.y > 1)
            {
                GameManagers.inst.GameOver();
            }
        }

        /// <summary>
        /// The combo is one more than the last when food was eaten since the last landing, else 1, and
        /// the score grows by it.
        /// </summary>
        private void Land(CircleGroundLine cg)
        {
            InitPlayerCircelGroundInside(cg);
            _combo = _isEatFood ? _combo + 1 : 1;
            _isEatFood = false;
            PlayerData.inst._score += _combo;
            GameManagers.inst.Show_Score(_combo, _transform.position);
            if (_combo >= 2)
            {
                GameManagers.inst.ShowCombo(_combo, _transform.position);
            }
        }
    }
}
