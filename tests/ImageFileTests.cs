/*
 * Checks two parts of the image library: that a label ImageFile's width and height in inches come
 * back unchanged after CreateXmlString and LoadXml, and that Helpers turns one ink mix into fixed
 * red, green and blue values.
 */
using CoreNet.Common;
using CoreNet.ImageGen;
using JasmineWrapper;
using Xunit;

namespace Tests
{
    public class ImageFileTests
    {
        [Fact]
        public void LabelXmlKeepsItsPageSize()
        {
            ImageFile saved = new ImageFile("label");
            saved.WidthInches = 2.5;
            saved.HeightInches = 0.56;

            // A second instance is used so the asserts see only what came back through the XML
            // string.
            ImageFile loaded = new ImageFile("label");
            Assert.Equal(RESULT.OK, loaded.LoadXml(saved.CreateXmlString()));

            Assert.Equal(2.5, loaded.WidthInches);
            Assert.Equal(0.56, loaded.HeightInches);
        }

        [Fact]
        public void InkMixGivesItsDisplayColour()
        {
            CmykColor mix = new CmykColor { Key = 64, Cyan = 128, Magenta = 0, Yellow = 255 };

            Assert.Equal(95, Helpers.KcmyToRed(mix));
            Assert.Equal(191, Helpers.KcmyToGreen(mix));
            Assert.Equal(0, Helpers.KcmyToBlue(mix));
        }
    }
}
