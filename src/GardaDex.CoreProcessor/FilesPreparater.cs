/*
 * Records three file paths (settings, recent states, suggests) and whether each file existed when
 * this object was built, and offers a method to create each one. The existence flags are set only
 * in the constructor; the create methods do not update them, so callers check a flag first and
 * then call the matching create method. Creating the settings file also makes the default
 * histories directory. The recent-states overload that takes settings writes a default file, then
 * stores a current saving computed from the history files already in the configured directory.
 */
using System.IO;

namespace GardaDex.CoreProcessor
{
    public class FilesPreparater
    {
        public  string SettingsFilesPath { get; private set; }
        public  bool   IsSettingsFileExisted { get; private set; }
        public  string RecentStatesFilesPath { get; private set; }
        public  bool   IsRecentStatesFileExisted { get; private set; }
        public  string SuggestsFilesPath { get; private set; }
        public  bool   IsSuggestsFileExisted { get; private set; }

        public FilesPreparater(string settingsFilesPath, string recentStatesFilesPath, string suggestsFilesPath)
        {
            this.SettingsFilesPath     = settingsFilesPath;
            this.RecentStatesFilesPath = recentStatesFilesPath;
            this.SuggestsFilesPath     = suggestsFilesPath;

            // Each flag is a snapshot taken here, so a file created later through this object
            // still shows as not existing.
            if (File.Exists(this.SettingsFilesPath)) this.IsSettingsFileExisted = true;
            else this.IsSettingsFileExisted = false;

            if (File.Exists(this.RecentStatesFilesPath)) this.IsRecentStatesFileExisted = true;
            else this.IsRecentStatesFileExisted = false;

            if (File.Exists(this.SuggestsFilesPath)) this.IsSuggestsFileExisted = true;
            else this.IsSuggestsFileExisted = false;
        }

        public void CreateNewSettingsFileAndPreparateDefaultState(string appDirectory)
        {
            string defaulthistoriesFilesDirectory;
            byte
                defaultFilesSeparationLength,
                defaultHistoriesSeparationLength,
                defaultRecentActionsCount;
            Settings.GetDefaultValues(appDirectory,
                out defaulthistoriesFilesDirectory,
                out defaultFilesSeparationLength,
                out defaultHistoriesSeparationLength,
                out defaultRecentActionsCount);

            // The directory is created only when missing; Directory.CreateDirectory also creates
            // any missing parent folders.
            if ( ! Directory.Exists( defaulthistoriesFilesDirectory ) )
            { Directory.CreateDirectory( defaulthistoriesFilesDirectory ); }

            // The file is created first, then filled with the default values through a
            // TextFileSettings opened on the same path.
            TextFileSettings.CreateFile(this.SettingsFilesPath);

            Settings.SaveDefaultValues(
                new TextFileSettings( this.SettingsFilesPath ), appDirectory
                );
        }

        public void CreateNewRecentStatesFile()
        { RecentStatesFileController.CreateDefaultFile(this.RecentStatesFilesPath); }

        public void CreateNewRecentStatesFile(
            SettingsReferencer settings,
            string historiesFilesExtension
            )
        {
            // The default file is written first so that the RecentStatesFileController built below
            // opens a file that exists. The recomputed saving is then saved over the default
            // value.
            this.CreateNewRecentStatesFile();

            // The namer and histories use the passed settings, so the recomputed saving covers the
            // history files already in the configured directory, split by the configured
            // separation lengths.
            DateNamedFileManager namer = new DateNamedFileManager(
                settings.HistoriesFilesDirectory,
                historiesFilesExtension,
                settings.FilesSeparationLength
                );
            HistoriesManager histories = new HistoriesManager(
                new HistoryCollectionsController( namer.GetFilePathsWithSort() ),
                settings.HistoriesSeparationLength,
                namer
                );

            SubPresenter.RecomputeCurrentSavingWithSaveFrom(
                new RecentStatesFilesCurrentSavingController(
                    new RecentStatesFileController( this.RecentStatesFilesPath )
                    ),
                histories
                );
        }

        public void CreateNewSuggestsFile()
        { TextCaptionSuggestsFileController.CreateEmptyFile(this.SuggestsFilesPath); }
    }
}
