/*
 * Fades a coin sprite while it drifts upward, then destroys the object. FlyOut lowers opacity by
 * alphaPerSec and moves up by yPosPerSec each frame, both scaled by frame time; e.g. alphaPerSec 2
 * ends after about half a second.
 */
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
    public class CoinFlyOut : MonoBehaviour
    {
        public PPSprite sprite;
        public float alphaPerSec;
        public float yPosPerSec;
        private Transform _transform;

        private void Start()
        {
            this._transform = this.transform;
            this.StartCoroutine(this.FlyOut());
        }

        public IEnumerator FlyOut()
        {
            while (this.gameObject != null && this.sprite.opacity > 0f)
            {
                this.sprite.opacity -= this.alphaPerSec * Time.deltaTime;
                this._transform.Translate(0.0f, this.yPosPerSec * Time.deltaTime, 0.0f);
                yield return null;
            }
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
