/*
 * Animated modal popups that stack in depth and share one dimming fader placed just behind the
 * topmost open popup. Spawn clones a prototype and marks the clone to pick its own z. While it
 * appears, the clone places itself ZStep in front of the last live popup in a static list, adds
 * itself to that list and scales up while fading in. Closing removes it from the list first, so
 * the fader moves behind the next popup down or hides when the list is empty, and then the popup
 * shrinks and fades out.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace ObvaLin
{
    public delegate void CloseHandler();

    public abstract class Popup : PopupBase
    {
        /// <summary>
        /// Depth gap between stacked popups; a new popup takes a z this much lower than the popup
        /// under it.
        /// </summary>
        public const float ZStep = 5;

        private const float FadeOpacity = 0.5f;

        /// <summary>
        /// The shared fader and its transform are set and cleared together; null means no fader is
        /// shown.
        /// </summary>
        private static Transform _fadeTransform;
        private static AnimatedFader _fade;
        [NonSerialized]
        protected bool _autoSetZ;

        /// <summary>
        /// Open popups in the order they were added; the last live entry is treated as the top one.
        /// </summary>
        private static List<Transform> _transforms = new List<Transform>(3);

        public static T Spawn<T>(T prototype) where T : Popup
        {
            return (T)Spawn((Popup)prototype);
        }

        public static Popup Spawn(Popup prototype)
        {
            var p = Instantiate(prototype, Vector3.zero, Quaternion.identity);
            // Only popups created through Spawn pick their own z in AppearCoroutine; others keep
            // the z they were given.
            p._autoSetZ = true;
            p.gameObject.SetActive(true);
            return p;
        }

        public static void AddFade(Transform t)
        {
            if (_fade == null)
            {
                // The fader sits 0.01 further along z than the popup and takes the popup's layer,
                // so it draws behind that popup and in front of the ones below.
                _fade = AnimatedFader.Create(t.position.z + 0.01f, null);
                _fade.Show(FadeOpacity);
                _fadeTransform = _fade.transform;
            }
            else
            {
                _fadeTransform.position = new Vector3(0, 0, t.position.z + 0.01f);
            }

            _fade.gameObject.layer = t.gameObject.layer;
            _fade.UpdateCamera();

            // Entries for destroyed popups are pruned before the new transform is added.
            for (int i = _transforms.Count - 1; i >= 0; i--)
            {
                if (!_transforms[i])
                    _transforms.RemoveAt(i);
            }

            _transforms.Add(t);
        }

        /// <summary>
        /// Removes the given transform and any destroyed entries. An empty list hides and drops the
        /// fader; otherwise the fader is moved behind the new last entry, or created again if it
        /// was gone.
        /// </summary>
        public static void RemoveFade(Transform t)
        {
            for (int i = _transforms.Count - 1; i >= 0; i--)
            {
                var tt = _transforms[i];
                if (tt == null || tt == t) _transforms.RemoveAt(i);
            }

            if (_transforms.Count == 0)
            {
                if (_fadeTransform != null)
                {
                    _fade.Hide();
                    _fade = null;
                    _fadeTransform = null;
                }
                return;
            }

            var z = _transforms[_transforms.Count - 1].position.z + 0.01f;
            if (_fade == null)
            {
                _fade = AnimatedFader.Create(z, null);
                _fade.Show(FadeOpacity);
                _fadeTransform = _fade.transform;
            }
            else
            {
                _fadeTransform.position = new Vector3(0, 0, z);
            }

            _fade.gameObject.layer = _transforms[_transforms.Count - 1].gameObject.layer;
            _fade.UpdateCamera();
        }

        public override void Close()
        {
            // The fade is released before the disappear animation starts, so the next popup down
            // gets the fader right away.
            RemoveFade(transform);
            base.Close();
        }

        protected override IEnumerator AppearCoroutine()
        {
            BeginAppear();
            // Starts just above zero opacity rather than at zero, and at 30% of the target scale
            // on x and y.
            opacityController.opacity = float.Epsilon;
            var tr = transform;
            var targetScale = tr.localScale;
            var startScale = new Vector3(0.3f * targetScale.x, 0.3f * targetScale.y, targetScale.z);
            tr.localScale = startScale;

            System.GC.Collect();

            yield return null;
            // wait fps
            int counter = 0;
            while (Utilities.WaitFps(ref counter)) yield return null;

            if (_autoSetZ)
            {

                // Starts from 20 and moves in front of the topmost live popup only (the loop stops
                // at the first live one): a popup at z = 10 gives z = 5. A full-screen
                // RolloutPopup's content can push it further forward, and the touch layer is then
                // moved to the same depth.
                var z = 20f;

                for (int i = _transforms.Count - 1; i >= 0; i--)
                {
                    var tt = _transforms[i];
                    if (!tt)
                        continue;
                    
                    var nz = tt.position.z - ZStep;
                    if (nz < z) z = nz;
                    break;
                }

                var roll = SingletonBehaviour<MainGame>.current.currentFullScreenPopup as RolloutPopup;

                if (roll && roll.content)
                {
                    var nz = roll.content.position.z - ZStep;
                    if (nz < z) z = nz;
                }

                var pos = tr.position;
                pos.z = z;
                tr.position = pos;
                AutoSingletonBehaviour<PPTouchManager>.current.UpdateLayer(touchLayer, z);
            }

            AddFade(tr);

            // Over 0.3 s, opacity rises linearly while the scale eases from 30% to full; the final
            // scale is set exactly after the loop.
            var t = Time.deltaTime;
            while (t < 0.3f)
            {
                var k = t / 0.3f;
                opacityController.opacity = Mathf.Lerp(float.Epsilon, 1, k);
                var s = Easings.easeInOutQuad(startScale.x, targetScale.x, k);
                var y = Easings.easeInOutQuad(startScale.y, targetScale.y, k);
                tr.localScale = new Vector3(s, y, targetScale.z);
                yield return null;
                t += Time.deltaTime;
            }

            tr.localScale = targetScale;

            EndAppear();
        }

        protected override IEnumerator DisappearCoroutine()
        {
            BeginDisappear();
            var tr = transform;
            var startScale = tr.localScale;
            // Shrinks to 30% and fades out over 0.22 s. The scale is not restored, because
            // EndDisappear destroys the object.
            var endScale = new Vector3(0.3f * startScale.x, 0.3f * startScale.y, startScale.z);
            tr.localScale = startScale;
            var t = 0f;
            while (t < 0.22f)
            {
                var k = t / 0.22f;
                opacityController.opacity = Mathf.Lerp(1, 0, k);
                var s = Easings.easeInOutQuad(startScale.x, endScale.x, k);
                var y = Easings.easeInOutQuad(startScale.y, endScale.y, k);
                tr.localScale = new Vector3(s, y, startScale.z);
                yield return null;
                t += Time.deltaTime;
            }

            EndDisappear();
        }
    }
}
