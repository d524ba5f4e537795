/*
 * Top-bar counters for shells, stars, turtles and amber, refreshed from GameCore's display counts
 * once at Start and on every RecourcesChanged event. During the hats tutorial stage, it also waits
 * for sub-stage 4. It then puts the tutorial's add-money particle on each counter whose resource
 * either Panama hat costs.
 */
using UnityEngine;
using System.Collections;
using ObvaLin.Core;

namespace ObvaLin
{
	public class TopResourcesPanel : MonoBehaviour
	{
        public PPTextMesh shellCount;
        public PPTextMesh starCount;
        public PPTextMesh turtleCount;
        public PPTextMesh amberCount;

        private void Start()
        {
            GlobalSingleton<GameCore>.current.RecourcesChanged.AddListener(OnResourcesChanged);
            // Called once directly so the counters are correct before the first change event.
            OnResourcesChanged(GlobalSingleton<GameCore>.current);

            if (GlobalSingleton<GameCore>.current.tutorialData.stage == Tutorial.TUTORIAL_HATS)
            {
                StartCoroutine(WaitForResourcesRecieve());
            }
        }


        public IEnumerator WaitForResourcesRecieve()
        {
            // Polls every frame; it is started only when Start found the tutorial in the hats
            // stage.
            while (GlobalSingleton<GameCore>.current.tutorialData.subStage != 4)
                yield return null;

            var hatMan = GameData.Tables.GetHatByName("PanamaMan");
            var hatWoman = GameData.Tables.GetHatByName("PanamaWoman");

            // A particle is spawned for a counter only if the man's or the woman's hat costs more
            // than zero of that resource, so up to four can appear.
            if (Mathf.Max(hatMan.shellsCost, hatWoman.shellsCost) > 0)
            {
                GameObject particle = Instantiate(MainGame.current.tutorial.addMoneyParticle);
                // Parented to the counter and given the prefab's own local position as its offset
                // there.
                particle.transform.parent = shellCount.transform;
                particle.transform.localPosition = MainGame.current.tutorial.addMoneyParticle.transform.localPosition;
            }
            if (Mathf.Max(hatMan.starsCost, hatWoman.starsCost) > 0)
            {
                GameObject particle = Instantiate(MainGame.current.tutorial.addMoneyParticle);
                particle.transform.parent = starCount.transform;
                particle.transform.localPosition = MainGame.current.tutorial.addMoneyParticle.transform.localPosition;
            }
            if (Mathf.Max(hatMan.turtleCost, hatWoman.turtleCost) > 0)
            {
                GameObject particle = Instantiate(MainGame.current.tutorial.addMoneyParticle);
                particle.transform.parent = turtleCount.transform;
                particle.transform.localPosition = MainGame.current.tutorial.addMoneyParticle.transform.localPosition;
            }
            if (Mathf.Max(hatMan.amberCost, hatWoman.amberCost) > 0)
            {
                GameObject particle = Instantiate(MainGame.current.tutorial.addMoneyParticle);
                particle.transform.parent = amberCount.transform;
                particle.transform.localPosition = MainGame.current.tutorial.addMoneyParticle.transform.localPosition;
            }
        }

        /// <summary>
        /// Shows GameCore's display counts rather than any other totals.
        /// </summary>
        public void OnResourcesChanged(ObvaLin.Core.GameCore core)
        {
            shellCount.text = core.displayShells.ToString();
            starCount.text = core.displayStars.ToString();
            turtleCount.text = core.displayTurtles.ToString();
            amberCount.text = core.displayAmbers.ToString();
        }
	}
}
