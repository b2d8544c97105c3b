/*
 * Checks DisplayNameValidation.Validate. Surrounding whitespace is trimmed and inner runs of
 * whitespace become one space, a name with characters such as angle brackets is refused with the
 * DisplayNameNoSpecialChar text, and a blank name is accepted.
 */
using Shared.Client.Logic.Profile;
using Shared.Client.Resources;
using Xunit;

namespace Security.Tests
{
    public class DisplayNameValidationTests
    {
        [Fact]
        public void NameIsTrimmedAndInnerWhitespaceCollapsed()
        {
            Assert.True(DisplayNameValidation.Validate("  Ann   O'Neil-Smith_2.0 ", out var parsed, out var error));

            Assert.Equal("Ann O'Neil-Smith_2.0", parsed);
            Assert.Null(error);
        }

        [Fact]
        public void SpecialCharactersAreRefusedWithTheUserText()
        {
            Assert.False(DisplayNameValidation.Validate("Ann <script>", out _, out var error));

            Assert.Equal(DisplayMessages.DisplayNameNoSpecialChar, error.Message);
        }

        [Fact]
        public void EmptyNameIsAcceptedUnchanged()
        {
            Assert.True(DisplayNameValidation.Validate("   ", out var parsed, out var error));

            // A blank name comes back with its spaces untouched rather than trimmed to an empty
            // string, and with no error.
            Assert.Equal("   ", parsed);
            Assert.Null(error);
        }
    }
}
