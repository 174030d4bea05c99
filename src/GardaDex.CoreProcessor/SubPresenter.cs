/*
 * Serves the settings screen: the constructor loads the settings, histories, suggests and current
 * saving, and the methods offer default values, input checks, settings changes, suggest editing,
 * saving recompute and clearing of all histories. It holds the Settings object itself, and
 * ChangeSettings hands that same object to SettingsChangingHelper, which calls ChangeSettings on
 * it. The static RecomputeCurrentSavingWithSaveFrom is shared with FilesPreparater and
 * SettingsChangingHelper.
 */
using System.Collections.Generic;
using System.IO;

namespace GardaDex.CoreProcessor
{
    public class SubPresenter // for config and change setting
    {
        public string Settings_HistoriesFilesDirectory
            { get { return this._Settings.HistoriesFilesDirectory; } }
        public byte   Settings_FilesSeparationLength
            { get { return this._Settings.FilesSeparationLength;   } }
        public byte   Settings_HistoriesSeparationLength
            { get { return this._Settings.HistoriesSeparationLength;   } }
        public byte   Settings_RecentActionsCount
            { get { return this._Settings.RecentActionsCount; } }

        /// <summary>
        /// Kept as a path so ClearHistories can recreate the default recent-states file.
        /// </summary>
        private string _RecentStatesFilesPath;

        private DateNamedFileManager _Namer;
        private HistoriesManager   _Histories;
        private CaptionSuggestsTaker _Suggests;
        private Settings _Settings;
        private CurrentSavingDataController _Saving;

        public SubPresenter(string settingsFilesPath, string historyFilesExtension,
            string suggestsFilePath, string recentStatesFilesPath)
        {
            this._Settings = new Settings(new TextFileSettings(settingsFilesPath));
            this._Namer = new DateNamedFileManager(
                this._Settings.HistoriesFilesDirectory,
                historyFilesExtension,
                this._Settings.FilesSeparationLength
            );
            this._Histories = new HistoriesManager(
                new HistoryCollectionsController( this._Namer.GetFilePathsWithSort() ),
                this._Settings.HistoriesSeparationLength,
                this._Namer
            );
            this._Suggests = new CaptionSuggestsTaker(
                new TextCaptionSuggestsFileController(suggestsFilePath));

            this._RecentStatesFilesPath = recentStatesFilesPath;

            RecentStatesFileController recentStatesFileController = new RecentStatesFileController(
                this._RecentStatesFilesPath
                );
            this._Saving = new RecentStatesFilesCurrentSavingController(recentStatesFileController);
        }

        public void GetDefaultSettings(string appDirectory,
            out string HistoriesFilesDirectory,
            out byte   FilesSeparationLength,
            out byte HistoriesSeparationLength, out byte RecentActionsCount)
        {
            Settings.GetDefaultValues(appDirectory,
                out HistoriesFilesDirectory, out FilesSeparationLength,
                out HistoriesSeparationLength, out RecentActionsCount);
        }

        /// <summary>
        /// Returns true when any input is invalid and sets one flag per input. Only the directory
        /// and the histories separation length are checked against _Settings; the other two flags
        /// are always false here.
        /// </summary>
        public bool ValidateInputValuesForChangeSettings(
            string inputHistoriesFilesDirectory,
            out bool invalidHistoriesFilesDirectory,
            byte inputFilesSeparationLength,
            out bool invalidFilesSeparationLength,
            byte inputHistoriesSeparationLength,
            out bool invalidHistoriesSeparationLength,
            byte inputRecentActionsCount,
            out bool invalidRecentActionsCount)
        {
            bool first;
            invalidHistoriesFilesDirectory = this._Settings.SimulateSetting_HistoriesFilesDirectory(
                inputHistoriesFilesDirectory, out first);
            invalidFilesSeparationLength = false;
            invalidHistoriesSeparationLength = this._Settings.SimulateSetting_HistoriesSeparationLength(inputHistoriesSeparationLength);
            invalidRecentActionsCount = false;

            if (invalidHistoriesFilesDirectory
                || invalidFilesSeparationLength
                || invalidHistoriesSeparationLength)
            {
                return true;
            }
            else
            { return invalidRecentActionsCount; }
        }

        /// <summary>
        /// The change takes effect inside the helper's constructor, so calling this changes
        /// _Settings. The returned helper carries the flags for moving files, rebuilding and
        /// recomputing.
        /// </summary>
        public SettingsChangingHelper ChangeSettings(
            string newHistoriesFilesDirectory,
            byte   newFilesSeparationLength,
            byte newHistoriesSeparationLength, byte newRecentActionsCount)
        {
            return new SettingsChangingHelper(
                this._Namer.Extension,
                this._Settings, this._Saving,
                newHistoriesFilesDirectory,
                newFilesSeparationLength,
                newHistoriesSeparationLength, newRecentActionsCount
                );
        }

        public void AddSuggest(string item)
        {
            // The file is written only when Add returns true.
            if( this._Suggests.Add(item) )
            {
                this._Suggests.Save();
            }
        }

        public bool TryRemoveSuggest(string item)
        {
            // When Remove returns false, nothing is saved and false is returned.
            if( this._Suggests.Remove(item) )
            {
                this._Suggests.Save();
                return true;
            }
            else
            { return false; }
        }

        public string[] GetSuggests()
        { return this._Suggests.GetByArray(); }

        public void RecomputeCurrentSavingWithSave()
        {
            // Uses the HistoriesManager built in the constructor, which was based on the settings
            // as they were then.
            SubPresenter.RecomputeCurrentSavingWithSaveFrom(
                this._Saving, this._Histories );
        }

        public static void RecomputeCurrentSavingWithSaveFrom(
            CurrentSavingDataController saving,
            HistoriesManager histories)
        {
            // Unlike the difference-based updates in MainPresenter, this saves a value computed
            // from the histories passed in.
            saving.SaveFrom( histories.ComputeCurrentSaving() );
        }

        public void ClearHistories()
        {
            // Reads the directory from _Settings when called, so after ChangeSettings it is the
            // new directory. Subdirectories are deleted recursively and files one by one; the
            // directory itself stays.
            foreach (string d in Directory.GetDirectories( this.Settings_HistoriesFilesDirectory ))
            { Directory.Delete(d, true); }

            foreach (string f in Directory.GetFiles( this.Settings_HistoriesFilesDirectory ))
            { File.Delete(f); }

            // Recreates with defaults the recent-states file that MainPresenter reads both the
            // saving and the recent actions from.
            RecentStatesFileController.CreateDefaultFile(this._RecentStatesFilesPath);
        }
    }
}
