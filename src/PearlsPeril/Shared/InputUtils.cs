/*
 * Validates typed characters by replacing any UTF-16 surrogate half, as used by most emoji, with
 * the null character; text and charIndex are ignored.
 */
namespace PearlsPeril.Shared
{
    public static class InputUtils
    {
        private const char EMPTY_CHAR = '\0';

        public static char ValidateInput(string text, int charIndex, char addedChar)
        {
            var validatedChar = FilterOutSurrogates(addedChar);

            return validatedChar;
        }
        
        private static char FilterOutSurrogates(char addedChar)
        {
            if (char.IsSurrogate(addedChar)) addedChar = EMPTY_CHAR;

            return addedChar;
        }
    }
}
