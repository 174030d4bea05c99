/*
 * Serves the main form: the constructor opens the settings, history files, recent-states file and
 * suggests file, and the methods add, edit and remove history elements, page through date blocks,
 * and read suggests and recent actions. Every change runs in the same order: update the in-memory
 * histories, save the history file, check whether the value difference would make the current
 * saving negative, apply and save that difference, then record a recent action stamped with the
 * local time. A date block is given either as a first year/month plus a length in months or as
 * first and next year/month. Neighbouring blocks are found by adding -1 or +1 to a block's index.
 */
using System;
using System.Collections.Generic;

namespace GardaDex.CoreProcessor
{
    // このクラスはアプリケーションのコードにおける メインの扱いで、わかりやすくするためにフォルダ構造に関わらず一番に近い名前空間においています。
    public class MainPresenter
    {
        public string Settings_HistoriesFilesDirectory
            { get { return _Settings.HistoriesFilesDirectory; } }
        public  byte  Settings_FilesSeparationLength
            { get { return _Settings.FilesSeparationLength;   } }
        public  byte  Settings_HistoriesSeparationLength
            { get { return _Settings.HistoriesSeparationLength;   } }
        public  byte  Settings_RecentActionsCount
            { get { return _Settings.RecentActionsCount;   } }
        /// <summary>
        /// The current saving as held by the recent-states controller; each add, edit and remove
        /// changes it by that operation's value difference.
        /// </summary>
        public  ulong CurrentSaving
            { get { return _Saving.CurrentSaving; } }

        private SettingsReferencer _Settings;
        private HistoriesManager _Histories;
        private CurrentSavingDataController _Saving;
        /// <summary>
        /// The same namer instance is passed into _Histories, so both use one directory, one
        /// extension and one file separation length.
        /// </summary>
        private DateNamedFileManager _Namer;
        private CaptionSuggestsTaker _Suggests;
        private RecentActionsController _RecentActions;

        /// <summary>
        /// Offsets added to a block's index to reach the block before or after it;
        /// _GetHistoriesExistenceByIndex then checks that the result is in range.
        /// </summary>
        const int INDEX_PREVIOUS = -1;
        const int INDEX_NEXT = 1;

        // for メインフォーム
        public MainPresenter(string settingsFilesPath, string historyFilesExtension, string recentStatesFilesPath, string suggestsFilePath)
        {
            // The order matters: the namer needs the directory and file separation length from
            // settings, and the histories manager needs the namer's sorted file paths.
            this._Settings = new SettingsReferencer(
                new TextFileSettings(settingsFilesPath)
                );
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

            // recentStatesControllersは1つのファイルを扱う必要があるので、1つのファイル管理権限クラスをswitcherが引き継いで扱ってあげます。

            RecentStatesFileController recentStatesFileController = new RecentStatesFileController(
                recentStatesFilesPath
                );
            this._Saving = new RecentStatesFilesCurrentSavingController(recentStatesFileController);
            // RecentActionsCount is a byte passed by value, so this presenter keeps the count it
            // read at construction.
            this._RecentActions = new RecentActionsController(
                new RecentStatesFilesRecentActionsController(recentStatesFileController),
                this._Settings.RecentActionsCount
                );
            this._Suggests = new CaptionSuggestsTaker(
                new TextCaptionSuggestsFileController(suggestsFilePath)
                );
        }

        /// <summary>
        /// Builds a block key from a first year/month and a length in months. For example, month 4
        /// with length 3 gives First at month 4 of that year and LengthMonths 3.
        /// </summary>
        static HistoryDateBlock _ValuesToOneDateBlock(
            ushort firstYears, byte firstMonths,
            byte length
            )
        {
            return new HistoryDateBlock()
            {
                LengthMonths = length,
                First = new YearsAndMonths()
                {
                    Years = firstYears,
                    Months = firstMonths
                }
            };
        }

        /// <summary>
        /// Copies the year and month into a YearsAndMonths as given, with no range check.
        /// </summary>
        static YearsAndMonths _ValuesToYearsAndMonths(
            ushort years, byte months
            )
        {
            return new YearsAndMonths()
            {
                Years = years,
                Months = months
            };
        }

        /// <summary>
        /// Turns the first/next form into the length form: LengthMonths comes from
        /// HistorySeparator.GetLengthFromTwoDates on First and the next year/month, so both kinds
        /// of public overload look up blocks with the same kind of key.
        /// </summary>
        static HistoryDateBlock _ValuesToOneDateBlock(
            ushort firstYears, byte firstMonths,
            ushort nextYears, byte nextMonths
            )
        {
            HistoryDateBlock history = new HistoryDateBlock()
            {
                First = _ValuesToYearsAndMonths( firstYears, firstMonths )
            };

            history.LengthMonths = HistorySeparator.GetLengthFromTwoDates(
                history.First,
                _ValuesToYearsAndMonths( nextYears, nextMonths ) );

            return history;
        }

        // for メソッドの類
        void _AddRecentAction(ActionOfElement.ActionType type, YearsAndMonths containedMonth)
        {
            // DateTime.Now is read once so that all five time fields come from the same instant.
            // The checked casts cannot overflow, because DateTime years fit in a ushort and the
            // month, day, hour and minute fit in a byte.
            DateTime now = DateTime.Now;
            // The time fields record when the action happened; ContainedMonthOfElement records the
            // month of the history element it touched.
            _RecentActions.AddActionAndSave( new ActionOfElement()
            {
                Type = type,
                Years   = checked((ushort)now.Year   ),
                Months  = checked((byte)now.Month    ),
                Days    = checked((byte)now.Day      ),
                Hours   = checked((byte)now.Hour     ),
                Minutes = checked((byte)now.Minute   ),

                ContainedMonthOfElement = containedMonth
            } );
        }
        /// <summary>
        /// Splits the local time the same way as _AddRecentAction. AddToHistoriesWithAutoSetNowTime
        /// also uses it.
        /// </summary>
        public static void GetNowTime(out ushort years, out byte months, out byte days, out byte hours, out byte minutes)
        {
            DateTime now = DateTime.Now;
            years = checked((ushort)now.Year);
            months = checked((byte)now.Month);
            days = checked((byte)now.Day);
            hours = checked((byte)now.Hour);
            minutes = checked((byte)now.Minute);
        }
        // for form_main
        public void RemoveInHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            int index,
            out bool savingInvalid)
        {
            // When RemoveHistory returns false, nothing is saved, no action is recorded and
            // savingInvalid is false.
            HistoryElement historyRemoved;
            if (
                _Histories.RemoveHistory(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength ),
                    index,
                    out historyRemoved
                    )
                )
            {
                _Histories.SaveFile();

                // The removed element's value is taken away from the saving: removing an element
                // worth 500 gives a difference of -500.
                long minusValue = checked(0 - historyRemoved.Value);

                // The negativity check runs on the saving before the difference is applied. The
                // difference is applied and saved whatever the result, and savingInvalid only
                // reports the result to the caller.
                savingInvalid = _Saving.SimulateApplyDifferenceWithGetNegativity(
                    minusValue );
                _Saving.SaveWithApplyDifference( minusValue );

                // The action carries the removed element's own year and month, which need not be
                // the block's first month.
                this._AddRecentAction(
                    ActionOfElement.ActionType.Remove,
                    new YearsAndMonths()
                    {
                        Years = historyRemoved.Date.Years,
                        Months= historyRemoved.Date.Months
                    }
                    );
            }
            else { savingInvalid = false; }
        }

        // for form_main
        public void RemoveInHistories(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths,
            int index,
            out bool savingInvalid)
        {
            // Same steps as the overload above, except the block key is built from first and next
            // year/month.
            HistoryElement historyRemoved;
            if (
                _Histories.RemoveHistory(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths ),
                    index,
                    out historyRemoved
                    )
                )
            {
                _Histories.SaveFile();

                long minusValue = checked(0 - historyRemoved.Value);

                savingInvalid = _Saving.SimulateApplyDifferenceWithGetNegativity(
                    minusValue );
                _Saving.SaveWithApplyDifference( minusValue );

                this._AddRecentAction(
                    ActionOfElement.ActionType.Remove,
                    new YearsAndMonths()
                    {
                        Years = historyRemoved.Date.Years,
                        Months= historyRemoved.Date.Months
                    }
                    );
            }
            else { savingInvalid = false; }
        }

        // for form_main
        public void EditHistory(
            int value, string caption,
            ushort years, byte months, byte days, byte hours, byte minutes, 
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            int index,
            out bool savingInvalid)
        {
            // An edit is a remove followed by an add. The new element's date comes from the
            // arguments, so it need not fall in the block it was removed from.
            HistoryElement historyRemoved;
            if (
                _Histories.RemoveHistory(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength ),
                    index,
                    out historyRemoved
                    )
                )
            {
                HistoryDateBlock historyDateBlock;
                _Histories.AddHistory(
                    _ValuesToOneElement(
                        value,
                        caption,
                        years, months, days, hours, minutes
                        ),
                    out historyDateBlock
                );
                this._Histories.SaveFile();

                // The difference is new value minus old value: editing 300 to 450 gives +150, and
                // editing 450 to 300 gives -150.
                long difference = checked( value - historyRemoved.Value );
                savingInvalid = _Saving.SimulateApplyDifferenceWithGetNegativity(
                    difference );
                this._Saving.SaveWithApplyDifference( difference );

                // The recorded month is the old element's month, even when the new date falls in
                // another month.
                this._AddRecentAction(
                    ActionOfElement.ActionType.Edit,
                    new YearsAndMonths()
                    {
                        Years = historyRemoved.Date.Years,
                        Months= historyRemoved.Date.Months
                    }
                    );
            }
            else
            { savingInvalid = false; }
        }

        // for form_main
        public void EditHistory(
            int value, string caption,
            ushort years, byte months, byte days,
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            int index,
            out bool savingInvalid)
        {
            // Passes HistoryDate.HOURS_NULL and MINUTES_NULL in place of a time, for elements that
            // carry only a date.
            EditHistory(
                value, caption, 
                years, months, days, HistoryDate.HOURS_NULL, HistoryDate.MINUTES_NULL,
                lFirstYears, lFirstMonths, lLength, index,
                out savingInvalid
                );
        }

        // for form_main
        public void EditHistory(
            int value, string caption,
            ushort years, byte months, byte days, byte hours, byte minutes, 
            ushort lFirstYears, byte lFirstMonths, ushort lNextYears, byte lNextMonths,
            int index,
            out bool savingInvalid)
        {
            // Same steps as the length-based EditHistory, with the block key built from first and
            // next year/month.
            HistoryElement historyRemoved;
            if (
                _Histories.RemoveHistory(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths ),
                    index,
                    out historyRemoved
                    )
                )
            {
                HistoryDateBlock historyDateBlock;
                _Histories.AddHistory(
                    _ValuesToOneElement(
                        value,
                        caption,
                        years, months, days, hours, minutes
                        ),
                    out historyDateBlock
                );
                this._Histories.SaveFile();

                long difference = checked( value - historyRemoved.Value );
                savingInvalid = this._Saving.SimulateApplyDifferenceWithGetNegativity(
                    difference );
                this._Saving.SaveWithApplyDifference( difference );

                this._AddRecentAction(
                    ActionOfElement.ActionType.Edit,
                    new YearsAndMonths()
                    {
                        Years = historyRemoved.Date.Years,
                        Months= historyRemoved.Date.Months
                    }
                    );
            }
            else
            { savingInvalid = false; }
        }

        // for form_main
        public void EditHistory(
            int value, string caption,
            ushort years, byte months, byte days,
            ushort lFirstYears, byte lFirstMonths, ushort lNextYears, byte lNextMonths,
            int index,
            out bool savingInvalid)
        {
            // Date-only form of the first/next EditHistory; hours and minutes become the null
            // markers.
            EditHistory(
                value, caption, 
                years, months, days, HistoryDate.HOURS_NULL, HistoryDate.MINUTES_NULL,
                lFirstYears, lFirstMonths, lNextYears, lNextMonths,
                index,
                out savingInvalid
                );
        }

        // for form_main
        public void AddToHistories(
            int value, string caption,
            ushort years, byte months, byte days,
            out bool savingInvalid)
        {
            // Date-only add; hours and minutes become the HistoryDate null markers.
            this.AddToHistories(
                value, caption, 
                years, months, days, HistoryDate.HOURS_NULL, HistoryDate.MINUTES_NULL,
                out savingInvalid);
        }
        
        // for form_main
        public void AddToHistories(
            int value, string caption,
            ushort years, byte months, byte days, byte hours, byte minutes,
            out bool savingInvalid)
        {
            // Adding needs no block key: AddHistory reports the element's block through
            // historyDateBlock, and the caller does not choose it.
            HistoryDateBlock historyDateBlock;

            this._Histories.AddHistory(
                _ValuesToOneElement(
                    value,
                    caption,
                    years, months, days, hours, minutes
                    ),
                out historyDateBlock
                );
            this._Histories.SaveFile();

            // The value itself is the difference, so a negative value lowers the saving. The check
            // result does not stop the save.
            savingInvalid = _Saving.SimulateApplyDifferenceWithGetNegativity(
                value
                );
            _Saving.SaveWithApplyDifference( value );

            // The recorded month comes from the arguments, which here are the new element's year
            // and month.
            this._AddRecentAction(
                ActionOfElement.ActionType.Add,
                _ValuesToYearsAndMonths( years, months )
                );
        }

        // for form_main
        public void AddToHistoriesWithAutoSetNowTime(
            int value, string caption, 
            bool setHoursAndMinutes,
            out bool savingInvalid)
        {
            // The date always comes from the current time. setHoursAndMinutes only decides whether
            // the current hours and minutes are kept or replaced by the null markers through the
            // date-only overload.
            ushort years; byte months, days, hours, minutes;
            MainPresenter.GetNowTime( out years, out months, out days, out hours, out minutes );
            if ( setHoursAndMinutes )
            { this.AddToHistories( value, caption, years, months, days, hours, minutes, out savingInvalid ); }
            else
            { this.AddToHistories( value, caption, years, months, days,        out savingInvalid ); }
        }

        // for AddToHistoriesの類
        static HistoryElement _ValuesToOneElement(
            int value, string caption,
            ushort years, byte months, byte days, byte hours, byte minutes)
        {
            // Copies the arguments into a HistoryElement with no range checks. Hours and minutes
            // may be the HistoryDate null markers.
            return new HistoryElement()
            {
                Value = value,
                Caption = caption,
                Date = new HistoryDate()
                {
                    Years  = years,
                    Months = months,
                    Days   = days,
                    Hours  = hours,
                    Minutes= minutes
                }
            };
        }

        // for TryGetの類
        private bool _GetHistoriesExistenceByIndex(int index)
        {
            // Valid block indices run from 0 to BlocksCount - 1, so when there are no blocks every
            // index is invalid. The previous/next lookups rely on this to return false at either
            // end.
            return (0 <= index && index < this._Histories.BlocksCount);
        }

        /// <summary>
        /// For a valid index, returns the block's elements and its term as first year/month plus
        /// length. For an invalid index, returns false with null and zeros.
        /// </summary>
        private bool _TryGetHistoriesByIndex(
            int index, out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            if ( this._GetHistoriesExistenceByIndex(index) )
            {
                DateBlockedHistoryElements element
                    = this._Histories.GetHistoryCollection(index);
                histories = element.GetCollectionByArray();
                tFirstYears = element.Term.First.Years;
                tFirstMonths= element.Term.First.Months;
                tLength     = element.Term.LengthMonths;
                return true;
            }
            else
            {
                histories = null;
                tFirstYears  = 0;
                tFirstMonths = 0;
                tLength      = 0;
                return false;
            }
        }

        /// <summary>
        /// Same as the overload above, but reports the end of the term as a year and month instead
        /// of a length.
        /// </summary>
        private bool _TryGetHistoriesByIndex(
            int index, out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            if ( this._GetHistoriesExistenceByIndex(index) )
            {
                DateBlockedHistoryElements element
                    = this._Histories.GetHistoryCollection(index);
                histories = element.GetCollectionByArray();
                tFirstYears = element.Term.First.Years;
                tFirstMonths= element.Term.First.Months;
                
                // The end month is worked out from First and LengthMonths. It is returned as
                // tNextYears/tNextMonths, the same pair the first/next overloads take as input.
                YearsAndMonths lastMonth = HistorySeparator.FirstDateAndLengthToDate(
                    element.Term.First, element.Term.LengthMonths );

                tNextYears   = lastMonth.Years;
                tNextMonths  = lastMonth.Months;
                return true;
            }
            else
            {
                histories = null;
                tFirstYears  = 0;
                tFirstMonths = 0;
                tNextYears   = 0;
                tNextMonths  = 0;
                return false;
            }
        }

        // for form_main
        public bool GetPreviousHistoriesExistence(
            ushort lFirstYears, byte lFirstMonths, byte lLength)
        {
            // GetIndexByDate gives the index of the given block, and adding INDEX_PREVIOUS points
            // at the block before it. The checked addition throws OverflowException rather than
            // wrapping.
            return this._GetHistoriesExistenceByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength )
                        ) + MainPresenter.INDEX_PREVIOUS
                )
                );
        }
        public bool GetPreviousHistoriesExistence(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths)
        {
            return this._GetHistoriesExistenceByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths )
                        ) + MainPresenter.INDEX_PREVIOUS
                )
                );
        }

        // for form_main
        public bool TryGetPreviousHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            // Returns the block just before the given one. When the given block is at index 0, the
            // target index is -1 and the result is false with null and zeros.
            return this._TryGetHistoriesByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength )
                        ) + MainPresenter.INDEX_PREVIOUS
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tLength
                );
        }
        /// <summary>
        /// Mixed form: the key is given by a length, and the found term is returned as first and
        /// next year/month.
        /// </summary>
        public bool TryGetPreviousHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            return this._TryGetHistoriesByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength )
                        ) + MainPresenter.INDEX_PREVIOUS
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                );
        }
        /// <summary>
        /// Mixed form: the key is given by first/next, and the found term is returned as a length.
        /// </summary>
        public bool TryGetPreviousHistories(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            return this._TryGetHistoriesByIndex(
                checked(
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths )
                        ) + MainPresenter.INDEX_PREVIOUS
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tLength
                );
        }
        public bool TryGetPreviousHistories(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            return this._TryGetHistoriesByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths )
                        ) + MainPresenter.INDEX_PREVIOUS
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                );
        }

        // for form_main
        public bool GetNextHistoriesExistence(
            ushort lFirstYears, byte lFirstMonths, byte lLength)
        {
            // The last block has index BlocksCount - 1, so adding INDEX_NEXT to it gives
            // BlocksCount and the result is false.
            return this._GetHistoriesExistenceByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength )
                        ) + MainPresenter.INDEX_NEXT
                )
                );
        }
        public bool GetNextHistoriesExistence(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths)
        {
            return this._GetHistoriesExistenceByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths )
                        ) +MainPresenter.INDEX_NEXT
                )
                );
        }

        // for form_main
        public bool TryGetNextHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            // Returns the block just after the given one, or false with null and zeros when the
            // given block is the last.
            return this._TryGetHistoriesByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength )
                        ) +MainPresenter.INDEX_NEXT
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tLength
                );
        }
        public bool TryGetNextHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            return this._TryGetHistoriesByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength )
                        ) + MainPresenter.INDEX_NEXT
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                );
        }
        public bool TryGetNextHistories(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            return this._TryGetHistoriesByIndex(
                checked
                (
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths )
                        ) + MainPresenter.INDEX_NEXT
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tLength
                );
        }
        public bool TryGetNextHistories(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            return this._TryGetHistoriesByIndex(
                checked(
                    this._Histories.GetIndexByDate(
                        _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths )
                        ) + MainPresenter.INDEX_NEXT
                ),
                out histories,
                out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                );
        }

        // for form_main
        public bool TryGetLatestHistoriesByCount(
            int count,
            out HistoryElement[] histories)
        {
            // blocksのなかの最も遅い年月、のインデックスから、
            // 指定個数分エッセンスの配列に記録していく
            // とりあえずは入っていくエッセンス配列のリストを作って、

            List<HistoryElement[]> essences = new List<HistoryElement[]>();

            // Walks the blocks from the last index down. A block with fewer elements than still
            // needed is taken whole; the block that covers the rest gives only its tail. Example:
            // blocks holding 2, 3 and 4 elements with count 6 take all 4 from the last block, then
            // the final 2 of the middle block, leaving count 0. With no blocks the loop does not
            // run.
            DateBlockedHistoryElements thereHistory;
            HistoryElement[] thereEssences;
            HistoryElement[] essenceRef;
            for (
                int i = this._Histories.BlocksCount - 1;
                i >= 0;
                i = checked( i - 1 )
                )
            {
                thereHistory= this._Histories.GetHistoryCollection(i);
                thereEssences = thereHistory.GetCollectionByArray();
                // When this block has at least the remaining count, its last count elements are
                // copied from offset Length - count, count is set to 0 and the walk stops.
                if ( thereEssences.Length >= count )
                {
                    essenceRef = new HistoryElement[count];
                    Array.Copy(
                        thereEssences,
                        thereEssences.Length - count,
                        essenceRef,
                        0,
                        count
                        );

                    essences.Add( essenceRef );

                    count = 0;
                    break;
                }
                else
                {
                    essences.Add(thereEssences);
                    // A smaller block is taken whole, and the shortfall carries on to the block
                    // before it.
                    count = checked(count - thereEssences.Length);
                }
            }

            // 逆順にして入れていく感じで賄う
            List<HistoryElement> reference = new List<HistoryElement>();
            // The pieces were collected newest block first, so appending them in reverse order
            // gives oldest to newest. In the example, the 2 middle elements come before the 4 from
            // the last block.
            for (
                int i = essences.Count - 1;
                i >= 0;
                i = checked( i - 1 )
                )
            { reference.AddRange( essences[i] ); }

            // essenceはもちろん配列で
            histories = reference.ToArray();

            // Returns true only when enough elements were found. Otherwise histories holds every
            // element of every block, oldest first. A count of 0 gives an empty array and true.
            if (count == 0)
            { return true; }
            else { return false; }
        }

        // for footer of form_main
        public bool TryGetFirstHistories(
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            // The first block is index 0, so with no blocks this returns false.
            return this._TryGetHistoriesByIndex(
                0,
                out histories,
                out tFirstYears, out tFirstMonths, out tLength
                );
        }
        public bool TryGetFirstHistories(
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            return this._TryGetHistoriesByIndex(
                0,
                out histories,
                out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                );
        }

        // for footer of form_main
        public bool TryGetLastHistories(
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            // The last block is BlocksCount - 1, so with no blocks the index is -1 and the result
            // is false.
            return this._TryGetHistoriesByIndex(
                checked( this._Histories.BlocksCount - 1 ),
                out histories,
                out tFirstYears, out tFirstMonths, out tLength
                );
        }
        public bool TryGetLastHistories(
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            return this._TryGetHistoriesByIndex(
                checked( this._Histories.BlocksCount - 1 ),
                out histories,
                out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                );
        }

        // for form_main
        public bool TryGetThereHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            // Uses the GetIndexByDate overload that reports success. When the key matches no
            // block, the outputs are set to null and zeros without reading any block.
            int tSearchedIndex;

            if (
                this._Histories.GetIndexByDate(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength ),
                    out tSearchedIndex
                    )
                )
            {
                return this._TryGetHistoriesByIndex(
                    tSearchedIndex,
                    out histories,
                    out tFirstYears, out tFirstMonths, out tLength
                    );
            }
            else
            {
                histories = null;
                tFirstYears = 0;
                tFirstMonths= 0;
                tLength     = 0;
                return false;
            }
        }
        /// <summary>
        /// Exact-block lookup with the key given by a length, returning the term as first and next
        /// year/month.
        /// </summary>
        public bool TryGetThereHistories(
            ushort lFirstYears, byte lFirstMonths, byte lLength,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths,
            out ushort tNextYears, out byte tNextMonths)
        {
            int tSearchedIndex;

            if (
                this._Histories.GetIndexByDate(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lLength ),
                    out tSearchedIndex
                    )
                )
            {
                return this._TryGetHistoriesByIndex(
                    tSearchedIndex,
                    out histories,
                    out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                    );
            }
            else
            {
                histories = null;
                tFirstYears = 0;
                tFirstMonths= 0;
                tNextYears  = 0;
                tNextMonths = 0;
                return false;
            }
        }
        /// <summary>
        /// Exact-block lookup with the key given by first and next year/month, returning the term
        /// as a length.
        /// </summary>
        public bool TryGetThereHistories(
            ushort lFirstYears, byte lFirstMonths,
            ushort lNextYears, byte lNextMonths,
            out HistoryElement[] histories,
            out ushort tFirstYears, out byte tFirstMonths, out byte tLength)
        {
            int tSearchedIndex;

            if (
                this._Histories.GetIndexByDate(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths ),
                    out tSearchedIndex
                    )
                )
            {
                return this._TryGetHistoriesByIndex(
                    tSearchedIndex,
                    out histories,
                    out tFirstYears, out tFirstMonths, out tLength
                    );
            }
            else
            {
                histories = null;
                tFirstYears = 0;
                tFirstMonths= 0;
                tLength     = 0;
                return false;
            }
        }
        /// <summary>
        /// Exact-block lookup with the key given by first and next year/month, returning the term
        /// in the same form.
        /// </summary>
        public bool TryGetThereHistories(ushort lFirstYears, byte lFirstMonths,
                ushort lNextYears, byte lNextMonths,
                out HistoryElement[] histories,
                out ushort tFirstYears, out byte tFirstMonths,
                out ushort tNextYears, out byte tNextMonths)
        {
            int tSearchedIndex;

            if (
                this._Histories.GetIndexByDate(
                    _ValuesToOneDateBlock( lFirstYears, lFirstMonths, lNextYears, lNextMonths ),
                    out tSearchedIndex
                    )
                )
            {
                return this._TryGetHistoriesByIndex(
                    tSearchedIndex,
                    out histories,
                    out tFirstYears, out tFirstMonths, out tNextYears, out tNextMonths
                    );
            }
            else
            {
                histories = null;
                tFirstYears = 0;
                tFirstMonths= 0;
                tNextYears  = 0;
                tNextMonths = 0;
                return false;
            }
        }

        // for form_main
        public static void GetOneMonthSubtractedDate(ushort years, byte months, out ushort rYears, out byte rMonths)
        {
            // The month arithmetic, including any change of year, is done by
            // YearsAndMonths.AddMonths; this method only unpacks the result.
            YearsAndMonths calced = YearsAndMonths.AddMonths( _ValuesToYearsAndMonths(years, months), -1 );
            rYears = calced.Years;
            rMonths= calced.Months;
        }

        // for form_main
        public string[] GetSuggests()
        {
            // Reads through the taker created in the constructor. Suggests are added and removed
            // through SubPresenter, not this class.
            return _Suggests.GetByArray();
        }

        // for form_main
        public ActionOfElement[] GetRecentActions()
        {
            // Returns the actions held by the same controller that _AddRecentAction appends to.
            return _RecentActions.GetActions();
        }
    }
}
