/*
 * Builds bare Forms entries carrying an EntryLengthValidator with a six-character maximum. By
 * setting Text, it checks how the behaviour cuts the text and sets TextColor.
 */
using Gestures.EntryCustom;
using Xamarin.Forms;
using Xunit;

namespace Gestures.Tests
{
    /// <summary>The PIN entry's validator: too long is cut, the colour follows the length.</summary>
    public class EntryLengthValidatorTests
    {
        /// <summary>
        /// Each call gives a fresh entry, so tests share no state. A minimum of 0 covers the case
        /// with no lower bound.
        /// </summary>
        static Entry Entry(int min) =>
            new Entry { Behaviors = { new EntryLengthValidator { MaxLength = 6, MinLength = min } } };

        [Fact]
        public void TooLongTextIsCutToTheMaximum()
        {
            var entry = Entry(4);
            entry.Text = "12345678";
            Assert.Equal("123456", entry.Text);
        }

        [Fact]
        public void ColourIsRedBelowTheMinimumAndGreenFromIt()
        {
            var entry = Entry(4);
            entry.Text = "123";
            Assert.Equal(Color.Red, entry.TextColor);
            entry.Text = "1234";
            Assert.Equal(Color.Green, entry.TextColor);

            var plain = Entry(0);
            plain.Text = "1";
            // With no minimum the colour stays Color.Default rather than turning green.
            Assert.Equal(Color.Default, plain.TextColor);
        }
    }
}
