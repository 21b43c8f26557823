using VStart.Controller;
using Xunit;

namespace VStart.Tests
{
    public class ColorHelperTests
    {
        [Fact]
        public void PureRedGivesFullSaturationAndBrightness()
        {
            // HSB2RGB (which needs WPF's Color) reads these back as HSV, so a full colour must
            // come out with saturation and brightness 1 to return as itself.
            double hue, sat, bri;
            ColorHelper.RGB2HSB(255, 0, 0, out hue, out sat, out bri);
            Assert.Equal(1, sat, 3);
            Assert.Equal(1, bri, 3);
        }
    }
}
