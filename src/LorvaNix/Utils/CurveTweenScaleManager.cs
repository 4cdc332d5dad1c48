/*
 * Reuses the base coroutine and curves but reads and writes localScale. A scale tween and a
 * position tween of one transform therefore run side by side, each in its own manager's
 * dictionary.
 */
using UnityEngine;

namespace LorvaNix.Utils
{
    /// <summary>
    /// Tweens localScale the way CurveTweenManager tweens position.
    /// </summary>
    public class CurveTweenScaleManager : CurveTweenManager
    {
        public static new CurveTweenScaleManager Instance;

        void Awake()
        {
            Instance = this;
        }

        protected override Vector3 GetValue(Transform target)
        {
            return target.localScale;
        }

        protected override void SetValue(Transform target, Vector3 value)
        {
            target.localScale = value;
        }
    }
}
