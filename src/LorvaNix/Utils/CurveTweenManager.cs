/*
 * Each AddObject gives its tween a new id and records that id against the transform. It then
 * starts a coroutine that waits out the delay and moves the value from wherever it is at that
 * moment toward the target, once per frame. The coroutine runs only while its id is still the one
 * recorded, so a later AddObject for the same transform stops it at its next check. A finished
 * tween removes its own entry. GetValue and SetValue decide what is moved, which lets a subclass
 * tween something else.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LorvaNix.Utils
{
    /// <summary>
    /// Moves transforms to a target position over a time, after a delay, eased by a named curve
    /// ("Linear", "OutSine", "InElastic"). A new tween of a transform replaces its old one, and a
    /// destroyed transform drops out.
    /// </summary>
    public class CurveTweenManager : MonoBehaviour
    {
        public static CurveTweenManager Instance;

        Dictionary<Transform, int> currentTweens = new Dictionary<Transform, int>();
        int lastTweenId;

        void Awake()
        {
            Instance = this;
        }

        public void AddObject(Transform target, Vector3 targetValue, float time, float delay, string curve, bool unusedFlag1, bool unusedFlag2)
        {
            lastTweenId += 1;
            // Overwriting the entry stops any older coroutine on this transform, even one still
            // waiting out its delay, which then exits without moving anything.
            currentTweens[target] = lastTweenId;
            StartCoroutine(Tween(target, lastTweenId, targetValue, time, delay, curve));
        }

        IEnumerator Tween(Transform target, int tweenId, Vector3 targetValue, float time, float delay, string curve)
        {
            yield return new WaitForSeconds(delay);

            // The start is read after the delay, so any movement made during the delay becomes the
            // starting point.
            Vector3 startValue = GetValue(target);
            float startTime = Time.time;
            int currentId;
            while (target != null && currentTweens.TryGetValue(target, out currentId) && currentId == tweenId)
            {
                // A time of 0 or less jumps to the target in the first frame. Example: with time
                // 0.5 and 0.25 s gone, progress is 0.5, and Linear sets the midpoint.
                float progress = time > 0f ? Mathf.Clamp01((Time.time - startTime) / time) : 1f;
                SetValue(target, startValue + (targetValue - startValue) * Ease(curve, progress));
                if (progress >= 1f)
                {
                    // Only the tween that owns the entry gets here, because the loop condition has
                    // just matched its id.
                    currentTweens.Remove(target);
                    yield break;
                }
                yield return null;
            }
        }

        static float Ease(string curve, float t)
        {
            switch (curve)
            {
                case "OutSine":
                    return Mathf.Sin(t * Mathf.PI / 2f);
                case "InElastic":
                    // At 0 and 1 the formula is skipped, so the tween starts and ends exactly on
                    // its values. Between them the result dips slightly below 0 before rising to
                    // 1.
                    if (t <= 0f || t >= 1f)
                        return t;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * (2f * Mathf.PI / 3f));
                default:
                    return t;
            }
        }

        protected virtual Vector3 GetValue(Transform target)
        {
            return target.position;
        }

        protected virtual void SetValue(Transform target, Vector3 value)
        {
            target.position = value;
        }
    }
}
