/*
 * Serializes one DateBlockedHistoryElements into the layout BinaryHistoryFileReader parses: the
 * term header, then for each element its value, date fields and zero-terminated caption. All bytes
 * are built in a MemoryStream first and copied to the file only after every element passes
 * validation, so a rejected caption throws before the target file is opened or truncated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GardaDex.CoreProcessor
{
    /// <summary>
    /// 指定されたファイルの <see cref="DateBlockedHistoryElements"/> をバイナリファイルに保存します。
    /// </summary>
    public class BinaryHistoryFileWriter : HistoryWriter
    {
        public string FilePath
        {
            get;
            private set;
        }

        public BinaryHistoryFileWriter(string filePath)
        {
            this.FilePath = filePath;
        }
        public override void WriteHistory(DateBlockedHistoryElements collection)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(
                    memory, BinaryHistoryFileConsts.CharEncoding
                    ))
                {
                    // term
                    {
                        writer.Write(collection.Term.First.Years);
                        writer.Write(collection.Term.First.Months);
                        writer.Write(collection.Term.LengthMonths);
                    }

                    // value
                    foreach (var item in collection)
                    {
                        // A caption over 65535 units would exceed the reader's limit, and an
                        // embedded terminator would end the caption early on reading, so both are
                        // refused.
                        if (item.Caption.Length > ushort.MaxValue)
                        {
                            throw new ArgumentException();
                        }
                        else if (item.Caption.Contains(BinaryHistoryFileConsts.CAPTION_TERMINATION_CHAR))
                        {
                            throw new ArgumentException();
                        }

                        writer.Write(item.Value);

                        writer.Write(item.Date.Years);
                        writer.Write(item.Date.Months);
                        writer.Write(item.Date.Days);
                        // Converts the in-memory "no time" marker back to the on-disk marker so
                        // the reader's mapping restores it.
                        writer.Write(item.Date.Hours == HistoryDate.HOURS_NULL ? BinaryHistoryFileConsts.HOURS_NULL : item.Date.Hours);
                        writer.Write(item.Date.Minutes == HistoryDate.MINUTES_NULL ? BinaryHistoryFileConsts.MINUTES_NULL : item.Date.Minutes);

                        // 文字列出力処理
                        writer.Write((item.Caption + BinaryHistoryFileConsts.CAPTION_TERMINATION_CHAR).ToCharArray());
                    }
                    // FileMode.Create replaces any existing content, so the file holds exactly the
                    // buffered block.
                    using (FileStream fs = File.Open(FilePath, FileMode.Create, FileAccess.Write))
                    {
                        // The writes left the buffer positioned at its end; without rewinding,
                        // CopyTo would copy nothing and the file would be empty.
                        memory.Position = 0;
                        memory.CopyTo(fs);
                    }
                }
            }
        }
    }
}
