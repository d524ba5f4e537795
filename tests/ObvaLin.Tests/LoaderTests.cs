/*
 * Checks that a built loader fades its content up to full opacity within 30 frames of 0.02 s. Once
 * hidden, the content must fade to zero and the loader must be destroyed, with no single 0.01 s
 * frame dropping opacity by more than 0.05.
 */
using System;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class LoaderTests
    {
        [Fact]
        public void HidingTheLoaderFadesItsContentOutSmoothlyFromFullOpacity()
        {
            GameTestHost.Start();
            var loader = GameTestHost.Build<Loader>();
            var content = loader.transform.FindChild("_opacityController").GetComponent<PPOpacityController>();
            for (int i = 0; i < 30; ++i) EngineHost.RunFrame(0.02f);
            Assert.Equal(1f, content.opacity);

            loader.Hide();
            float last = 1f, largestDrop = 0f;
            // The loop ends as soon as the loader is destroyed, since a destroyed object compares
            // false; 100 frames bound a fade that never finishes.
            for (int i = 0; i < 100 && loader; ++i)
            {
                EngineHost.RunFrame(0.01f);
                largestDrop = Math.Max(largestDrop, last - content.opacity);
                last = content.opacity;
            }
            Assert.False(loader);
            Assert.Equal(0f, last);
            Assert.InRange(largestDrop, 0f, 0.05f);
        }
    }
}
