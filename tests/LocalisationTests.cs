using System;
using System.IO;
using I2.Loc;
using ProjectX.Console;
using SELDELOR.Localisation;
using SELDELOR.Utils;
using Xunit;

/// <summary>
/// Localisation: the game's LocalisationManager over the I2 stand-in, reading the
/// game's own term file data/Localization.csv (English, plus French for the terms used here).
/// </summary>
public class LocalisationTests : GameTest
{
    /// <summary>The game's term file in the repo's data folder, found from the test program's folder.</summary>
    internal static string TermFile()
    {
        // Walks up from the test program's folder through each parent to the root, so the file is
        // found wherever the build output sits under the repo.
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "data", "Localization.csv");
            if (File.Exists(path)) return path;
        }
        // Reaching the root without the file fails construction, so every test in the class fails
        // before any term is read.
        throw new FileNotFoundException("data/Localization.csv");
    }

    public LocalisationTests()
    {
        // I2 reads its terms once per process; load the game's file afresh (language from the new prefs: English).
        LocalizationManager.LoadCsv(TermFile());
    }

    public override void Dispose()
    {
        // The term data outlives each test in the process, so the language goes back to English
        // for whatever runs next.
        LocalizationManager.CurrentLanguage = "English";
        base.Dispose();
    }

    [Fact]
    public void The_setLanguage_command_switches_the_games_text_to_another_language()
    {
        Create<LocalisationManager>("LocalisationManager");
        Frames(1);
        int localised = 0;
        LocalizationManager.OnLocalizeCallback onLocalize = () => localised++;
        LocalizationManager.OnLocalizeEvent += onLocalize;
        try
        {
            Assert.Equal("Cancel", LocalisationManager.GetLocalisedString("UIButton/CancelButton"));
            // Rank text follows the language too: 22 reads "22nd" in English and "22e" in French.
            Assert.Equal("22nd", UIUtils.BuildRankText(22, false));

            Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("setLanguage FRENCH"));

            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            // Exactly one localise event per switch; a second raise would count 2 here.
            Assert.Equal(1, localised);
            Assert.Contains(Log, l => l == "language set to French");
            Assert.Equal("Annuler", LocalisationManager.GetLocalisedString("UIButton/CancelButton"));
            Assert.Equal("Amiral", LocalisationManager.GetLocalisedString("Admiral", "Characters"));
            Assert.Equal("22e", UIUtils.BuildRankText(22, false));
        }
        finally
        {
            LocalizationManager.OnLocalizeEvent -= onLocalize;
        }
    }

    [Fact]
    public void setLanguage_lists_the_languages_for_help_and_keeps_the_language_for_an_unknown_or_missing_name()
    {
        Create<LocalisationManager>("LocalisationManager");
        Frames(1);

        UConsoleDB.ExecuteFromInput("setLanguage help");
        Assert.Contains("available languages for setLanguage are:", Log);
        Assert.Contains("English", Log);
        Assert.Contains("French", Log);

        Log.Clear();
        // An unknown name still returns Success; only the log line shows the refusal, and the
        // language stays English.
        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("setLanguage klingon"));
        Assert.Contains(Log, l => l.StartsWith("language not availble!"));
        Assert.Equal("English", LocalizationManager.CurrentLanguage);

        // With no name at all the command also succeeds and changes nothing.
        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("setLanguage"));
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
    }

    [Fact]
    public void A_term_without_text_gives_null_or_with_fallback_the_token()
    {
        Assert.Null(LocalisationManager.GetLocalisedString("Menu/NoSuchTerm"));
        // Without the fallback flag a missing term gives null; with it the term token itself comes
        // back.
        Assert.Equal("Menu/NoSuchTerm", LocalisationManager.GetLocalisedString("Menu/NoSuchTerm", true));
        Assert.Equal("Brute", LocalisationManager.GetLocalisedString("Brute", "Characters"));

        LocalizationManager.CurrentLanguage = "French";
        // The French cell is empty: it answers as a missing term, and the fallback is the bare token.
        Assert.Null(LocalisationManager.GetLocalisedString("Brute", "Characters"));
        Assert.Equal("Brute", LocalisationManager.GetLocalisedString("Brute", "Characters", true));
        Assert.Equal("Page {0} sur {1}", LocalisationManager.GetLocalisedString("Help/PageNumber"));
    }

    [Fact]
    public void The_settings_choose_the_language_by_its_index_and_read_it_back_from_I2()
    {
        SettingsConfigManager settings = Create<SettingsConfigManager>("SettingsConfigManager");

        settings.SetLanguageType(1);
        Assert.Equal("French", LocalizationManager.CurrentLanguage);
        // Index 2 leaves the language at French as well.
        settings.SetLanguageType(2);
        Assert.Equal("French", LocalizationManager.CurrentLanguage);

        SettingsConfig config = UnityEngine.ScriptableObject.CreateInstance<SettingsConfig>();
        settings.LoadSettings(ref config);
        // LoadSettings reads the index back from the current language, so it is 1 (French), not
        // the 2 passed last.
        Assert.Equal(1, config.languageType);
    }
}
