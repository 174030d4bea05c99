/*
 * Abstract holder of one unsigned saving total, set directly or by a signed difference, with a
 * check for whether a difference would go below zero.
 */
namespace GardaDex.CoreProcessor {
    public abstract class CurrentSavingDataController {
        public abstract ulong CurrentSaving { get; }

        public abstract void SaveWithApplyDifference(long savingDifference);
        public abstract void SaveFrom(ulong value);
        public abstract void SaveFrom(decimal value);

        public abstract bool SimulateApplyDifferenceWithGetNegativity(long savingDifference);
    }
}
