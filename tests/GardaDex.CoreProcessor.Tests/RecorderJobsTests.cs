using System.IO;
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
                recorder.AddToHistories(5000, "salary", 2026, 11, 25, out invalid1);
                recorder.AddToHistories(-1200, "lunch", 2026, 12, 3, 12, 30, out invalid2);
                Assert.False(invalid1 || invalid2);
                Assert.True(File.Exists(files.HistoriesDirectory + "2026_12_1.his"));

                MainPresenter restarted = files.Recorder();
                HistoryElement[] histories;
                ushort years; byte months, length;
                Assert.True(restarted.TryGetLastHistories(out histories, out years, out months, out length));
                Assert.Equal(new[] { 2026, 12, 1 }, new[] { (int)years, months, length });
                HistoryElement lunch = Assert.Single(histories);
                Assert.Equal("lunch", lunch.Caption);
                Assert.Equal(-1200, lunch.Value);
                Assert.Equal(30, lunch.Date.Minutes);

                Assert.True(restarted.TryGetPreviousHistories(years, months, length, out histories, out years, out months, out length));
                Assert.Equal("salary", Assert.Single(histories).Caption);
                Assert.Equal(HistoryDate.HOURS_NULL, histories[0].Date.Hours);
                Assert.Equal(3800UL, restarted.CurrentSaving);
            }
        }
    }
}
