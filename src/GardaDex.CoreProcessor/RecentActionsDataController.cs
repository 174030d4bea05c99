/*
 * Abstract source and sink for recent-action arrays, loaded and saved whole.
 */
namespace GardaDex.CoreProcessor {
    public abstract class RecentActionsDataController {
        public abstract ActionOfElement[] LoadActions();
        public abstract void SaveActions(ActionOfElement[] actions);
    }
}
