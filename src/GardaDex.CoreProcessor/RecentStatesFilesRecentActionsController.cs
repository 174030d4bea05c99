/*
 * Adapts RecentStatesFileController to RecentActionsDataController: loading returns a copy of the
 * file object's actions, and saving replaces them and rewrites the whole file, including its
 * current saving.
 */
namespace GardaDex.CoreProcessor {
    public class RecentStatesFilesRecentActionsController : RecentActionsDataController {
        private RecentStatesFileController _BaseFile;

        public RecentStatesFilesRecentActionsController(RecentStatesFileController recentStatesFile) {
            this._BaseFile = recentStatesFile;
        }

        public override ActionOfElement[] LoadActions() {
            return this._BaseFile.GetRecentActionsCopy();
        }

        public override void SaveActions(ActionOfElement[] actions) {
            this._BaseFile.SaveNewRecentActions(actions);
        }
    }
}
