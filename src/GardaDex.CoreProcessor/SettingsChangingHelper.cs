/*
 * Applies a settings change and then steers the follow-up work on the history files. The
 * constructor builds a namer from the settings as they are before ChangeSettings is called, so
 * _CurrentNamer points at the existing files while _CurrentSettings holds the new values. When
 * files must move, rebuilding is held back and a recompute of the current saving is flagged.
 * MoveFiles then restores the rebuild flag kept from construction. Each step replaces
 * _CurrentNamer, so the next step works on the file layout left by the one before.
 */
namespace GardaDex.CoreProcessor
{
    public class SettingsChangingHelper
    {
        public  bool MayRebuild { get; private set; }
        public  bool MayMoveFiles { get; private set; }
        public  bool NeededRecomputeSaving { get; private set; }

        private DateNamedFileManager _CurrentNamer;
        private SettingsReferencer _CurrentSettings;
        private CurrentSavingDataController _SavingController;

        /// <summary>
        /// Keeps the rebuild answer from ChangeSettings, because MayRebuild is forced to false
        /// while a move is pending.
        /// </summary>
        private bool _FirstMayRebuild;

        public SettingsChangingHelper(string historiesFilesExtension, Settings settings, CurrentSavingDataController saving,
                                    string newHistoriesFilesDirectory, byte newFilesSeparationLength,
                                    byte newHistoriesSeparationLength, byte newRecentActionsCount)
        {
            this._CurrentNamer = new DateNamedFileManager(
                settings.HistoriesFilesDirectory, historiesFilesExtension, settings.FilesSeparationLength
                );

            this._SavingController = saving;

            bool mayRebuild, mayMoveFiles;
            settings.ChangeSettings(newHistoriesFilesDirectory, newFilesSeparationLength,
                newHistoriesSeparationLength, newRecentActionsCount,
                out mayRebuild, out mayMoveFiles);
            this._CurrentSettings = new SettingsReferencer(settings);

            this._FirstMayRebuild   = mayRebuild;
            this.MayMoveFiles          = mayMoveFiles;
            // When a move is needed, the rebuild waits until MoveFiles and the saving is marked
            // for recompute. Otherwise the rebuild flag comes straight from ChangeSettings.
            if (this.MayMoveFiles)
            {
                this.MayRebuild            = false;
                this.NeededRecomputeSaving = true;
            }
            else
            {
                this.MayRebuild            = mayRebuild;
                this.NeededRecomputeSaving = false;
            }
        }

        public void Rebuild()
        {
            // Recreates the files with the new file separation length under the namer's current
            // base path. The namer is then replaced so that later steps use the new length.
            DateNamedFileManager.RecreateWithChangeSeparationLength(
                this._CurrentNamer, this._CurrentSettings.FilesSeparationLength
                );
            this._CurrentNamer = new DateNamedFileManager(this._CurrentNamer.BasePath, this._CurrentNamer.Extension,
                this._CurrentSettings.FilesSeparationLength);
        }

        public void MoveFiles()
        {
            // Moves the files to the new directory but keeps the current separation length;
            // Rebuild can change the length afterwards.
            DateNamedFileManager.RecreateWithMoveBaseDirectory(
                this._CurrentNamer, this._CurrentSettings.HistoriesFilesDirectory
                );
            this._CurrentNamer = new DateNamedFileManager(
                this._CurrentSettings.HistoriesFilesDirectory, this._CurrentNamer.Extension,
                this._CurrentNamer.SeparationLength
                );

            // With the move done, the rebuild decision held back in the constructor becomes
            // available again.
            this.MayRebuild = this._FirstMayRebuild;
            this.NeededRecomputeSaving = false;
        }

        public void RecomputeCurrentSaving()
        {
            // A fresh namer for the new directory is built before the file paths are read, so the
            // recompute lists the files where they now are.
            this._CurrentNamer = new DateNamedFileManager(
                this._CurrentSettings.HistoriesFilesDirectory, this._CurrentNamer.Extension,
                this._CurrentNamer.SeparationLength
                );
            // Builds a HistoriesManager from the current files and new histories separation
            // length, and saves the saving computed from it.
            SubPresenter.RecomputeCurrentSavingWithSaveFrom(
                this._SavingController,
                new HistoriesManager(
                    new HistoryCollectionsController( this._CurrentNamer.GetFilePathsWithSort() ),
                    this._CurrentSettings.HistoriesSeparationLength,
                    this._CurrentNamer
                    )
                );
        }
    }
}
