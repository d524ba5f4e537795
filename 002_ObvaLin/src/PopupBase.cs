/*
 * Base lifecycle for popups: configure, wait for loading, appear, close, disappear and destroy,
 * with virtual hooks at each stage and a static count of live popups. Awake adds a full-screen
 * touch layer and preloads the sprite's bundle if no preload was requested yet. Start waits until
 * texture, sound and subclass loading finish, then runs the appear coroutine unless Close has
 * already been called. Close runs the disappear coroutine, whose end releases the sprite bundles
 * and destroys the object. The base appear and disappear run synchronously and return null, so no
 * coroutine is started for them.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin
{
    public abstract class PopupBase : MonoBehaviour
    {
        /// <summary>
        /// Incremented in Awake and decremented in OnDestroy, so it counts popups that have been
        /// created and not yet destroyed.
        /// </summary>
        private static int _popups;
        [SerializeField]
        protected PPOpacityController opacityController;
        [SerializeField]
        protected PPSpriteBundle[] spriteBundles;

        protected bool isReady;
        protected string _currentEvent;
        /// <summary>
        /// The running appear or disappear coroutine, kept so Close can stop an appear that is
        /// still running before it starts disappearing.
        /// </summary>
        protected IEnumerator _currentCoroutine;
        protected bool _isDone;
        private TouchLayerArea _touchLayerArea;
        private bool _requireTextureUnload;

        public static int popupsCount { get { return _popups; } }

        public bool isVisible { get; protected set; }

        public bool isAppeared { get; protected set; }

        public PPTouchLayer touchLayer { get { return _touchLayerArea.Layer; } }

        protected void CloseHandler(PPButtonBase button)
        {
            Close();
        }

        protected virtual void Awake()
        {
            _popups++;
            _touchLayerArea = gameObject.AddComponent<TouchLayerArea>();
            _touchLayerArea.FullScreen = true;
            OnPreConfigure();
            var sprite = GetComponent<PPSprite>();
            if (sprite != null && sprite.spriteBundle != null && !sprite.spriteBundle.IsPreloadRequested())
            {
                sprite.spriteBundle.Preload();
                // Records that this popup requested the preload, so Destroy asks to unload only
                // bundles it loaded itself.
                _requireTextureUnload = true;
            }
        }

        protected virtual IEnumerator Start()
        {
            if (opacityController != null) opacityController.opacity = 0;
            OnConfigure();

            // Waits at least one frame, then keeps waiting while the texture manager, the sound
            // manager or CheckResourceLoading reports loading; CheckLoading is polled only after
            // that.
            do yield return null;
            while (GlobalSingleton<PPTextureManager>.current.isLoading ||
                GlobalSingleton<PPSoundManager>.current.isLoading ||
                CheckResourceLoading());

            while (CheckLoading()) yield return null;
            // Close may have run while loading, in which case the popup never appears.
            if (_isDone) yield break;

            isReady = true;
            _currentCoroutine = AppearCoroutine();

            if (_currentCoroutine != null)
            {
                StartCoroutine(_currentCoroutine);
            }
        }

        protected virtual bool CheckResourceLoading()
        {
            return false;
        }

        protected virtual bool CheckLoading()
        {
            return false;
        }

        protected virtual void OnDestroy()
        {
            _popups--;
        }

        public virtual void Close()
        {
            // _isDone makes repeated calls do nothing. OnClose runs after any appear coroutine is
            // stopped and before the disappear starts.
            if (_isDone) return;
            isReady = false;
            _isDone = true;
            if (_currentCoroutine != null)
            {
                StopCoroutine(_currentCoroutine);
                _currentCoroutine = null;
            }
            OnClose();
            isVisible = false;
            _currentCoroutine = DisappearCoroutine();
            if (_currentCoroutine != null)
            {
                StartCoroutine(_currentCoroutine);
            }
        }

        protected virtual void OnPreConfigure()
        {
        }

        protected virtual void OnConfigure()
        {
        }

        protected virtual void OnOpen()
        {
        }

        protected virtual void OnAppear()
        {
        }

        protected virtual void OnClose()
        {
        }

        protected virtual IEnumerator AppearCoroutine()
        {
            BeginAppear();
            EndAppear();
            return null;
        }

        protected virtual IEnumerator DisappearCoroutine()
        {
            BeginDisappear();
            EndDisappear();
            return null;
        }

        /// <summary>
        /// Hook order over a popup's life: OnPreConfigure in Awake, OnConfigure in Start, OnOpen
        /// here, OnAppear at EndAppear and OnClose in Close.
        /// </summary>
        protected void BeginAppear()
        {
            isVisible = true;
            OnOpen();
        }

        protected void EndAppear()
        {
            isAppeared = true;
            opacityController.opacity = 1;
            _currentCoroutine = null;
            OnAppear();
        }

        protected void BeginDisappear()
        {
            isAppeared = false;
        }

        protected void EndDisappear()
        {
            opacityController.opacity = 0;
            _currentCoroutine = null;
            // Every disappear path ends here, so overrides of DisappearCoroutine must call
            // EndDisappear or the object is never destroyed.
            Destroy();
        }

        /// <summary>
        /// Marks the sprite's bundle for unloading only when this popup preloaded it, along with
        /// every assigned bundle in spriteBundles, then destroys the object.
        /// </summary>
        protected virtual void Destroy()
        {
            if (_requireTextureUnload)
            {
                var sprite = GetComponent<PPSprite>();
                if (sprite && sprite.spriteBundle != null)
                {
                    sprite.spriteBundle.RequireUnload();
                }
            }

            if (spriteBundles != null)
            {
                for (int i = 0; i < spriteBundles.Length; i++)
                {
                    if (spriteBundles[i])
                         spriteBundles[i].RequireUnload();
                }
            }

            Destroy(gameObject);
        }
    }
}
