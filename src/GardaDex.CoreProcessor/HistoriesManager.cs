/*
 * Routes element additions, removals and lookups to the right month block of a
 * HistoryCollectionsController, whose blocks are kept oldest to newest. AddHistory scans from the
 * newest block backwards. It inserts the element in date order into the block whose range holds
 * its month. Otherwise it creates a new block, with a term clipped between its neighbours and a
 * file path from the FilesNamer. _Indexes caches term-to-position pairs as blocks are touched and
 * is cleared whenever blocks are inserted or removed, because positions then shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaDex.CoreProcessor
{
    /// <summary>
    /// 履歴のデータを管理します。
    /// </summary>
    public class HistoriesManager
    {
        private HistoryCollectionsController
            _Collections;
        /// <summary>
        /// Filled lazily by _GetItem; entries are valid only until a block is inserted or removed,
        /// which is why those paths call Clear.
        /// </summary>
        private Dictionary<HistoryDateBlock, int>
            _Indexes;
        private FilesNamer
            _Namer;

        /// <summary>
        /// 管理する履歴データの値を合計し、
        /// 現在の残高を算出します。
        /// </summary>
	    public decimal ComputeCurrentSaving()
        {
            // Each block is fetched through _GetItem, so every block not yet loaded is read from
            // its file here; Int32 values accumulate in decimal, so large totals do not wrap.
            decimal sum = 0;
            for (int i = 0; i < _Collections.Count; i++)
                foreach (var item in _GetItem(i))
                    sum += item.Value;
            return sum;
        }

        /// <summary>
        /// 現在のコレクションをファイルに保存します。
        /// </summary>
        public void SaveFile()
        {
            this._Collections.Save();
        }

        /// <summary>
        /// ファイル名のフォーマットを変更します。<para/>
        /// 注意：これを呼び出したあとに <see cref="SaveFile"/> メソッドを呼び出す前に <see cref="FilesNamer.ProvideFilePath"/> メソッドを呼び出すと、ファイル名がフォーマットと合致しない可能性があります。
        /// </summary>
        public void ChangeNamer(FilesNamer namer)
        {
            this._Namer = namer;
        }

        public ulong GetCountsSum()
        {
            ulong result = 0;
            for (int i = 0; i < _Collections.Count; i++)
            {
                // Like ComputeCurrentSaving, this loads every block to learn its count.
                result += (ulong)_GetItem(i).Count;
            }
            return result;
        }

        public int BlocksCount
        {
            get
            {
                return this._Collections.Count;
            }
        }
        public DateBlockedHistoryElements GetHistoryCollection(int index)
        {
            return this._GetItem(index);
        }
        public bool GetHistoryCollection(HistoryDateBlock location, out DateBlockedHistoryElements collection)
        {
            int index;
            if (this.GetIndexByDate(location, out index))
            {
                collection = this._GetItem(index);
                return true;
            }
            else
            {
                collection = null;
                return false;
            }
        }

        /// <summary>
        /// Month length given to newly created blocks before neighbour clipping; blocks that
        /// already exist keep their own terms.
        /// </summary>
        public byte SeparationMonths
        {
            get;
            set;
        }

        public HistoriesManager(HistoryCollectionsController data, byte separationMonths, FilesNamer namer)
        {
            this._Collections = data;
            this._Indexes = new Dictionary<HistoryDateBlock, int>();
            this.SeparationMonths = separationMonths;
            this._Namer = namer;
        }



        // 指定したコレクションをオブジェクトのコレクション( _Collections._Collection )から取得しつつ _Indexes を結合します。
        private DateBlockedHistoryElements _GetItem(int index)
        {
            DateBlockedHistoryElements result = _Collections.Get(index);
            if (!_Indexes.ContainsKey(result.Term))
            {
                _Indexes.Add(result.Term, index);
            }
            return result;
        }

        /// <summary>
        /// 管理しているデータに新しい要素を追加します。
        /// </summary>
        /// <param name="data">追加するデータ。</param>
        /// <param name="containedBlock"><see cref="DateBlockedHistoryElements"/> オブジェクトの <see cref="DateBlockedHistoryElements.Term"/> プロパティの値。(<see cref="HistoryDateBlock"/>型)</param>
        public void AddHistory(HistoryElement data, out HistoryDateBlock containedBlock)
        {
            // Converts the element's year and month to the shared month scale, e.g. 2024/03 gives
            // 2023*12 + 2 = 24278.
            uint storedate = YearsAndMonths.DateToMonths(new YearsAndMonths()
            {
                Years = data.Date.Years,
                Months = data.Date.Months
            });
            // The first block, newest to oldest, that starts at or before the date decides the
            // outcome: the date either falls inside it or belongs in a new block right after it.
            // With no blocks, or none starting early enough, the loop ends and the block goes at
            // position 0.
            for (int i = checked(this._Collections.Count - 1); i >= 0; i--)
            {
                HistoryDateBlock term = this._GetItem(i).Term;
                uint basisMonths = YearsAndMonths.DateToMonths(term.First);
                uint lastMonths = checked(basisMonths + term.LengthMonths);
                if (storedate >= basisMonths)
                {
                    if ((storedate >= basisMonths)
                        && (storedate < lastMonths))
                    {
                        // LocationFixer supplies the position that keeps the block in date order;
                        // nothing is written to disk here, the controller only records the block
                        // as changed.
                        _Collections.InsertOfChild(data, i, LocationFixer.FixChildInsertingIndex(data, this._GetItem(i)));
                        containedBlock = this._GetItem(i).Term;
                        return;
                    }
                    else if (storedate >= lastMonths)
                    {
                        // The new block's term starts from the aligned period for the date and is
                        // clipped by _FixInsertingTerm against block i and the block currently at
                        // i + 1, so it overlaps neither.
                        DateBlockedHistoryElements elements = new DateBlockedHistoryElements(
                            new HistoryElement[] { data },
                            this._FixInsertingTerm(HistorySeparator.ShouldStoreBlockOfMonth(
                            data.Date, this.SeparationMonths
                            ), checked(i + 1))
                            );
                        // SaveAndInsert flushes pending changes before positions shift; the namer
                        // chooses the file for the new block from its term.
                        this._Collections.SaveAndInsert(elements, this._Namer.ProvideFilePath(elements), checked(i + 1));
                        this._Indexes.Clear();
                        containedBlock = this._GetItem(checked(i + 1)).Term;
                        return;
                    }
                }
                else
                {
                    continue;
                }
            }

            {
                // Reached when no block starts at or before the date: the new block goes first,
                // clipped only against the current first block.
                DateBlockedHistoryElements elements = new DateBlockedHistoryElements(
                    new HistoryElement[] { data },
                    this._FixInsertingTerm(HistorySeparator.ShouldStoreBlockOfMonth(
                    data.Date, this.SeparationMonths
                    ), 0)
                    );
                this._Collections.SaveAndInsert(elements, this._Namer.ProvideFilePath(elements), 0);
                this._Indexes.Clear();
                containedBlock = this._GetItem(0).Term;
            }
        }

        /// <summary>
        /// 対応する <see cref="DateBlockedHistoryElements"/> のインデックスを取得します。
        /// </summary>
        public bool GetIndexByDate(HistoryDateBlock location, out int index)
        {
            // Only a cache hit returns directly; on a miss the linear search runs and caches every
            // block it visits along the way.
            if (_Indexes.ContainsKey(location))
            {
                index = _Indexes[location];
                return true;
            }
            else
            {
                return _SearchIndexByDate(location, out index);
            }
        }
        /// <summary>
        /// 対応する <see cref="DateBlockedHistoryElements"/> のインデックスを取得します。<para/>
        /// 指定した <see cref="HistoryDateBlock"/> が存在しない場合は <see cref="ArgumentException"/> がスローされます。
        /// </summary>
        public int GetIndexByDate(HistoryDateBlock location)
        {
            int index;
            if (this.GetIndexByDate(location, out index))
            {
                return index;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        private bool _SearchIndexByDate(HistoryDateBlock location, out int index)
        {
            // Searches newest to oldest and loads each block it inspects; a term matches only if
            // start and length are equal.
            for (int i = checked(this._Collections.Count - 1); i >= 0; i--)
            {
                if (HistoryDateBlock.IsEqual(this._GetItem(i).Term, location))
                {
                    index = i;
                    return true;
                }
            }
            index = 0; // dummy
            return false;
        }

        /// <summary>
        /// Maps an ordinal across all blocks to a block and a position within it by subtracting
        /// each block's count in turn. Example: counts 3 and 5 with ordinal 4 give 4 ≥ 3, leaving 1
        /// &lt; 5, so (1, 1). An ordinal at or beyond the total throws ArgumentException.
        /// </summary>
        private void _TranslateIndex(ulong index, out int index1, out int index2)
        {
            for (int i1 = 0; i1 < this._Collections.Count; i1++)
            {
                DateBlockedHistoryElements collection = this._GetItem(i1);
                if (index < checked((uint)collection.Count))
                {
                    index1 = i1;
                    index2 = checked((int)index);
                    return;
                }
                index -= (uint)collection.Count;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// 指定した序数にある要素を削除します。
        /// </summary>
        public void RemoveHistory(ulong index, out HistoryElement removedHistory)
        {
            int index1, index2;
            this._TranslateIndex(index, out index1, out index2);
            this.RemoveHistory(index1, index2, out removedHistory);
        }

        /// <summary>
        /// 指定したインデックスにある要素を削除します。
        /// </summary>
        public void RemoveHistory(int index1, int index2, out HistoryElement removedHistory)
        {
            // The element is read before removal because removing a block's last element deletes
            // the whole block; a true result means positions shifted, so cached indexes are
            // dropped.
            removedHistory = this._Collections.Get(index1).Get(index2);
            if (this._Collections.RemoveOfChild(index1, index2, true))
            {
                this._Indexes.Clear();
            }
        }
        /// <summary>
        /// 指定した <see cref="HistoryDateBlock">子要素リスト</see> から要素を削除します。
        /// </summary>
        public bool RemoveHistory(HistoryDateBlock location, int index, out HistoryElement removedHistory)
        {
            int i1;
            if (this.GetIndexByDate(location, out i1))
            {
                this.RemoveHistory(i1, index, out removedHistory);
                return true;
            }
            else
            {
                removedHistory = default(HistoryElement);
                return false;
            }
        }

        /// <summary>
        /// Neighbours are the block at index - 1 and the one currently at index, which will follow
        /// the inserted block; index 0 has no previous block and index == Count has no next block.
        /// </summary>
        private HistoryDateBlock _FixInsertingTerm(HistoryDateBlock item, int index)
        {
            return LocationFixer.FixInsertingTerm(item,
                (index <= 0) ?
                null : new HistoryDateBlock?(this._Collections.Get(checked(index - 1)).Term)
                ,
                (index >= this._Collections.Count) ?
                null : new HistoryDateBlock?(this._Collections.Get(index).Term));
        }
    }
}
