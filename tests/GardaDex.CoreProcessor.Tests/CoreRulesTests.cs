/*
 * Unit-tests the rules beneath the presenters, in three groups. BlockRulesTests checks date-block
 * arithmetic with no files: which block a month belongs to, trimming a new block to fit its
 * neighbours, where a record goes inside a block, how two blocks relate, and counting months
 * across years. FileRulesTests gives each test a temporary folder and checks the binary history
 * format, the states and settings files, file naming and sorting, and folder moves.
 * SavingAndPresenterRulesTests covers the zero floor of the saving, suggestion rules and taking
 * the latest records across blocks.
 */
using System;
using System.IO;
using System.Linq;
using GardaDex.CoreProcessor;
using Xunit;

namespace GardaDex.CoreProcessor.Tests
{
    public class BlockRulesTests
    {
        private static YearsAndMonths Month(ushort years, byte months)
        {
            return new YearsAndMonths { Years = years, Months = months };
        }

        /// <summary>
        /// A block is its first month plus a length in months.
        /// </summary>
        private static HistoryDateBlock Block(ushort years, byte months, byte length)
        {
            return new HistoryDateBlock { First = Month(years, months), LengthMonths = length };
        }

        private static HistoryElement Element(byte days, byte hours, byte minutes)
        {
            // Every test record is in month 12 of one year, with value 1 and an empty caption, and
            // differs only in day and time.
            return new HistoryElement { Value = 1, Caption = "", Date = new HistoryDate { Years = 2026, Months = 12, Days = days, Hours = hours, Minutes = minutes } };
        }

        [Fact]
        public void ABlockStartsAtTheMultipleOfItsLengthCountedFromJanuary()
        {
            // Blocks are aligned to January. With length 3, month 6 falls in the block of months 4
            // to 6, and with length 12, month 11 maps to the block starting at month 1.
            Assert.True(HistoryDateBlock.IsEqual(Block(2026, 4, 3), HistorySeparator.ShouldStoreBlockOfMonth(Month(2026, 6), 3)));
            Assert.True(HistoryDateBlock.IsEqual(Block(2026, 1, 12), HistorySeparator.ShouldStoreBlockOfMonth(Month(2026, 11), 12)));
        }

        [Fact]
        public void ANewBlockIsCutToTheGapBetweenItsNeighbours()
        {
            // The 12-month block from month 1 sits between a previous block covering months 11 to
            // 1 (it starts in the prior year, length 3) and a next block at month 6. The gap is
            // months 2 to 5, so the result starts at month 2 with length 4.
            HistoryDateBlock fixedTerm = LocationFixer.FixInsertingTerm(Block(2026, 1, 12), Block(2025, 11, 3), Block(2026, 6, 1));
            Assert.True(HistoryDateBlock.IsEqual(Block(2026, 2, 4), fixedTerm));
            // With no neighbours, the block is returned unchanged.
            Assert.True(HistoryDateBlock.IsEqual(Block(2026, 1, 12), LocationFixer.FixInsertingTerm(Block(2026, 1, 12), null, null)));
        }

        [Fact]
        public void ARecordIsInsertedAfterItsDateAndARecordWithoutTimeBeforeTheTimedOnesOfItsDay()
        {
            // The block's contents are sorted by date, with the untimed day-3 record placed before
            // the timed one.
            DateBlockedHistoryElements block = new DateBlockedHistoryElements(new[]
            {
                Element(1, HistoryDate.HOURS_NULL, HistoryDate.MINUTES_NULL),
                Element(3, HistoryDate.HOURS_NULL, HistoryDate.MINUTES_NULL),
                Element(3, 10, 0),
            }, Block(2026, 12, 1));

            // A record at 9:30 on day 3 goes after the untimed day-3 record and before the 10:00
            // one, at index 2.
            Assert.Equal(2, LocationFixer.FixChildInsertingIndex(Element(3, 9, 30), block));
            // An untimed record goes after the untimed records of its day but before that day's
            // timed ones, which is also index 2.
            Assert.Equal(2, LocationFixer.FixChildInsertingIndex(Element(3, HistoryDate.HOURS_NULL, HistoryDate.MINUTES_NULL), block));
            // A record with a date equal to an existing one is inserted after it, here at the end.
            Assert.Equal(3, LocationFixer.FixChildInsertingIndex(Element(3, 10, 0), block));
            // A date outside the block's term is refused.
            Assert.Throws<ArgumentException>(() => LocationFixer.FixChildInsertingIndex(new HistoryElement { Date = new HistoryDate { Years = 2027, Months = 1, Days = 1 } }, block));
        }

        [Fact]
        public void BlocksRelationsCoverEveryOverlap()
        {
            HistoryDateBlock than = Block(2026, 4, 3);
            // Every case compares a block against months 4 to 6. Months 1 to 3 end before it, 3 to
            // 4 end inside it, and 3 to 6 start earlier and reach its end, which counts as
            // OuterOverlap.
            Assert.Equal(HistoryDateBlock.BlocksRelation.Older, HistoryDateBlock.GetBlocksRelation(Block(2026, 1, 3), than));
            Assert.Equal(HistoryDateBlock.BlocksRelation.OlderWithOverlap, HistoryDateBlock.GetBlocksRelation(Block(2026, 3, 2), than));
            Assert.Equal(HistoryDateBlock.BlocksRelation.OuterOverlap, HistoryDateBlock.GetBlocksRelation(Block(2026, 3, 4), than));
            // Month 7 alone starts after it, and months 6 to 7 start inside it and run past.
            Assert.Equal(HistoryDateBlock.BlocksRelation.Newer, HistoryDateBlock.GetBlocksRelation(Block(2026, 7, 1), than));
            Assert.Equal(HistoryDateBlock.BlocksRelation.NewerWithOverlap, HistoryDateBlock.GetBlocksRelation(Block(2026, 6, 2), than));
            // Months 5 to 6 and 4 to 5 lie within it. Months 4 to 7 share its start and run past,
            // which again counts as OuterOverlap.
            Assert.Equal(HistoryDateBlock.BlocksRelation.InnerOverlap, HistoryDateBlock.GetBlocksRelation(Block(2026, 5, 2), than));
            Assert.Equal(HistoryDateBlock.BlocksRelation.InnerOverlap, HistoryDateBlock.GetBlocksRelation(Block(2026, 4, 2), than));
            Assert.Equal(HistoryDateBlock.BlocksRelation.OuterOverlap, HistoryDateBlock.GetBlocksRelation(Block(2026, 4, 4), than));
            Assert.Equal(HistoryDateBlock.BlocksRelation.EqualOverlap, HistoryDateBlock.GetBlocksRelation(than, than));
        }

        [Fact]
        public void MonthsAreCountedAcrossTheYear()
        {
            // Adding one month to month 12 rolls over to month 1 of the next year. Subtracting 13
            // from month 1 lands on month 12, two years earlier.
            YearsAndMonths next = YearsAndMonths.AddMonths(Month(2026, 12), 1);
            Assert.Equal(new[] { 2027, 1 }, new[] { (int)next.Years, next.Months });
            YearsAndMonths back = YearsAndMonths.AddMonths(Month(2027, 1), -13);
            Assert.Equal(new[] { 2025, 12 }, new[] { (int)back.Years, back.Months });
            // The length is the difference without the end month: (2027 * 12 + 2) - (2025 * 12 +
            // 12) = 14.
            Assert.Equal(14, HistorySeparator.GetLengthFromTwoDates(Month(2025, 12), Month(2027, 2)));
        }
    }

    public class FileRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder,
        /// deleted in Dispose.
        /// </summary>
        private readonly AppFiles _Files = new AppFiles();

        public void Dispose()
        {
            this._Files.Dispose();
        }

        [Fact]
        public void AHistoryFileIsReadAsItWasWritten()
        {
            string path = this._Files.Directory + "2026_12_1.his";
            HistoryElement[] written =
            {
                new HistoryElement { Value = -1200, Caption = "昼食", Date = new HistoryDate { Years = 2026, Months = 12, Days = 3, Hours = 12, Minutes = 30 } },
                new HistoryElement { Value = 5000, Caption = "", Date = new HistoryDate { Years = 2026, Months = 12, Days = 25, Hours = HistoryDate.HOURS_NULL, Minutes = HistoryDate.MINUTES_NULL } },
            };
            // Two records are written as one one-month block: one timed with a non-ASCII caption,
            // and one untimed with an empty caption.
            new BinaryHistoryFileWriter(path).WriteHistory(new DateBlockedHistoryElements(written, new HistoryDateBlock { First = new YearsAndMonths { Years = 2026, Months = 12 }, LengthMonths = 1 }));

            DateBlockedHistoryElements read = new BinaryHistoryFileReader(path).Histories;
            // The records and the block term read back equal to what was written.
            Assert.Equal(written, read.GetCollectionByArray());
            Assert.Equal(new[] { 2026, 12, 1 }, new[] { (int)read.Term.First.Years, read.Term.First.Months, read.Term.LengthMonths });

            byte[] bytes = File.ReadAllBytes(path);
            // Cutting off the last two bytes makes the file unreadable, and the reader's
            // constructor throws InvalidDataException.
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 2).ToArray());
            Assert.Throws<InvalidDataException>(() => new BinaryHistoryFileReader(path));

            // The writer refuses a caption that contains a NUL character.
            written[1].Caption = "a\0b";
            Assert.Throws<ArgumentException>(() => new BinaryHistoryFileWriter(path).WriteHistory(new DateBlockedHistoryElements(written, read.Term)));
        }

        [Fact]
        public void TheStatesFileKeepsTheSavingAndActionsAndSkipsUnreadableLines()
        {
            string path = this._Files.StatesPath;
            // The states file starts with a saving of 1234, and then a single Edit action is
            // saved.
            RecentStatesFileController.CreateDefaultFile(path, 1234);
            ActionOfElement edit = new ActionOfElement { Type = ActionOfElement.ActionType.Edit, ContainedMonthOfElement = new YearsAndMonths { Years = 2026, Months = 11 }, Years = 2026, Months = 12, Days = 10, Hours = 9, Minutes = 5 };
            new RecentStatesFileController(path).SaveNewRecentActions(new[] { edit });

            // Three lines are appended: a MOVE type, an ADD line with "x" as its month, and a
            // REMOVE line with too few fields. Reloading skips all three and keeps only the saving
            // and the Edit action.
            File.AppendAllText(path, "MOVE,2026,11,2026,12,10,9,5\nADD,2026,x,2026,12,10,9,5\nREMOVE,2026,11\n");
            RecentStatesFileController reloaded = new RecentStatesFileController(path);
            Assert.Equal(1234UL, reloaded.CurrentSaving);
            Assert.Equal(new[] { edit }, reloaded.GetRecentActionsCopy());
        }

        [Fact]
        public void TheSettingsFileIsReadAsItWasSavedAndABadNumberIsRefused()
        {
            string path = this._Files.SettingsPath;
            TextFileSettings.CreateFile(path);
            ISettingsController saved = new TextFileSettings(path);
            saved.HistoriesFilesDirectory = "/some/folder/";
            saved.FilesSeparationLength = 12;
            saved.HistoriesSeparationLength = 3;
            saved.RecentActionsCount = 250;
            saved.Save();

            ISettingsController read = new TextFileSettings(path);
            Assert.Equal("/some/folder/", read.HistoriesFilesDirectory);
            // The three numeric settings read back as bytes.
            Assert.Equal(new byte[] { 12, 3, 250 }, new[] { read.FilesSeparationLength, read.HistoriesSeparationLength, read.RecentActionsCount });

            // 300 does not fit in a byte, so the whole file is refused with
            // SettingsFileInvalidException.
            File.WriteAllLines(path, new[] { "/some/folder/", "12", "300", "250" });
            Assert.Throws<SettingsFileInvalidException>(() => new TextFileSettings(path));
        }

        [Fact]
        public void SettingsRefuseAFolderInsideTheCurrentOne()
        {
            this._Files.Prepare();
            string inner = this._Files.HistoriesDirectory + "inner";
            Directory.CreateDirectory(inner);
            Settings settings = new Settings(new TextFileSettings(this._Files.SettingsPath));
            bool mayRebuild, mayMoveFiles;
            // The settings refuse a histories folder that lies inside the current one.
            Assert.Throws<Settings.SettingValueInvalidException>(() => settings.ChangeSettings(inner, 0, 1, 30, out mayRebuild, out mayMoveFiles));
        }

        [Fact]
        public void HistoryFilesAreNamedByTheirBlockAndSortedByDate()
        {
            string basePath = this._Files.Directory;
            HistoryDateBlock march = new HistoryDateBlock { First = new YearsAndMonths { Years = 2026, Months = 3 }, LengthMonths = 1 };
            // With no file separation, the file sits directly in the base folder, named by the
            // block's year, first month and length.
            Assert.Equal(basePath + "2026_3_1.his", new DateNamedFileManager(basePath, ".his", 0).ProvideFilePath(march));
            string separated = new DateNamedFileManager(basePath, ".his", 12).ProvideFilePath(march);
            // With separation 12, the file goes into a subfolder named for the twelve-month span
            // from January, and ProvideFilePath creates that subfolder.
            Assert.Equal(basePath + "2026_1" + Path.DirectorySeparatorChar + "2026_3_1.his", separated);
            Assert.True(Directory.Exists(Path.GetDirectoryName(separated)));

            // Files with a non-date name or another extension are written alongside, to check that
            // they are left out.
            foreach (string name in new[] { "2026_10_1.his", "2025_12_1.his", "2026_2_1.his", "notes.his", "2026_1_1.txt" })
                File.WriteAllText(basePath + name, "");
            File.WriteAllText(separated, "");
            string[] sorted = new DateNamedFileManager(basePath, ".his", 0).GetFilePathsWithSort();
            // Sorting is by the date in the name, not by text, where 2026_10 would come before
            // 2026_2. The file inside the 2026_1 subfolder is included, so the search also covers
            // subfolders.
            Assert.Equal(new[] { "2025_12_1.his", "2026_2_1.his", "2026_3_1.his", "2026_10_1.his" }, sorted.Select(Path.GetFileName));
        }

        [Fact]
        public void AFolderIsMovedWithItsSubfoldersButNotOntoAnExistingOne()
        {
            string source = this._Files.Directory + "source";
            Directory.CreateDirectory(Path.Combine(source, "2026_1", "deep"));
            File.WriteAllText(Path.Combine(source, "2026_1", "deep", "a.his"), "a");
            string destination = this._Files.Directory + "destination";

            // The whole tree, with its nested folders and file contents, moves to a destination
            // that did not exist, and the source is removed.
            DirectoryMover.MoveDirectory(source, destination);
            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "2026_1", "deep", "a.his")));
            Assert.False(Directory.Exists(source));

            Directory.CreateDirectory(source);
            // Moving onto an existing destination throws DirectoryExistedYetException.
            Assert.Throws<DirectoryMover.DirectoryExistedYetException>(() => DirectoryMover.MoveDirectory(source, destination));
        }
    }

    public class SavingAndPresenterRulesTests
    {
        [Fact]
        public void TheSavingStopsAtZeroAndRefusesANegativeSum()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                RecentStatesFilesCurrentSavingController saving = new RecentStatesFilesCurrentSavingController(new RecentStatesFileController(files.StatesPath));
                saving.SaveFrom(300m);
                // The simulation reports whether a difference would make the saving negative. From
                // 300, -300 reaches exactly 0 and gives false, and -301 gives true.
                Assert.False(saving.SimulateApplyDifferenceWithGetNegativity(-300));
                Assert.True(saving.SimulateApplyDifferenceWithGetNegativity(-301));
                // Applying -301 anyway stores 0 rather than a negative value, as read back from
                // the states file.
                saving.SaveWithApplyDifference(-301);
                Assert.Equal(0UL, new RecentStatesFileController(files.StatesPath).CurrentSaving);
                // A negative starting value is refused.
                Assert.Throws<ArgumentException>(() => saving.SaveFrom(-1m));
            }
        }

        [Fact]
        public void SuggestionsRefuseTheSeparatorCharacterAndKeepOneOfEach()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                CaptionSuggestsTaker suggests = new CaptionSuggestsTaker(new TextCaptionSuggestsFileController(files.SuggestsPath));
                // The NUL character is refused in a suggestion, as it is in history captions.
                Assert.Throws<ArgumentException>(() => suggests.Add("a\0b"));
                Assert.True(suggests.Add("lunch"));
                // Add returns false for a duplicate, so only one entry of each caption is kept.
                Assert.False(suggests.Add("lunch"));
            }
        }

        [Fact]
        public void TheLatestRecordsAreTakenAcrossBlocksOldestFirst()
        {
            using (AppFiles files = new AppFiles().Prepare())
            {
                bool invalid;
                MainPresenter recorder = files.Recorder();
                recorder.AddToHistories(1, "a1", 2026, 11, 1, out invalid);
                recorder.AddToHistories(2, "a2", 2026, 11, 2, out invalid);
                recorder.AddToHistories(3, "b1", 2026, 12, 1, out invalid);

                HistoryElement[] histories;
                // Two records are in the month-11 block and one is in month 12. The latest two
                // come from both blocks, oldest first.
                Assert.True(recorder.TryGetLatestHistoriesByCount(2, out histories));
                Assert.Equal(new[] { "a2", "b1" }, histories.Select(history => history.Caption));
                // Asking for more records than exist returns false but still fills the array with
                // all three.
                Assert.False(recorder.TryGetLatestHistoriesByCount(4, out histories));
                Assert.Equal(3, histories.Length);
            }
        }
    }
}
