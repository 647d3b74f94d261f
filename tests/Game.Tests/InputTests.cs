/*
 * Checks two input readings: a three-sample button buffer whose majority decides which buttons
 * count as held, and the right controller's stick vector read as at most one of four directions.
 */
using Fusion;
using Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InputTests
    {
        [Fact]
        public void AButtonIsSetWhileMostOfTheLastSamplesHaveIt()
        {
            // The window holds three samples, so a button counts as set when at least two of the
            // last three have it. Here pressed, empty and pressed gives two of three.
            var buffer = new NetworkButtonsBuffer<XrControllerButtons>(3);
            var pressed = new NetworkButtons();
            pressed.Set(XrControllerButtons.Trigger, true);
            buffer.AddNetworkButtons(pressed);
            buffer.AddNetworkButtons(new NetworkButtons());
            buffer.AddNetworkButtons(pressed);
            // Grab was never set in any sample, so it stays clear while Trigger has its majority.
            Assert.True(buffer.MajorityButtons().IsSet(XrControllerButtons.Trigger));
            Assert.False(buffer.MajorityButtons().IsSet(XrControllerButtons.Grab));

            // The oldest sample drops out: one pressed of the last three is no majority.
            buffer.AddNetworkButtons(new NetworkButtons());
            buffer.AddNetworkButtons(new NetworkButtons());
            Assert.False(buffer.MajorityButtons().IsSet(XrControllerButtons.Trigger));
        }

        [Theory]
        [InlineData(0f, 1f, "Up")]
        [InlineData(0.9f, 0.3f, "Right")]
        [InlineData(-0.2f, -0.8f, "Down")]
        [InlineData(-1f, 0.5f, "Left")]
        [InlineData(0f, 0f, "")]
        public void TheRightStickReadsAsTheNearestDirection(float x, float y, string pressed)
        {
            // Only the stick vector is given. The largest component picks the direction: (0.9,
            // 0.3) reads as Right and (-0.2, -0.8) as Down. The zero vector reads as none, so all
            // four flags are false.
            var controller = new NetworkControllerWrapper.RightController(new NetworkController { Primary2DAxis = new Vector2(x, y) });
            Assert.Equal(pressed == "Up", controller.IsUpPressed);
            Assert.Equal(pressed == "Right", controller.IsRightPressed);
            Assert.Equal(pressed == "Down", controller.IsDownPressed);
            Assert.Equal(pressed == "Left", controller.IsLeftPressed);
        }
    }
}
