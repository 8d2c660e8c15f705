/*
 * Moves the background up by half of each rise of the camera while the game is in Run, for a
 * slower parallax layer. RestMoveBg puts it back where Awake found it. Awake caches the main
 * camera, so the camera must exist before this object is built.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>Scene singleton set in Awake: the background, which follows the camera up at half its pace during Run.</summary>
    public class BgManager : MonoBehaviour
    {
        public static BgManager inst;
        private Transform _transform;
        private Transform _cameraTransform;
        private Vector3 _startPos;
        private float _lastCameraY;

        void Awake()
        {
            inst = this;
            _transform = transform;
            _startPos = _transform.position;
            _cameraTransform = Camera.main.transform;
        }

        public void RestMoveBg()
        {
            _transform.position = _startPos;
        }

        void Update()
        {
            float cameraY = _cameraTransform.position.y;
            if (GameManagers.inst.IsRun())
            {
                // The camera moving up 2 units in a frame moves the background up 1.
                _transform.position += new Vector3(0, (cameraY - _lastCameraY) * .5f, 0);
            }

            // This is updated on every frame, even outside Run, so the first Run frame moves only
            // by that frame's camera change and not by all the movement since the last run.
            _lastCameraY = cameraY;
        }
    }
}
