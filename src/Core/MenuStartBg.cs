using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>Scene singleton set in Awake: the menu's start scenery, moved out below the view while a game runs.</summary>
    public class MenuStartBg : MonoBehaviour
    {
        public static MenuStartBg inst;
        private Transform _transform;
        private Vector3 _startPos;

        void Awake()
        {
            inst = this;
            _transform = transform;
            _startPos = _transform.position;
        }

        public void StartGame()
        {
            _transform.position = _startPos + new Vector3(0, -20, 0);
        }

        public void Home()
        {
            _transform.position = _startPos;
        }
    }
}
