/*
 * Exercises the configurator presenter against files written by the recorder: settings checks at
 * startup, recomputing the saving from the history files, clearing, caption suggestions, and
 * moving the histories folder. Each test writes records through MainPresenter on a fresh AppFiles
 * and then acts through SubPresenter. New presenters are built after each change, so the
 * assertions read back what reached the disk rather than what one object holds in memory.
 */
using System;
using System.IO;
using GardaDex.CoreProcessor;
using Xunit;

namespace GardaDex.CoreProcessor.Tests
{
    public class ConfiguratorJobsTests
    {
        /// <summary>
        /// Adds an income of 5000 in month 11 and an outgo of 1200 in month 12 of the same year.
        /// This leaves a saving of 3800 and, under default settings, two one-month history files.
        /// </summary>
        private static MainPresenter RecorderWithTwoRecords(AppFiles files)
        {
            bool invalid;
            MainPresenter recorder = files.Recorder();
            recorder.AddToHistories(5000, "salary", 2026, 11, 25, out invalid);
            recorder.AddToHistories(-1200, "lunch", 2026, 12, 3, out invalid);
            return recorder;
        }

        [Fact]
        public void C1_StartsOnlyOnTheRecordersFilesAndShowsTheirSettings()
        {
            using (AppFiles files = new AppFiles())
            {
                // Before Prepare, none of the three files exists in the fresh folder.
                FilesPreparater missing = new FilesPreparater(files.SettingsPath, files.StatesPath, files.SuggestsPath);
                Assert.False(missing.IsSettingsFileExisted || missing.IsRecentStatesFileExisted || missing.IsSuggestsFileExisted);

                files.Prepare();
                FilesPreparater existing = new FilesPreparater(files.SettingsPath, files.StatesPath, files.SuggestsPath);
                Assert.True(existing.IsSettingsFileExisted && existing.IsRecentStatesFileExisted && existing.IsSuggestsFileExisted);
                SubPresenter configurator = files.Configurator();
                Assert.Equal(files.HistoriesDirectory, configurator.Settings_HistoriesFilesDirectory);
                // The defaults are no file separation, one-month history blocks and 30 recent
                // actions.
                Assert.Equal(new[] { 0, 1, 30 }, new[] { (int)configurator.Settings_FilesSeparationLength, configurator.Settings_HistoriesSeparationLength, configurator.Settings_RecentActionsCount });

                // A history block length of 0 is written in a well-formed file, and the
                // configurator refuses it with SettingValueInvalidException at construction.
                File.WriteAllLines(files.SettingsPath, new[] { files.HistoriesDirectory, "0", "0", "30" });
                Assert.Throws<Settings.SettingValueInvalidException>(() => files.Configurator());
            }
        }

        [Fact]
        public void C2_RecomputeSumsEveryHistoryFileAndRefusesANegativeSum()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                RecorderWithTwoRecords(files);
                // The states file is overwritten with its default, so the 3800 asserted next must
                // come from the recompute summing the history files: 5000 - 1200.
                RecentStatesFileController.CreateDefaultFile(files.StatesPath);
                files.Configurator().RecomputeCurrentSavingWithSave();
                Assert.Equal(3800UL, files.Recorder().CurrentSaving);

                bool invalid;
                // A further outgo of 4000 brings the sum of the files to 3800 - 4000 = -200, and
                // the recompute refuses that total with ArgumentException.
                files.Recorder().AddToHistories(-4000, "rent", 2026, 12, 5, out invalid);
                Assert.Throws<ArgumentException>(() => files.Configurator().RecomputeCurrentSavingWithSave());
            }
        }

        [Fact]
        public void C3_ClearEmptiesTheHistoriesAndResetsTheStates()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                RecorderWithTwoRecords(files);
                files.Configurator().ClearHistories();

                // The histories folder itself remains but holds no entries.
                Assert.Empty(Directory.GetFileSystemEntries(files.HistoriesDirectory));
                MainPresenter recorder = files.Recorder();
                HistoryElement[] histories;
                ushort firstYears, nextYears; byte firstMonths, nextMonths;
                // A freshly built recorder finds no block to show, a zero saving and no recent
                // actions.
                Assert.False(recorder.TryGetLastHistories(out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal(0UL, recorder.CurrentSaving);
                Assert.Empty(recorder.GetRecentActions());
            }
        }

        [Fact]
        public void C4_SuggestionsAreAddedAndRemovedForTheRecorder()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                SubPresenter configurator = files.Configurator();
                configurator.AddSuggest("lunch");
                configurator.AddSuggest("bus fare");
                // Blank and whitespace-only captions are refused.
                Assert.Throws<ArgumentException>(() => configurator.AddSuggest(" "));
                Assert.Throws<ArgumentException>(() => configurator.AddSuggest(""));
                // The recorder lists the suggestions in alphabetical order here, not in the order
                // they were added.
                Assert.Equal(new[] { "bus fare", "lunch" }, files.Recorder().GetSuggests());

                Assert.True(configurator.TryRemoveSuggest("lunch"));
                // Removing an unknown caption returns false instead of throwing.
                Assert.False(configurator.TryRemoveSuggest("taxi"));
                Assert.Equal(new[] { "bus fare" }, files.Recorder().GetSuggests());
                // Both a new recorder and a new configurator see the removal, so it was written to
                // the suggests file.
                Assert.Equal(new[] { "bus fare" }, files.Configurator().GetSuggests());
            }
        }

        [Fact]
        public void C5_ANewFolderIsMovedAndRebuiltIntoYearFolders()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                RecorderWithTwoRecords(files);
                string newFolder = files.Directory + "moved" + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(newFolder);
                // This subfolder inside the current histories folder is used to check that a
                // nested destination is flagged.
                Directory.CreateDirectory(files.HistoriesDirectory + "inner");

                SubPresenter configurator = files.Configurator();
                bool invalidFolder, invalidFilesSeparation, invalidHistoriesSeparation, invalidCount;
                // The call returns true when some input is invalid, and each out flag names which
                // one. Here the folder flag is set.
                Assert.True(configurator.ValidateInputValuesForChangeSettings(files.HistoriesDirectory + "inner", out invalidFolder,
                    12, out invalidFilesSeparation, 1, out invalidHistoriesSeparation, 30, out invalidCount));
                Assert.True(invalidFolder);
                // A valid new folder with a block length of 0 flags only the history separation.
                // The next call uses length 1, has no invalid value and returns false.
                Assert.True(configurator.ValidateInputValuesForChangeSettings(newFolder, out invalidFolder,
                    12, out invalidFilesSeparation, 0, out invalidHistoriesSeparation, 30, out invalidCount));
                Assert.Equal(new[] { false, true }, new[] { invalidFolder, invalidHistoriesSeparation });
                Assert.False(configurator.ValidateInputValuesForChangeSettings(newFolder, out invalidFolder,
                    12, out invalidFilesSeparation, 1, out invalidHistoriesSeparation, 30, out invalidCount));

                // For a new folder with 12-month file separation, the helper first allows only
                // MoveFiles. Rebuild becomes allowed only after the move, and no recompute is
                // flagged.
                SettingsChangingHelper helper = configurator.ChangeSettings(newFolder, 12, 1, 30);
                Assert.True(helper.MayMoveFiles);
                Assert.False(helper.MayRebuild);
                helper.MoveFiles();
                Assert.True(helper.MayRebuild);
                Assert.False(helper.NeededRecomputeSaving);
                helper.Rebuild();

                // With file separation 12, the one-month file of month 11 is placed in folder
                // 2026_1, the twelve-month span from January that contains it. The old folder no
                // longer holds that file.
                Assert.True(File.Exists(newFolder + "2026_1" + Path.DirectorySeparatorChar + "2026_11_1.his"));
                Assert.False(File.Exists(files.HistoriesDirectory + "2026_11_1.his"));
                bool invalid;
                MainPresenter recorder = files.Recorder();
                Assert.Equal(newFolder, recorder.Settings_HistoriesFilesDirectory);
                // Later records go straight into the new layout, so month 2 of the next year lands
                // in that year's 2027_1 folder.
                recorder.AddToHistories(100, "coin", 2027, 2, 1, out invalid);
                Assert.True(File.Exists(newFolder + "2027_1" + Path.DirectorySeparatorChar + "2027_2_1.his"));

                HistoryElement[] histories;
                Assert.True(files.Recorder().TryGetLatestHistoriesByCount(3, out histories));
                Assert.Equal(new[] { "salary", "lunch", "coin" }, Array.ConvertAll(histories, history => history.Caption));
                // The saving is the 3800 from the two moved records plus 100 from the new one.
                Assert.Equal(3900UL, recorder.CurrentSaving);
            }
        }

        [Fact]
        public void C5_ADeclinedMoveRecomputesTheSavingFromTheNewFolder()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                RecorderWithTwoRecords(files);
                string newFolder = files.Directory + "other" + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(newFolder);

                // Changing to the empty folder without moving the files sets
                // NeededRecomputeSaving. The recompute reads the new folder, so the saving becomes
                // 0 and no history is found, while the old file stays where it was.
                SettingsChangingHelper helper = files.Configurator().ChangeSettings(newFolder, 0, 1, 30);
                Assert.True(helper.NeededRecomputeSaving);
                helper.RecomputeCurrentSaving();

                MainPresenter recorder = files.Recorder();
                HistoryElement[] histories;
                ushort firstYears, nextYears; byte firstMonths, nextMonths;
                Assert.False(recorder.TryGetLastHistories(out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal(0UL, recorder.CurrentSaving);
                Assert.True(File.Exists(files.HistoriesDirectory + "2026_11_1.his"));
            }
        }
    }
}
