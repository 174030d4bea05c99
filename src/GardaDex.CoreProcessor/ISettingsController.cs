/*
 * Contract for four read-write settings properties plus a parameterless Save method.
 */
namespace GardaDex.CoreProcessor {
    public interface ISettingsController {
        string HistoriesFilesDirectory { get; set; }
        byte FilesSeparationLength { get; set; }
        byte HistoriesSeparationLength { get; set; }
        byte RecentActionsCount { get; set; }

        void Save();
    }
}
