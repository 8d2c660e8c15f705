using engine.pools;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>The combo popup in the world: "combo xN" rises for 0.8 s and goes back to its pool.</summary>
    public class Combo : MonoBehaviour
    {
        public string _text;
        private float _time;

        public void SetCombo(int comboCnt)
        {
            _text = "combo x" + comboCnt;
            _time = 0;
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
