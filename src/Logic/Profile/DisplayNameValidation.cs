/*
 * Validates a display name and returns the form to keep. A null, empty or whitespace-only name
 * passes as given, without trimming. A name made only of the allowed characters passes trimmed,
 * and anything else fails with an error message.
 */
using System;
using System.Text.RegularExpressions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Profile
{
    public static class DisplayNameValidation
    {
        public static bool Validate(string name, out string parsedName, out ErrorMessage errorMessage)
        {
            parsedName = name;
            string trimmedName = name?.Trim();
            
            if (string.IsNullOrEmpty(trimmedName))
            {
                errorMessage = null;
                return true;
            }

            Regex regex = new Regex("^[\\w\\s-_.' ]*$");
            if (regex.IsMatch(trimmedName))
            {
                // Collapses each run of two or more whitespace characters to one space, so "Ann
                // Lee" becomes "Ann Lee".
                parsedName = Regex.Replace(trimmedName, @"\s\s+", " ");
                errorMessage = null;
                return true;
            }

            errorMessage = new ErrorMessage(DisplayMessages.DisplayNameNoSpecialChar);
            return false;
        }
    }
}
