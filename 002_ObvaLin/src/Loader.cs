/*
 * Shows a full-screen loading overlay, fades it in, switches to a named level and survives that
 * level change until Hide fades it out and destroys it. LoadLevel creates the overlay from a
 * Resources prefab and sets the target level. FinishLoading returns an existing overlay, or
 * creates one that starts fully opaque. Awake sizes an orthographic camera and a background quad
 * to the screen; Start runs the fade-in and the level load; Hide releases textures, collects
 * garbage and fades out.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ObvaLin
{
    public class Loader : MonoBehaviour
    {
        [SerializeField]
        protected PPOpacityController _opacityController;
        [SerializeField]
        protected PPBackgroundArea _background;
        [SerializeField]
        protected PPSpriteBundle _spriteBundle;
        [SerializeField]
        protected Camera _camera;

        /// <summary>
        /// Set by LoadLevel just after Instantiate, which is before Start reads it.
        /// </summary>
        private string _levelToLoad;
        /// <summary>
        /// True only for an overlay made by FinishLoading, which skips the fade-in in Start.
        /// </summary>
        private bool _finishLoading;

        public static void LoadLevel(string levelName)
        {
            var pref = Resources.Load("Prefabs/Loader");
            var loader = ((GameObject)Instantiate(pref, Vector3.zero, Quaternion.identity)).GetComponent<Loader>();
            loader._levelToLoad = levelName;
        }

        /// <summary>
        /// When an overlay already exists it is returned as it is; a new one has no level set, so
        /// its Start ends with the "No level to load" warning.
        /// </summary>
        public static Loader FinishLoading()
        {
            var loader = (Loader)FindObjectOfType(typeof(Loader));
            if (loader == null)
            {
                var pref = Resources.Load("Prefabs/Loader");
                loader = ((GameObject)Instantiate(pref, Vector3.zero, Quaternion.identity)).GetComponent<Loader>();
                loader._finishLoading = true;
            }
            return loader;
        }

        public YieldInstruction Hide()
        {
            return StartCoroutine("DoHide");
        }

        void Awake()
        {
            // Half the screen height becomes the orthographic size, so the view is one world unit
            // per screen pixel tall, or one unit per two pixels when isRetina halves it.
            var height = 0.5f * Screen.height;
            if (AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina) height *= 0.5f;
            const float uvHeight = 1;
            // The UV width scales with the camera aspect; at an aspect equal to the constant,
            // uvWidth is 1 and the rect spans 0..1 on both axes.
            var uvWidth = (_camera.aspect / 1.7760416f);
            _background.uvArea = new Rect(0.5f * (1 - uvWidth), 0.5f * (1 - uvHeight), uvWidth, uvHeight);
            _background.size = new Vector2(2 * height * _camera.aspect, 2 * height);
            // ext is the UV extent of one world unit. The UV area grows by that much on each side
            // while the quad grows by one unit on each side, so the texture scale stays the same.
            var ext = _background.uvArea.width / _background.size.x;
            _background.uvArea.x -= ext;
            _background.uvArea.width += 2 * ext;
            ext = _background.uvArea.height / _background.size.y;
            _background.uvArea.y -= ext;
            _background.uvArea.height += 2 * ext;
            _background.size.x += 2;
            _background.size.y += 2;
            _camera.orthographicSize = height;
        }

        IEnumerator Start()
        {
            // Keeps the overlay alive through Application.LoadLevel so Hide can fade it out in the
            // next level.
            DontDestroyOnLoad(gameObject);
            if (_finishLoading)
            {
                _background.opacity = 1;
                _opacityController.opacity = 1;
                if (!string.IsNullOrEmpty(_levelToLoad))
                    yield return null;
            }
            else
            {
                // wait fps
                int counter = 0;
                while (PPUtilities.WaitFps(ref counter)) yield return null;

                var t = 0f;
                _opacityController.opacity = 0;
                // The background fades in over 0.3 s, and the controller starts at 0.05 s and
                // reaches 1 at 0.3 s. At t = 0.175 the background is at about 0.58 and the
                // controller at 0.5.
                while (t < 0.3f)
                {
                    _background.opacity = t / 0.3f;
                    if (t > 0.05f)
                    {
                        _opacityController.opacity = (t - 0.05f) / 0.25f;
                        if (t >= 0.3f)
                            _opacityController.opacity = 1;
                    }
                    yield return null;
                    t += Time.deltaTime;
                }
            }

            // Forces both opacities to 1, because the loop ends on a frame that may fall short of
            // the exact end values.
            _background.opacity = 1;
            _opacityController.opacity = 1;

            if (!string.IsNullOrEmpty(_levelToLoad))
            {
                Application.LoadLevel(_levelToLoad);
            }
            else
            {
                Debug.LogWarning("No level to load");
            }
        }

        private IEnumerator DoHide()
        {
            if (_spriteBundle)
                _spriteBundle.RequireUnload();
            _background.RequireUnload();
            // Sprite bundles are marked for unloading first, so that UnloadUnusedAssets can
            // release their textures before the collection runs.
            yield return Resources.UnloadUnusedAssets();
            // Garbage
            yield return null;
            GC.Collect();

            // wait fps
            int counter = 0;
            while (PPUtilities.WaitFps(ref counter)) yield return null;

            // Fades out over 0.4 s. The background falls linearly, and the controller falls from 1
            // at t = 0.4 to 0 at t = 0.1; below that it keeps its last value until both are set to
            // 0.
            var t = 0.4f;
            while (t > 0)
            {
                _background.opacity = t / 0.4f;
                if (t > 0.1f)
                {
                    _opacityController.opacity = (t - 0.1f) / 0.3f;
                }
                yield return null;
                t -= Time.deltaTime;
            }

            _opacityController.opacity = 0;
            _background.opacity = 0;
            Destroy(gameObject);
        }
    }
}
