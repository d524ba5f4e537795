/*
 * Checks that summoning the tutorial fade twice for the same transform leaves the fader at the
 * tutorial's configured depth and at height zero.
 */
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class TutorialTests
    {
        [Fact]
        public void ASecondSummonKeepsTheFadeAtItsDepth()
        {
            GameTestHost.Start();
            var tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
            var anna = new GameObject("Anna").transform;
            tutorial.AddFade(anna);
            // The second call with the same target is the case under test; the fader found
            // afterwards must still sit at faderZ.
            tutorial.AddFade(anna);

            var fade = (AnimatedFader)Object.FindObjectOfType(typeof(AnimatedFader));
            Assert.Equal(tutorial.faderZ, fade.transform.position.z);
            Assert.Equal(0f, fade.transform.position.y);
        }
    }
}
