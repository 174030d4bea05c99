/*
 * Tests MainPresenter through its user-facing jobs: adding records, first start and bad settings,
 * recent actions, browsing blocks, editing, deleting, and an outgo beyond the saving. Each test
 * prepares a temporary application folder with AppFiles and works through one recorder. It then
 * often builds a second recorder over the same files to check what was written to disk. Block
 * positions are passed either as first month plus length, or as first month plus the month after
 * the block.
 */
using System.IO;
using System.Linq;
using GardaDex.CoreProcessor;
using Xunit;

namespace GardaDex.CoreProcessor.Tests
{
    public class RecorderJobsTests
    {
        [Fact]
        public void R2_AddedRecordsAreKeptInTheBlocksOfTheirMonths()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid1, invalid2;
                MainPresenter recorder = files.Recorder();
                // The first record is added without a time, and the second adds hours and minutes
                // of 12:30.
                recorder.AddToHistories(5000, "salary", 2026, 11, 25, out invalid1);
                recorder.AddToHistories(-1200, "lunch", 2026, 12, 3, 12, 30, out invalid2);
                Assert.False(invalid1 || invalid2);
                // Under default settings, each month's records go into a one-month file named
                // year_month_1.his directly in the histories folder.
                Assert.True(File.Exists(files.HistoriesDirectory + "2026_12_1.his"));

                MainPresenter restarted = files.Recorder();
                HistoryElement[] histories;
                ushort years; byte months, length;
                // This overload reports the last block as its first month and a length in months:
                // month 12, length 1.
                Assert.True(restarted.TryGetLastHistories(out histories, out years, out months, out length));
                Assert.Equal(new[] { 2026, 12, 1 }, new[] { (int)years, months, length });
                HistoryElement lunch = Assert.Single(histories);
                Assert.Equal("lunch", lunch.Caption);
                Assert.Equal(-1200, lunch.Value);
                Assert.Equal(30, lunch.Date.Minutes);

                // Passing the current block returns the one before it, which holds the untimed
                // record whose hours are HOURS_NULL.
                Assert.True(restarted.TryGetPreviousHistories(years, months, length, out histories, out years, out months, out length));
                Assert.Equal("salary", Assert.Single(histories).Caption);
                Assert.Equal(HistoryDate.HOURS_NULL, histories[0].Date.Hours);
                // The saving is 5000 - 1200 = 3800.
                Assert.Equal(3800UL, restarted.CurrentSaving);

                // a caption with a character beyond U+FFFF (the 𠮷 of 𠮷野家) reads back
                restarted.AddToHistories(-890, "\U00020BB7野家", 2026, 12, 4, out invalid1);
                restarted = files.Recorder();
                Assert.True(restarted.TryGetLastHistories(out histories, out years, out months, out length));
                // The new record is at index 1 because day 4 sorts after the lunch on day 3.
                Assert.Equal("\U00020BB7野家", histories[1].Caption);
            }
        }

        [Fact]
        public void R1_FirstStartCreatesTheFilesAndABadSettingsFileStopsTheStart()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                // Prepare creates the states and suggests files and the default histories folder.
                Assert.True(File.Exists(files.StatesPath) && File.Exists(files.SuggestsPath));
                Assert.True(Directory.Exists(files.HistoriesDirectory));
                MainPresenter recorder = files.Recorder();
                Assert.Equal(files.HistoriesDirectory, recorder.Settings_HistoriesFilesDirectory);
                // A fresh recorder shows the default settings, and its saving, recent actions and
                // suggestions all start empty.
                Assert.Equal(new[] { 0, 1, 30 }, new[] { (int)recorder.Settings_FilesSeparationLength, recorder.Settings_HistoriesSeparationLength, recorder.Settings_RecentActionsCount });
                Assert.Equal(0UL, recorder.CurrentSaving);
                Assert.Empty(recorder.GetRecentActions());
                Assert.Empty(recorder.GetSuggests());

                // A settings file that names a folder which does not exist stops construction, and
                // the exception carries that folder path.
                File.WriteAllLines(files.SettingsPath, new[] { files.Directory + "missing", "0", "1", "30" });
                Settings.HistoriesFilesDirectoryNotExistException missing = Assert.Throws<Settings.HistoriesFilesDirectoryNotExistException>(() => files.Recorder());
                Assert.Equal(files.Directory + "missing", missing.Directory);

                // A settings file with only three lines is refused as invalid.
                File.WriteAllLines(files.SettingsPath, new[] { files.HistoriesDirectory, "0", "1" });
                Assert.Throws<SettingsFileInvalidException>(() => files.Recorder());
            }
        }

        [Fact]
        public void R3_RecentActionsAreNewestFirstAndCutToTheSettingsCount()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid;
                MainPresenter recorder = files.Recorder();
                // One record is added in each of months 1 to 3, and the recent actions list them
                // newest first.
                for (byte months = 1; months <= 3; months++)
                    recorder.AddToHistories(100, "pocket money", 2026, months, 1, out invalid);
                Assert.Equal(new byte[] { 3, 2, 1 }, recorder.GetRecentActions().Select(action => action.ContainedMonthOfElement.Months));

                // Lowering the recent action count to 2 cuts the list to the two newest on the
                // next start.
                files.Configurator().ChangeSettings(files.HistoriesDirectory, 0, 1, 2);
                recorder = files.Recorder();
                Assert.Equal(new byte[] { 3, 2 }, recorder.GetRecentActions().Select(action => action.ContainedMonthOfElement.Months));

                // A new action pushes out the oldest, so the list stays at two, and a fresh
                // recorder reads the same two from the states file.
                recorder.AddToHistories(100, "pocket money", 2026, 4, 1, out invalid);
                Assert.Equal(new byte[] { 4, 3 }, recorder.GetRecentActions().Select(action => action.ContainedMonthOfElement.Months));
                ActionOfElement[] kept = files.Recorder().GetRecentActions();
                Assert.Equal(new byte[] { 4, 3 }, kept.Select(action => action.ContainedMonthOfElement.Months));
                Assert.Equal(ActionOfElement.ActionType.Add, kept[0].Type);

                // with blocks of three months, the action names the record's own month, as a removal does
                files.Configurator().ChangeSettings(files.HistoriesDirectory, 0, 3, 2);
                recorder = files.Recorder();
                // Day 1 of month 12 falls in the three-month block starting at month 10, yet the
                // action names month 12.
                recorder.AddToHistories(100, "pocket money", 2026, 12, 1, out invalid);
                Assert.Equal(12, recorder.GetRecentActions()[0].ContainedMonthOfElement.Months);
            }
        }

        [Fact]
        public void R5_BrowsingGoesBackAndForwardBlockByBlock()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid;
                MainPresenter recorder = files.Recorder();
                // Records are added out of order, in months 10, 1 of the next year, and 11, and
                // each lands in its own one-month block.
                recorder.AddToHistories(100, "october", 2026, 10, 5, out invalid);
                recorder.AddToHistories(200, "january", 2027, 1, 5, out invalid);
                recorder.AddToHistories(300, "november", 2026, 11, 5, out invalid);

                HistoryElement[] histories;
                ushort firstYears, nextYears; byte firstMonths, nextMonths;
                Assert.True(recorder.TryGetLastHistories(out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal("january", Assert.Single(histories).Caption);
                // The block is given as its first month and the month after it: month 1 to month 2
                // of the same year.
                Assert.Equal(new[] { 2027, 1, 2027, 2 }, new[] { (int)firstYears, firstMonths, nextYears, nextMonths });
                ushort labelYears; byte labelMonths;
                // GetOneMonthSubtractedDate turns the exclusive end back into the block's last
                // month, here month 1.
                MainPresenter.GetOneMonthSubtractedDate(nextYears, nextMonths, out labelYears, out labelMonths);
                Assert.Equal(new[] { 2027, 1 }, new[] { (int)labelYears, labelMonths });
                // There is no block after the last one, but there is one before it.
                Assert.False(recorder.GetNextHistoriesExistence(firstYears, firstMonths, nextYears, nextMonths));
                Assert.True(recorder.GetPreviousHistoriesExistence(firstYears, firstMonths, nextYears, nextMonths));

                // Going back skips the empty month 12 and lands on month 11, then on month 10.
                Assert.True(recorder.TryGetPreviousHistories(firstYears, firstMonths, nextYears, nextMonths, out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal("november", Assert.Single(histories).Caption);
                Assert.True(recorder.TryGetPreviousHistories(firstYears, firstMonths, nextYears, nextMonths, out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal("october", Assert.Single(histories).Caption);
                Assert.False(recorder.GetPreviousHistoriesExistence(firstYears, firstMonths, nextYears, nextMonths));
                // Past the oldest block there is nothing, and the call returns false.
                Assert.False(recorder.TryGetPreviousHistories(firstYears, firstMonths, nextYears, nextMonths, out histories, out labelYears, out labelMonths, out labelYears, out labelMonths));

                // Going forward from month 10 returns month 11.
                Assert.True(recorder.TryGetNextHistories(firstYears, firstMonths, nextYears, nextMonths, out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal("november", Assert.Single(histories).Caption);
                // TryGetThereHistories reloads the block it is given, returning month 11 with
                // month 12 as the next month.
                Assert.True(recorder.TryGetThereHistories(firstYears, firstMonths, nextYears, nextMonths, out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal(new[] { 2026, 11, 2026, 12 }, new[] { (int)firstYears, firstMonths, nextYears, nextMonths });
            }
        }

        [Fact]
        public void R7_EditMovesTheRecordToTheBlockOfItsNewDate()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid;
                MainPresenter recorder = files.Recorder();
                recorder.AddToHistories(1000, "gift", 2026, 11, 2, out invalid);
                recorder.AddToHistories(-300, "book", 2026, 11, 8, 18, 0, out invalid);

                // The new values are -500, "books" and day 1 of month 12 with no time. The next
                // four numbers give the old record's block as first and next month, and the final
                // 1 is the position of the book record after the day-2 gift.
                recorder.EditHistory(-500, "books", 2026, 12, 1, 2026, 11, 2026, 12, 1, out invalid);
                Assert.False(invalid);

                MainPresenter restarted = files.Recorder();
                HistoryElement[] histories;
                ushort firstYears, nextYears; byte firstMonths, nextMonths;
                Assert.True(restarted.TryGetLastHistories(out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal(new[] { 2026, 12 }, new[] { (int)firstYears, firstMonths });
                HistoryElement edited = Assert.Single(histories);
                Assert.Equal("books", edited.Caption);
                Assert.Equal(-500, edited.Value);
                // No time was given, so the edited record loses its 18:00 time.
                Assert.Equal(HistoryDate.HOURS_NULL, edited.Date.Hours);
                Assert.True(restarted.TryGetPreviousHistories(firstYears, firstMonths, nextYears, nextMonths, out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal("gift", Assert.Single(histories).Caption);
                // The saving is 1000 - 500 = 500, and the old -300 no longer counts.
                Assert.Equal(500UL, restarted.CurrentSaving);
                Assert.Equal(ActionOfElement.ActionType.Edit, restarted.GetRecentActions()[0].Type);
            }
        }

        [Fact]
        public void R8_DeletingABlocksOnlyRecordRemovesItsFileAndMovesTheSavingBack()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid;
                MainPresenter recorder = files.Recorder();
                recorder.AddToHistories(1000, "gift", 2026, 11, 2, out invalid);
                recorder.AddToHistories(-300, "book", 2026, 12, 8, out invalid);

                // Position 0 of the block from month 12 to month 1, its only record, is removed.
                recorder.RemoveInHistories(2026, 12, 2027, 1, 0, out invalid);
                Assert.False(invalid);
                // Once the block is empty, its file is deleted.
                Assert.False(File.Exists(files.HistoriesDirectory + "2026_12_1.his"));

                MainPresenter restarted = files.Recorder();
                // Removing the -300 outgo restores the saving to 1000.
                Assert.Equal(1000UL, restarted.CurrentSaving);
                HistoryElement[] histories;
                ushort firstYears, nextYears; byte firstMonths, nextMonths;
                Assert.True(restarted.TryGetLastHistories(out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                Assert.Equal("gift", Assert.Single(histories).Caption);
                Assert.Equal(ActionOfElement.ActionType.Remove, restarted.GetRecentActions()[0].Type);
            }
        }

        [Fact]
        public void R9_AnOutgoPastTheSavingLeavesZeroAndIsKeptAcrossStarts()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid;
                MainPresenter recorder = files.Recorder();
                recorder.AddToHistories(400, "pocket money", 2026, 12, 1, out invalid);
                // An outgo of 1000 against a saving of 400 sets invalid. The record is still kept,
                // and the stored saving stops at 0 instead of going negative.
                recorder.AddToHistoriesWithAutoSetNowTime(-1000, "bicycle", true, out invalid);
                Assert.True(invalid);
                Assert.Equal(0UL, files.Recorder().CurrentSaving);

                HistoryElement[] histories;
                ushort firstYears, nextYears; byte firstMonths, nextMonths;
                Assert.True(recorder.TryGetLastHistories(out histories, out firstYears, out firstMonths, out nextYears, out nextMonths));
                // The record with the automatic time is expected last in the newest block,
                // carrying a real hour, unlike records added with a date only.
                Assert.Equal("bicycle", histories[histories.Length - 1].Caption);
                Assert.NotEqual(HistoryDate.HOURS_NULL, histories[histories.Length - 1].Date.Hours);
            }
        }
    }
}
