/*
 * Checks that the language selector starts in English, returns the English text for known resource
 * names, and gives null or empty text for a name it does not know.
 */
using Quoting4ActLanguage;
using Xunit;

namespace Quoting4Act.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void GivesTheEnglishTextOfANameAndNoTextForAnUnknownName()
        {
            LanguageSelector lang = LanguageSelector.GetInstance();
            Assert.True(lang.IsEnglish);
            Assert.Equal("Quote", lang.GetString("QuoteDescriptor"));
            Assert.Equal("Total Price", lang.GetString("Total_Price"));
            Assert.True(string.IsNullOrEmpty(lang.GetString("NoSuchName")));
        }
    }
}
