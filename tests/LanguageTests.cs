/*
 * xUnit tests of how MainModel and IniManager pick and read the StrUI_<LCID>.ini string files. One
 * test runs MainModel.Initialize under the ja-JP culture and checks that it keeps LCID 1041 but
 * ends up on the English strings. The others write small ini files into a temporary folder and
 * read them back through IniManager's [section, key] indexer.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace RennoNia.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void Initialize_CultureWithoutItsOwnFile_EndsOnTheShippedEnglishStrings()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // CurrentCulture belongs to the whole thread, so the finally block restores it;
            // otherwise ja-JP would leak into later tests on the same thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
            try
            {
                using (new ProgramFolder())
                {
                    MainModel.Initialize();

                    // 1041 is the LCID of ja-JP. Name and code page 1252, the Western European
                    // Windows code page, must still come from the English file.
                    Assert.Equal(1041, MainModel.Lcid);
                    Assert.Equal("Scanner Software Download Tool", MainModel.IniManager["Application", "Name"]);
                    Assert.Equal("1252", MainModel.IniManager["IniData", "CodePage"]);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("en-GB", "British")]
        [InlineData("es-MX", "Spanish")]
        public void IniManager_TakesTheExactFileThenThatOfThePrimaryLanguage(string culture, string expected)
        {
            string folder = Repo.NewTempFolder();
            // Only 1033, 2057 and 1034 are written. en-GB (2057) finds its own file. es-MX (2058)
            // has none and must fall back to 1034, the primary Spanish LCID; the 1033 file matches
            // neither expected value.
            File.WriteAllText(Path.Combine(folder, "StrUI_1033.ini"), "[Application]\nName=English\n");
            File.WriteAllText(Path.Combine(folder, "StrUI_2057.ini"), "[Application]\nName=British\n");
            File.WriteAllText(Path.Combine(folder, "StrUI_1034.ini"), "[Application]\nName=Spanish\n");

            var ini = new IniManager(folder, new CultureInfo(culture));

            Assert.Equal(expected, ini["Application", "Name"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IniManager_ReadsSectionsSplitsAtTheFirstEqualsAndGivesNullForWhatIsMissing()
        {
            string folder = Repo.NewTempFolder();
            // "Title=A=B" must split only at the first '=', giving "A=B". The line without '='
            // sits between sections to show that it does not stop [Other] from being read.
            File.WriteAllText(Path.Combine(folder, "StrUI_1033.ini"),
                "[Main]\nTitle=A=B\na line without a value\n[Other]\nTitle=Other\n");

            var ini = new IniManager(folder, new CultureInfo(1033));

            Assert.Equal("A=B", ini["Main", "Title"]);
            Assert.Equal("Other", ini["Other", "Title"]);
            Assert.Null(ini["Main", "Missing"]);
            Assert.Null(ini["Missing", "Title"]);
            Directory.Delete(folder, true);
        }
    }
}
