/*
 * Parses one history block file into a DateBlockedHistoryElements. The file starts with a header
 * of year (UInt16), start month and block length in months (bytes). Records follow until end of
 * stream, each an Int32 value, a UInt16 year, four bytes for month, day, hour and minute, and a
 * caption of UTF-16 code units ended by a zero unit. The constructor reads the whole file, so
 * Histories is set once construction returns. BinaryHistoryFileWriter produces the same layout
 * through these shared constants.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace GardaDex.CoreProcessor
{
    public static class BinaryHistoryFileConsts
    {
        /// <summary>
        /// Both reader and writer take the text encoding from here, so captions round-trip only
        /// while the two sides agree on it.
        /// </summary>
        public static Encoding CharEncoding { get { return Encoding.Unicode; } }

        /// <summary>
        /// On-disk marker for a missing hour or minute; reader and writer translate it to and from
        /// HistoryDate's in-memory markers explicitly, so the file format does not depend on those
        /// fields.
        /// </summary>
        public const byte HOURS_NULL = 255;
        public const byte MINUTES_NULL = 255;

        /// <summary>
        /// Written after every caption and used by the reader as its stop signal, which is why the
        /// writer rejects captions containing it.
        /// </summary>
        public const char CAPTION_TERMINATION_CHAR = '\0';
    }
    /// <summary>
    /// 履歴ファイルを読み込み専用で開きます。
    /// </summary>
    public class BinaryHistoryFileReader : HistoryReader
    {
        public override DateBlockedHistoryElements Histories
        {
            get;
            protected set;
        }

        public BinaryHistoryFileReader(string filePath)
        {
            using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read),
                    BinaryHistoryFileConsts.CharEncoding
                ))
            {
                HistoryDateBlock term = new HistoryDateBlock();
                // Header order is year, month, length, and it must match the writer's term block
                // byte for byte; these reads sit outside the try, so a file shorter than the
                // header raises EndOfStreamException rather than InvalidDataException.
                term.First.Years = reader.ReadUInt16();
                term.First.Months = reader.ReadByte();
                term.LengthMonths = reader.ReadByte();

                List<HistoryElement> items = new List<HistoryElement>();

                try
                {
                    // The header carries no record count; records run to end of stream, so a file
                    // holding only the 4-byte header yields a block with no elements.
                    while (reader.BaseStream.Position != reader.BaseStream.Length)
                    {
                        HistoryElement item = new HistoryElement()
                        {
                            Value = reader.ReadInt32(),
                            Date = new HistoryDate()
                            {
                                Years = reader.ReadUInt16(),
                                Months = reader.ReadByte(),
                                Days = reader.ReadByte(),
                                Hours = reader.ReadByte(),
                                Minutes = reader.ReadByte()
                            }
                        };
                        // Maps the file's "no time" byte to the in-memory marker so GetDifference
                        // sees the value it tests for.
                        if (item.Date.Hours == BinaryHistoryFileConsts.HOURS_NULL) item.Date.Hours = HistoryDate.HOURS_NULL;
                        if (item.Date.Minutes == BinaryHistoryFileConsts.MINUTES_NULL) item.Date.Minutes = HistoryDate.MINUTES_NULL;

                        // 文字列読み込み処理
                        List<char> captionArray = new List<char>();
                        ushort charReadCount = 0;
                        for (; ; )
                        {
                            char c = (char)reader.ReadUInt16(); // UTF-16 の 1 単位ずつ (サロゲートペアも読めるように)

                            if (c == BinaryHistoryFileConsts.CAPTION_TERMINATION_CHAR) break;

                            captionArray.Add(c);

                            // Once 65535 units have been counted, the next non-terminator unit
                            // throws, so captions of up to 65535 units load, matching the writer's
                            // length limit.
                            if (charReadCount == ushort.MaxValue)
                                throw new InvalidDataException();

                            charReadCount++;
                        }

                        item.Caption = new string(captionArray.ToArray());

                        items.Add(item);
                    }

                    Histories = new DateBlockedHistoryElements(items.ToArray(), term);
                }
                catch (EndOfStreamException)
                {
                    // A stream ending inside a record is reported as malformed data rather than as
                    // a plain end of stream.
                    throw new InvalidDataException();
                }
            }
        }
    }
}
