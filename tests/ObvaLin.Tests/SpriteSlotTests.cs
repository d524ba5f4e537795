/*
 * Checks that PPSprite.SlotHandler reads the slot data of the animation now playing. Both
 * one-frame animations have a hat slot. In old it points at slot data 0, Visible only; in new,
 * dataStart 1 points at Visible | OffsetX, whose float value 5 becomes the slot's x. After a
 * switch from old to new, the handler must report 5 rather than the old slot's 0.
 */
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class SpriteSlotTests
    {
        [Fact]
        public void ASlotHandlerOnANewAnimationReadsThatAnimationsSlot()
        {
            EngineHost.Reset();
            var atlas = new PPSpriteAtlas
            {
                animationNames = new[] { "old", "new" },
                animations = new[]
                {
                    new PPSpriteAnimationInfo { frameCount = 1, slots = new[] { new PPSpriteAnimationSlotInfo { name = "hat" } } },
                    new PPSpriteAnimationInfo { frameCount = 1, slots = new[] { new PPSpriteAnimationSlotInfo { name = "hat", dataStart = 1 } } },
                },
                slotData = new[] { PPSpriteSlotData.Visible, PPSpriteSlotData.Visible | PPSpriteSlotData.OffsetX },
                slotValuesFloat = new[] { 5f },
            };
            var sprite = new GameObject("sprite").AddComponent<PPSprite>();
            sprite.spriteBundle = new PPSpriteBundle { atlases = new[] { atlas } };
            // x starts at -1, so a handler that never ran would fail both asserts.
            float x = -1f;
            sprite.Play("old");
            sprite.SlotHandler("hat", (string name, PPSprite s, ref PPSpriteSlotEventData data) => x = data.position.x);
            Assert.Equal(0f, x);
            sprite.Play("new");
            sprite.SlotHandler("hat", (string name, PPSprite s, ref PPSpriteSlotEventData data) => x = data.position.x);
            Assert.Equal(5f, x);
        }
    }
}
