/*
 * Defines the date types, the month-block container and the helpers that decide where a history
 * element belongs. Dates reduce to a month count in which year 1 month 1 is zero. Each block
 * covers the half-open range [first, first + LengthMonths) on that scale, and
 * DateBlockedHistoryElements refuses inserts outside its range. HistorySeparator aligns block
 * starts to multiples of the block length and splits a date-sorted array into blocks.
 * LocationFixer finds the sorted position inside a block and clips a proposed term so it does not
 * overlap its neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaDex.CoreProcessor
{
    /// <summary>
    /// 厳密な年月日を表します。
    /// <see cref="Hours"/> フィールドの値が 255 の場合、  <see cref="Minutes"/> フィールドの値は無視されます。
    /// </summary>
    public struct HistoryDate
    {
        /// <summary>
        /// 255 lies outside real hour and minute ranges, which lets it act as the "no time" marker;
        /// GetDifference orders it before any set value.
        /// </summary>
        public const byte MINUTES_NULL = 255;
        public const byte HOURS_NULL = 255;

        /// <summary>
        /// Months per year, used by every conversion between year/month and the month scale.
        /// </summary>
        public const byte YEARS_MONTHS = 12;

        /// <summary>
        /// Expresses how the first argument of GetDifference relates to the second.
        /// </summary>
        public enum DateDifference : byte
        {
            Equal = 0,
            Newer,
            Older
        }

        /// <summary>
        /// 日を取得します。
        /// </summary>
        public byte Days;
        /// <summary>
        /// 月を取得します。
        /// </summary>
        public byte Months;
        /// <summary>
        /// 年を取得します。
        /// </summary>
        public ushort Years;
        /// <summary>
        /// 時刻を取得します。時刻がない場合は (byte)255 を取得します。
        /// </summary>
        public byte Hours;
        /// <summary>
        /// 分を取得します。無効な場合(時刻がない場合)は (byte)255 を取得しますが、そのとき参照は無意味です。
        /// </summary>
        public byte Minutes;

        /// <summary>
        /// Compares field by field from year down to minute and returns at the first difference. An
        /// entry with no hour is older than one with an hour on the same day, e.g. day 5 without
        /// time against day 5 at 00:00 gives Older. Two entries both without time end up Equal when
        /// their minute bytes match.
        /// </summary>
        public static DateDifference GetDifference(HistoryDate date, HistoryDate than)
        {
            if (date.Years > than.Years) return DateDifference.Newer;
            if (date.Years < than.Years) return DateDifference.Older;

            if (date.Months > than.Months) return DateDifference.Newer;
            if (date.Months < than.Months) return DateDifference.Older;

            if (date.Days > than.Days) return DateDifference.Newer;
            if (date.Days < than.Days) return DateDifference.Older;

            if (date.Hours == HOURS_NULL && than.Hours != HOURS_NULL) return DateDifference.Older;
            if (date.Hours != HOURS_NULL && than.Hours == HOURS_NULL) return DateDifference.Newer;
            if (date.Hours > than.Hours) return DateDifference.Newer;
            if (date.Hours < than.Hours) return DateDifference.Older;

            if (date.Minutes == MINUTES_NULL && than.Minutes != MINUTES_NULL) return DateDifference.Older;
            if (date.Minutes != MINUTES_NULL && than.Minutes == MINUTES_NULL) return DateDifference.Newer;
            if (date.Minutes > than.Minutes) return DateDifference.Newer;
            if (date.Minutes < than.Minutes) return DateDifference.Older;

            return DateDifference.Equal;
        }
    }

    /// <summary>
    /// 厳密な年月を表します。
    /// </summary>
    public struct YearsAndMonths
    {
        public enum DateDifference : byte
        {
            Equal = 0,
            Newer,
            Older
        }

        /// <summary>
        /// 月を取得します。
        /// </summary>
        public byte Months;
        /// <summary>
        /// 年を取得します。
        /// </summary>
        public ushort Years;

        /// <summary>
        /// Takes HistoryDate arguments but compares only year and month, so entries on different
        /// days of one month are Equal.
        /// </summary>
        public static DateDifference GetDifference(HistoryDate date, HistoryDate than)
        {
            if (date.Years > than.Years) return DateDifference.Newer;
            if (date.Years < than.Years) return DateDifference.Older;

            if (date.Months > than.Months) return DateDifference.Newer;
            if (date.Months < than.Months) return DateDifference.Older;

            return DateDifference.Equal;
        }

        /// <summary>
        /// 指定された年月を [西暦の月数] に変換します。
        /// </summary>
        public static uint DateToMonths(YearsAndMonths date)
        {
            // Year 1 month 1 maps to 0, so 2024/03 gives 2023*12 + 2 = 24278. A negative total,
            // such as year 0 or year 1 with month 0, throws OverflowException from the checked
            // cast.
            return checked((uint)((date.Years - 1) * HistoryDate.YEARS_MONTHS + (date.Months - 1)));
        }
        public static YearsAndMonths MonthsToDate(uint months)
        {
            YearsAndMonths data = new YearsAndMonths();
            // Inverse of DateToMonths: 24278 % 12 = 2 gives month 3, then (24278 - 3 + 1) / 12 + 1
            // = 2023 + 1 gives year 2024.
            data.Months = checked((byte)((months % HistoryDate.YEARS_MONTHS) + 1));
            data.Years = checked((ushort)(((months - data.Months) + 1) / HistoryDate.YEARS_MONTHS + 1));
            return data;
        }

        /// <summary>
        /// A negative months value moves backwards; a result below zero or above uint range throws
        /// from the checked cast.
        /// </summary>
        public static YearsAndMonths AddMonths(YearsAndMonths augend, long months)
        {
            return MonthsToDate(checked((uint)(DateToMonths(augend) + months)));
        }
    }

    /// <summary>
    /// [年月および長さ] で特定の範囲が定義される構造体です。
    /// </summary>
    public struct HistoryDateBlock
    {
        /// <summary>
        /// Describes how the first block of GetBlocksRelation relates to the second.
        /// </summary>
        public enum BlocksRelation : byte
        {
            EqualOverlap = 0, // あるブロックが他のブロックに完全にかぶさる
            InnerOverlap, // あるブロックが他のブロック内にすっぽり収まってそのまま重なる
            OuterOverlap, // あるブロックが他のブロックを余裕で飲み込むならぬ覆い隠す
            Newer, // 新しい期間
            Older, // 古い期間
            NewerWithOverlap, // 新しい期間かつ終点が始点に食い込む
            OlderWithOverlap  // 古い期間で終点が始点に食い込む
        }

        /// <summary>
        /// First is the inclusive start month, and the range ends before First + LengthMonths.
        /// </summary>
        public YearsAndMonths First;
        public byte LengthMonths; // in months

        /// <summary>
        /// Blocks are equal only when start year, start month and length all match; ranges that
        /// merely overlap are not equal.
        /// </summary>
        public static bool IsEqual(HistoryDateBlock a, HistoryDateBlock b)
        {
            if ((a.LengthMonths == b.LengthMonths)
                && (a.First.Years == b.First.Years)
                && (a.First.Months == b.First.Months))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both blocks become half-open month ranges, so blocks that only touch count as Older or
        /// Newer. Example: [24276, 24279) against [24279, 24282) gives blockLast 24279 ≤ thanFirst,
        /// hence Older.
        /// </summary>
        public static BlocksRelation GetBlocksRelation(HistoryDateBlock block, HistoryDateBlock than)
        {
            uint blockFirst = YearsAndMonths.DateToMonths(block.First);
            uint blockLast = checked(blockFirst + block.LengthMonths);
            uint thanFirst = YearsAndMonths.DateToMonths(than.First);
            uint thanLast = checked(thanFirst + than.LengthMonths);

            /// 第一に判断することは [端点が一致している(下端を基準とした比較を行う)]
            if (blockFirst < thanFirst)
            {
                if (blockLast <= thanFirst)
                {
                    // 古い期間
                    return BlocksRelation.Older;
                }
                else
                {
                    if (blockLast < thanLast)
                    {
                        // 古い期間さらに同かぶりすべきすら残っている
                        return BlocksRelation.OlderWithOverlap;
                    }
                    else // thanLast <= blockLast
                    {
                        // 完全に比較のほうが差を覆っている
                        return BlocksRelation.OuterOverlap;
                    }
                }
            }
            else if (blockFirst > thanFirst)
            {
                if (thanLast <= blockFirst)
                {
                    // 新しい期間
                    return BlocksRelation.Newer;
                }
                else
                {
                    if (thanLast < blockLast)
                    {
                        // オーバーラップ待ったなし
                        return BlocksRelation.NewerWithOverlap;
                    }
                    else // blockLast <= thanLast
                    {
                        return BlocksRelation.InnerOverlap;
                    }
                }
            }
            else // blockFirst == thanFirst
            {
                if (blockLast < thanLast)
                {
                    // ここは上端が完全に食い込んでいるだけ
                    return BlocksRelation.InnerOverlap;
                }
                else if (blockLast > thanLast)
                {
                    // 逆
                    return BlocksRelation.OuterOverlap;
                }
                else
                {
                    return BlocksRelation.EqualOverlap;
                }
            }
        }




    }

    /// <summary>
    /// 履歴の要素を格納するクラスのスーパークラスです。
    /// </summary>
    public abstract class HistoryElements // コレクションじゃないよ！DataTypeだよ！
    {
        /// <summary>
        /// Assigned by the subclass constructor; the indexer, Count and enumeration all read it
        /// directly.
        /// </summary>
        protected List<HistoryElement> _Collection = null;
        public HistoryElement this[int index]
        {
            get
            {
                return this._Collection[index];
            }
        }
        public int Count
        {
            get
            {
                return this._Collection.Count;
            }
        }

        /// <summary>
        /// A public GetEnumerator is enough for foreach, which the writer and HistoriesManager use,
        /// even though the type implements no collection interface.
        /// </summary>
        public IEnumerator<HistoryElement> GetEnumerator()
        {
            foreach (var item in this._Collection)
            {
                yield return item;
            }
        }
        /// <summary>
        /// ToArray returns a new array, so changing it leaves the block untouched.
        /// </summary>
        public HistoryElement[] GetCollectionByArray()
        {
            return this._Collection.ToArray();
        }
        public abstract HistoryElement Get(int index);
        public abstract void Add(HistoryElement value);
        public abstract void Insert(HistoryElement value, int index);
        public abstract void Remove(int index);
    }

    /// <summary>
    /// 年月の範囲が決められた履歴の要素を格納するクラスです。
    /// </summary>
    public class DateBlockedHistoryElements : HistoryElements // コレクションじゃないよ！DataTypeだよ！
    {
        /// <summary>
        /// The term is fixed at construction and decides which elements Insert accepts.
        /// </summary>
        public HistoryDateBlock Term { get; private set; }

        public override HistoryElement Get(int index)
        {
            return this._Collection[index];
        }
        /// <summary>
        /// Appends through Insert so the term check still applies.
        /// </summary>
        public override void Add(HistoryElement value)
        {
            this.Insert(value, this._Collection.Count);
        }
        /// <summary>
        /// Only the month range is checked; date order inside the block depends on callers passing
        /// a position from LocationFixer.FixChildInsertingIndex.
        /// </summary>
        public override void Insert(HistoryElement value, int index)
        {
            if (this._IsInTerm(value))
            {
                this._Collection.Insert(index, value);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// The difference is taken in long so a month before the block start gives a negative value
        /// instead of wrapping. Example: term 2024/01 with length 3 has basis 24276, and an element
        /// in 2024/04 is at 24279, giving 3, which is not below 3, so it is rejected.
        /// </summary>
        private bool _IsInTerm(HistoryElement value)
        {
            uint valueMonths = YearsAndMonths.DateToMonths(new YearsAndMonths()
            {
                Years = value.Date.Years,
                Months = value.Date.Months
            });
            uint basisMonths = YearsAndMonths.DateToMonths(new YearsAndMonths()
            {
                Years = this.Term.First.Years,
                Months = this.Term.First.Months
            });
            long elapsedMonths = (long)valueMonths - basisMonths;

            if (0 <= elapsedMonths &&
                elapsedMonths < this.Term.LengthMonths)
            {
                return true; // in range
            }
            else
            {
                return false; // not in range
            }
        }
        public override void Remove(int index)
        {
            _Collection.RemoveAt(index);
        }

        /// <summary>
        /// The given elements are copied into a new list without the range check Insert applies, so
        /// the file reader and SeparateByMonth build blocks unchecked.
        /// </summary>
        public DateBlockedHistoryElements(HistoryElement[] collection, HistoryDateBlock term)
        {
            _Collection = new List<HistoryElement>(collection);
            Term = term;
        }
    }

    /// <summary>
    /// 履歴の要素を年月をもとに指定の期間で分割し、取得します。
    /// </summary>
    public static class HistorySeparator
    {
        /// <summary>
        /// [始点を表す <see cref="YearsAndMonths">YearsAndMonths</see> 構造体] と [長さを表すbyte値] を受け取り、終点を表す <see cref="YearsAndMonths">YearsAndMonths</see> 構造体を求めます。
        /// </summary>
        public static YearsAndMonths FirstDateAndLengthToDate(YearsAndMonths first, byte length)
        {
            // Returns the exclusive end month: 2024/01 with length 3 gives 2024/04.
            return YearsAndMonths.MonthsToDate(checked(YearsAndMonths.DateToMonths(first) + length));
        }
        /// <summary>
        /// [始点を表す <see cref="YearsAndMonths">YearsAndMonths</see>構造体] と [終点を表す <see cref="YearsAndMonths">YearsAndMonths</see> 構造体] を受け取り、[長さを表すbyte値] を求めます。
        /// </summary>
        public static byte GetLengthFromTwoDates(YearsAndMonths first, YearsAndMonths next)
        {
            // The checked byte cast throws when next precedes first or the gap exceeds 255 months.
            return checked((byte)(YearsAndMonths.DateToMonths(next) - YearsAndMonths.DateToMonths(first)));
        }

        /// <summary>
        /// 履歴の要素が格納されたコレクションを、 <see cref="DateBlockedHistoryElements"/> 型の配列に分割します。
        /// </summary>
        /// <param name="collection"><see cref="HistoryElement">HistoryElement</see>[] 型の引数。</param>
        /// <param name="length"><see cref="DateBlockedHistoryElements"/> オブジェクトの最大の長さである <see cref="byte"/> 型の数値。</param>
        public static DateBlockedHistoryElements[] SeparateByMonth(HistoryElement[] collection, byte length)
        {
            // Elements must arrive in ascending month order: each one below nextbasis joins the
            // most recent block, and each one at or beyond it opens a new aligned block.
            List<List<HistoryElement>> items = new List<List<HistoryElement>>();
            List<HistoryDateBlock> terms = new List<HistoryDateBlock>();
            // Starting at 0 makes the first element always open a block; empty input yields an
            // empty array.
            uint nextbasis = 0;

            foreach (var element in collection)
            {
                uint target = YearsAndMonths.DateToMonths(new YearsAndMonths()
                {
                    Years = element.Date.Years,
                    Months = element.Date.Months
                });

                //HitoryElement.Value == amount, HitoryElement.Date == {Date, Time}
                if (target >= nextbasis)
                {
                    // The term starts at the aligned period containing the element, not at the
                    // element's own month.
                    terms.Add(HistorySeparator._GetBlockFromMonths(target, length));

                    // Moves the boundary to the end of that aligned period: target 24278 with
                    // length 3 gives 24278 + 3 - 2 = 24279.
                    nextbasis = checked(target + length - (target % length));
                    // target - basis [mod length] = 0
                    // => target = basis <+ n * length>

                    items.Add(new List<HistoryElement>());
                    items[checked(items.Count - 1)].Add(element);
                }
                else
                {
                    items[checked(items.Count - 1)].Add(element);
                }
            }

            var result = new DateBlockedHistoryElements[items.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new DateBlockedHistoryElements(items[i].ToArray(), terms[i]);
            }
            return result;
        }

        /// <summary>
        /// Rounds the month down to a multiple of length on the absolute scale. Because year 1
        /// month 1 is zero, a length of 12 aligns to January, and 3 aligns to January, April, July
        /// and October. A length of 0 throws DivideByZeroException.
        /// </summary>
        private static HistoryDateBlock _GetBlockFromMonths(uint months, byte length)
        {
            HistoryDateBlock term = new HistoryDateBlock();

            /** begin period until month */
            months = checked(months - (months % length));

            YearsAndMonths date = YearsAndMonths.MonthsToDate(months);
            term.First.Months = date.Months;
            term.First.Years = date.Years;
            term.LengthMonths = length;
            return term;
        }

        /// <summary>
        /// 対象として返される <see cref="DateBlockedHistoryElements"/> オブジェクトの <see cref="DateBlockedHistoryElements.Term">Term</see> プロパティ( <see cref="HistoryDateBlock"/> 構造体 )を参照します。
        /// </summary>
        public static HistoryDateBlock ShouldStoreBlockOfMonth(HistoryDate date, byte length)
        {
            // Day and time are dropped; only year and month choose the block.
            return ShouldStoreBlockOfMonth(new YearsAndMonths() { Years = date.Years, Months = date.Months }, length);
        }

        /// <summary>
        /// 対象として返される <see cref="DateBlockedHistoryElements"/> オブジェクトの <see cref="DateBlockedHistoryElements.Term">Term</see> プロパティ( <see cref="HistoryDateBlock"/> 構造体 )を参照します。
        /// </summary>
        public static HistoryDateBlock ShouldStoreBlockOfMonth(YearsAndMonths date, byte length)
        {
            return _GetBlockFromMonths(YearsAndMonths.DateToMonths(date), length);
        }
    }

    /// <summary>
    /// ユーザー入力などに基づいて <see cref='HistoryElement'/> がどこに追加されるか、位置を保障します。
    /// </summary>
    public static class LocationFixer
    {
        /// <summary>
        /// 履歴の要素の <see cref="HistoryElement.Date"/> (年月日および時刻) から配列のインデックスを求めます(ソート)。<para/>
        /// 結果のインデックスは、「古い要素～新しい要素」( [0] ～ [length-1] )の順で計算されます。
        /// </summary>
        public static int FixChildInsertingIndex(HistoryElement value, DateBlockedHistoryElements target)
        {
            {
                uint valueYearsAndMonths = YearsAndMonths.DateToMonths(new YearsAndMonths()
                {
                    Months = value.Date.Months,
                    Years = value.Date.Years
                });
                uint basisYearsAndMonths = YearsAndMonths.DateToMonths(target.Term.First);
                if (valueYearsAndMonths < basisYearsAndMonths
                    || valueYearsAndMonths >= checked(basisYearsAndMonths + target.Term.LengthMonths))
                {
                    throw new ArgumentException();
                }
            }

            for (int i = checked(target.Count - 1); i >= 0; i--)
            {
                HistoryDate.DateDifference diff = HistoryDate.GetDifference(value.Date, target.Get(i).Date);

                switch (diff)
                {
                    case HistoryDate.DateDifference.Newer:
                    case HistoryDate.DateDifference.Equal:
                        return checked(i + 1);
                    case HistoryDate.DateDifference.Older:
                        continue;
                    default:
                        break;
                }
            }

            return 0;
        }
        /// <summary>
        /// 履歴の要素の <see cref="HistoryElement.Date"/> (年月日のみ。時刻を含まない)から配列の <see cref="DateBlockedHistoryElements.Term">Term</see> プロパティを求めます(ソート)。
        /// </summary>
        public static HistoryDateBlock FixInsertingTerm(HistoryDateBlock value, HistoryDateBlock? prev, HistoryDateBlock? next)
        {
            //                      value
            //        prev         <-->                
            // |-----------------][--------] [----------|]--------[------] [---][-]
            //   prevLast|         newbie        |  lastBefore     next  nextFirst
            //           |<-====================|>
            //   savingBasis                  savinglast

            uint savingBasis = YearsAndMonths.DateToMonths(value.First);
            // Exclusive end of the proposed term, before clipping by the next block.
            uint savinglast = checked(savingBasis + value.LengthMonths);

            if (prev.HasValue)
            {
                uint prevLast = checked(YearsAndMonths.DateToMonths(prev.Value.First) + prev.Value.LengthMonths);

                // Pushes the start up to the previous block's exclusive end so the ranges do not
                // overlap.
                if (savingBasis < prevLast)
                {
                    savingBasis = prevLast;
                }
            }

            if (next.HasValue)
            {
                uint lastBefore = YearsAndMonths.DateToMonths(next.Value.First);

                // Pulls the end down to the next block's start for the same reason.
                if (savinglast > lastBefore)
                {
                    savinglast = lastBefore;
                }
            }
            // Example: proposed [24276, 24279), previous ending at 24277 and next starting at
            // 24278 give First 2024/02 with LengthMonths 1. If clipping leaves the end below the
            // start, the checked byte cast throws.
            HistoryDateBlock result = new HistoryDateBlock()
            {
                LengthMonths = checked((byte)(savinglast - savingBasis)),
                First = YearsAndMonths.MonthsToDate(savingBasis)
            };
            return result;
        }
    }



}
