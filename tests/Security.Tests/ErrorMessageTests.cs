/*
 * Tests how error messages are gathered and cleared. CreateErrorMessagesList drops null entries
 * and entries with empty text, and gives null for a null list. OtpAction reports only its
 * ErrorMessage and not its ExtraErrorMessage, but RemoveErrorMessages clears both. UiError falls
 * back to the other side when the preferred side has empty text.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Xunit;

namespace Security.Tests
{
    public class ErrorMessageTests
    {
        [Fact]
        public void ListKeepsOnlyMessagesWithText()
        {
            var list = ErrorMessage.CreateErrorMessagesList(new ErrorMessage(""), null, new ErrorMessage("x"));

            Assert.Equal(new[] { "x" }, list.Select(e => e.Message));
            // The cast chooses the overload that takes a list rather than the params form, and a
            // null list must give null, not an empty list.
            Assert.Null(ErrorMessage.CreateErrorMessagesList((List<ErrorMessage>) null));
        }

        [Fact]
        public void OtpPromptReportsOnlyItsBaseErrorAndClearsBoth()
        {
            var otp = new OtpAction("otp", "Enter code", new RemedyProperties { DisplayName = "MFA", ClaimSuffix = "mfa" })
            {
                ErrorMessage = new ErrorMessage("wrong code"),
                ExtraErrorMessage = "server said no"
            };

            Assert.Equal(new[] { "wrong code" }, otp.GetErrorMessages().Select(e => e.Message));

            otp.RemoveErrorMessages();

            Assert.Empty(otp.GetErrorMessages());
            Assert.Null(otp.ExtraErrorMessage);
        }

        [Fact]
        public void UiErrorFallsBackToTheOtherSide()
        {
            // LocalError has empty text, so both lookups must end at GlobalError. The first lookup
            // shows that empty text counts as no local error.
            var error = new UiError { GlobalError = new ErrorMessage("global"), LocalError = new ErrorMessage("") };

            Assert.Equal("global", error.IfLocalOtherwiseGlobalError().Message);
            Assert.Equal("global", error.IfGlobalOtherwiseLocalError().Message);
        }
    }
}
