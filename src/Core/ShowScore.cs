using engine.pools;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>The score popup in the world: "+N" rises for 0.8 s and goes back to its pool.</summary>
    public class ShowScore : MonoBehaviour
    {
        public string _text;
        private float _time;

        public void Show(int score, Vector2 pos)
        {
            _text = "+" + score;
            _time = 0;
            transform.position = pos;
        }

        void Update()
        {
            _time += Time.deltaTime;
            transform.position += new Vector3(0, Time.deltaTime, 0);
            if (_time >= .8f)
            {
                GameObjectPool.Free(gameObject);
            }
        }
    }
}
