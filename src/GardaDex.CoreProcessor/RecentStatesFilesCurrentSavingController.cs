/*
 * Adapts RecentStatesFileController to the CurrentSavingDataController contract. The saving is
 * read from the file object once, at construction, and cached. Both SaveFrom overloads and
 * SaveWithApplyDifference update the cache and then rewrite the file through SaveNewCurrentSaving.
 * Differences are applied by _GetDifferenceAppliedSaving, which clamps the result at zero and
 * reports whether clamping happened.
 */
using System;

namespace GardaDex.CoreProcessor {
    public class RecentStatesFilesCurrentSavingController : CurrentSavingDataController {
        private RecentStatesFileController _BaseFile;
        private ulong _CurrentSaving;

        public override ulong CurrentSaving {
            get { return this._CurrentSaving; }
        }

        public RecentStatesFilesCurrentSavingController(RecentStatesFileController recentStatesFile) {
            this._BaseFile = recentStatesFile;


            this._CurrentSaving = this._BaseFile.CurrentSaving;
        }

        public override void SaveFrom(ulong value) {
            this._CurrentSaving = value;
            this._BaseFile.SaveNewCurrentSaving(this.CurrentSaving);
        }

        /// <summary>
        /// Negative values throw ArgumentException; the cast truncates fractions, so 12.9 saves 12,
        /// and values above ulong.MaxValue throw OverflowException.
        /// </summary>
        public override void SaveFrom(decimal value) {
            if (value < 0) {
                throw new ArgumentException();
            }

            this.SaveFrom((ulong)value);
        }

        public override void SaveWithApplyDifference(long savingDifference) {
            bool dummy;
            this.SaveFrom(this._GetDifferenceAppliedSaving(savingDifference, out dummy));
        }

        public override bool SimulateApplyDifferenceWithGetNegativity(long savingDifference) {
            bool forReturnValue;

            this._GetDifferenceAppliedSaving(savingDifference, out forReturnValue);

            return forReturnValue;
        }

        /// <summary>
        /// With a saving of 100, a difference of -40 gives 60 and -150 gives 0 with negativity
        /// true. A sum past ulong.MaxValue, or a difference of long.MinValue whose negation
        /// overflows, throws OverflowException, in the simulation as well.
        /// </summary>
        private ulong _GetDifferenceAppliedSaving(long savingDifference, out bool negativity) {
            if (savingDifference >= 0) {
                negativity = false;
                return checked(this._CurrentSaving + (ulong)savingDifference);
            } else {
                ulong replacedValue = checked((ulong)(-savingDifference));
                if (replacedValue > this._CurrentSaving) {
                    negativity = true;
                    return 0;
                } else {
                    negativity = false;
                    return checked(this._CurrentSaving - replacedValue);
                }
            }
        }
    }
}
