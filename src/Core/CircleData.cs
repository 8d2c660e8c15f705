/*
 * Pools the per-ring data of the level sequence so entries are reused rather than allocated again.
 * Obtain hands out a pooled entry or a new one, and Put or Free resets every field and stacks the
 * entry for the next Obtain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// One pooled entry of the level sequence. Put resets an entry and keeps it for Obtain to reuse.
    /// </summary>
    public class CircleData
    {
        private static readonly Stack<CircleData> _pool = new Stack<CircleData>();

        public Sprite circleSprite;
        public Sprite viewSprite;
        public Sprite otherBgSprite;
        public string text;
        public float textOffsetY;
        public float radius;
        public Vector3 scale = Vector3.one;
        public float speed;

        public static CircleData Obtain()
        {
            // A Stack returns the entry put back most recently.
            return _pool.Count > 0 ? _pool.Pop() : new CircleData();
        }

        /// <summary>
        /// Resetting here means an entry from Obtain always starts with null sprites, a null text,
        /// zero numbers and a scale of one.
        /// </summary>
        public static void Put(CircleData cd)
        {
            cd.circleSprite = null;
            cd.viewSprite = null;
            cd.otherBgSprite = null;
            cd.text = null;
            cd.textOffsetY = 0;
            cd.radius = 0;
            cd.scale = Vector3.one;
            cd.speed = 0;
            _pool.Push(cd);
        }

        public void Free()
        {
            Put(this);
        }
    }
}
