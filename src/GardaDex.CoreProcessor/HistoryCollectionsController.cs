/*
 * Holds parallel lists of blocks and their file paths. A block is loaded from its file the first
 * time Get touches it, and positions of modified blocks are recorded in _Changes for Save. Save
 * writes each recorded block with BinaryHistoryFileWriter and collects the paths whose write threw
 * IOException, reporting them together after clearing the list. SaveAndInsert and RemoveAndSave
 * call Save before shifting positions, so recorded indexes still point at the right blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GardaDex.CoreProcessor
{
    /// <summary>
    /// 複数の <see cref="DateBlockedHistoryElements"/> 型のオブジェクトを管理するクラスです。
    /// </summary>
    public class HistoryCollectionsController
    {
        /// <summary>
        /// Index i of this list and of _FilePaths describe the same block; every insert or removal
        /// updates both.
        /// </summary>
        private List<DateBlockedHistoryElements> _SeparatedHistories;
        private List<string> _FilePaths;

        /// <summary>
        /// Positions to write on the next Save; duplicates are not merged, and each one causes
        /// another write of the same file.
        /// </summary>
        private List<int> _Changes;

        /// <summary>
        /// 現在読み込んでいる <see cref="DateBlockedHistoryElements"/> 型のコレクションの個数を取得します。
        /// </summary>
        public int Count
        {
            get
            {
                return _SeparatedHistories.Count;
            }
        }

        /// <summary>
        /// Only paths are known at this point; each null slot is filled by Load on the first Get
        /// for that index.
        /// </summary>
        public HistoryCollectionsController(string[] files)
        {
            this._SeparatedHistories = new List<DateBlockedHistoryElements>();
            this._FilePaths = new List<string>(files);
            this._Changes = new List<int>();

            for (int i = 0; i < files.Length; i++)
            {
                // 読み込み保留状態の null を追加
                this._SeparatedHistories.Add(null);
            }
        }
        /// <summary>
        /// Every supplied block is marked changed, so the first Save writes all of them to their
        /// paths.
        /// </summary>
        public HistoryCollectionsController(string[] files, DateBlockedHistoryElements[] datas)
        {
            if (files.Length != datas.Length)
            {
                throw new ArgumentException();
            }
            this._SeparatedHistories = new List<DateBlockedHistoryElements>();
            this._FilePaths = new List<string>(files);
            this._Changes = new List<int>();

            for (int i = 0; i < datas.Length; i++)
            {
                this._SeparatedHistories.Add(datas[i]);
                this._Changes.Add(i); // 保存に備えて変更として登録しておく
            }
        }


        /// <summary>
        /// 指定されたインデックスに対応する <see cref="DateBlockedHistoryElements"/> をセットします。<para/>
        /// これにより設定したデータは <see cref="Save"/> を実行した際にファイルに書き込まれます。 
        /// </summary>
        public void Store(int index, DateBlockedHistoryElements value)
        {
            _SeparatedHistories[index] = value;
            _Changes.Add(index);
        }

        /// <summary>
        /// 指定されたインデックスに対応する <see cref="DateBlockedHistoryElements"/> をファイルから取得して格納します(既に格納されている場合は <see cref="InvalidOperationException"/> がスローされます)。
        /// </summary>
        /// <remarks>必要なファイルが読み込まれていない場合に呼ぶ。</remarks>
        public void Load(int index)
        {
            // A second Load of the same index throws, so callers go through Get, which loads only
            // null slots.
            if (_SeparatedHistories[index] != null)
            {
                throw new InvalidOperationException();
            }
            HistoryReader reader = new BinaryHistoryFileReader(this._FilePaths[index]);
            this._SeparatedHistories[index] = reader.Histories;
        }

        /// <summary>
        /// 指定されたインデックスに対応する <see cref="DateBlockedHistoryElements"/> を取得します。
        /// </summary>
        /// <remarks>指定されたインデックスの <see cref="DateBlockedHistoryElements"/> が読み込まれていない場合は先に <see cref="Load"/> を実行してから返します。</remarks>
        public DateBlockedHistoryElements Get(int index)
        {
            if (_SeparatedHistories[index] == null)
            {
                this.Load(index);
            }
            return _SeparatedHistories[index];
        }

        public void Save()
        {
            List<string> notExistFiles = new List<string>();
            // Every recorded block is attempted even after a failure, and the list is cleared
            // regardless, so a block whose write failed is not retried unless it changes again.
            foreach (var change in _Changes)
            {
                HistoryWriter writer = new BinaryHistoryFileWriter(_FilePaths[change]);
                try
                {
                    writer.WriteHistory(_SeparatedHistories[change]);
                }
                catch (IOException)
                {
                    notExistFiles.Add(_FilePaths[change]);
                }
            }
            _Changes.Clear();
            if (notExistFiles.Count > 0)
            {
                throw new HistoriesFileNotExistException(notExistFiles.ToArray());
            }
        }


        private void _InsertBlock(int index, DateBlockedHistoryElements value)
        {
            _SeparatedHistories.Insert(index, value);
        }
        private void _AddBlock(DateBlockedHistoryElements value)
        {
            _SeparatedHistories.Add(value);
        }
        public void Add(DateBlockedHistoryElements value, string filePath)
        {
            this._AddBlock(value);
            this._FilePaths.Add(filePath);
            // The appended block is the last one, so its position is Count - 1.
            _Changes.Add(_SeparatedHistories.Count - 1);
        }
        public void SaveAndInsert(DateBlockedHistoryElements value, string filePath, int index)
        {
            // Pending indexes must be flushed before Insert shifts later blocks; the inserted
            // block is only marked changed and is written on the next Save.
            Save();
            this._InsertBlock(index, value);
            this._FilePaths.Insert(index, filePath);
            _Changes.Add(index);
        }
        public void RemoveAndSave(int index)
        {
            // Drops the block's pending write (List.Remove takes only the first matching entry)
            // before Save flushes the others while positions are still valid.
            _Changes.Remove(index);
            Save();
            try
            {
                // The file is deleted only if present; an IOException while deleting is reported
                // with that path and leaves both lists unchanged.
                if (FilesNamer.FileExists(_FilePaths[index]))
                {
                    FilesNamer.RemoveFile(_FilePaths[index]);
                }
            }
            catch (IOException)
            {
                throw new HistoriesFileNotExistException(_FilePaths[index]);
            }
            _FilePaths.RemoveAt(index);
            _SeparatedHistories.RemoveAt(index);
        }

        /// <summary>
        /// 指定したブロックの履歴に新しい要素を追加します。
        /// </summary>
        /// <param name="value">追加したい要素。</param>
        /// <param name="index">要素の追加先のインデックスを指定します。</param>
        public void AddOfChild(HistoryElement value, int index)
        {
            this.InsertOfChild(value, index, _SeparatedHistories[index].Count);
        }
        /// <summary>
        /// 指定したブロックの履歴に新しい要素を追加します。
        /// </summary>
        /// <param name="value">追加する要素。</param>
        /// <param name="index1">要素の追加先の <see cref="DateBlockedHistoryElements"/> を指定するインデックス。</param>
        /// <param name="index2">要素の追加先の <see cref="DateBlockedHistoryElements"/> オブジェクト内のインデックス。</param>
        /// <exception cref="ArgumentException">追加する要素の値が、指定された <see cref="DateBlockedHistoryElements"/> オブジェクトの範囲外の場合。</exception>
        public void InsertOfChild(HistoryElement value, int index1, int index2)
        {
            this._SeparatedHistories[index1].Insert(value, index2);
            _Changes.Add(index1);
        }
        public void RemoveOfChild(int index1, int index2)
        {
            RemoveOfChild(index1, index2, false);
        }
        /// <summary>
        /// 指定したブロックの履歴から要素を削除します。
        /// </summary>
        /// <param name="index1">削除先の <see cref="DateBlockedHistoryElements"/> オブジェクトを指定するインデックス。</param>
        /// <param name="index2">削除先の <see cref="DateBlockedHistoryElements"/> オブジェクト内のインデックス。</param>
        /// <param name="removeIfEmpty">真の場合、削除した結果ブロックの要素が 0 であれば <see cref="DateBlockedHistoryElements"/> オブジェクトを削除します。</param>
        /// <returns>ブロック内要素の個数が 0 個になったかどうか。</returns>
        public bool RemoveOfChild(int index1, int index2, bool removeIfEmpty)
        {
            // Removing the last element drops the whole block and its file instead of keeping an
            // empty block; index2 is not used on this path, and true tells callers that positions
            // shifted.
            if (removeIfEmpty && this._SeparatedHistories[index1].Count == 1)
            {
                RemoveAndSave(index1);
                return true;
            }
            else
            {
                this._SeparatedHistories[index1].Remove(index2);
                _Changes.Add(index1);
                return false;
            }
        }
    }

    /// <summary>
    /// Carries the paths that could not be written or deleted, so callers can report all of them at
    /// once.
    /// </summary>
    public class HistoriesFileNotExistException : Exception
    {
        public string[] NotExistFiles
        {
            get;
            private set;
        }
        public HistoriesFileNotExistException(string[] notExistFiles)
        {
            NotExistFiles = notExistFiles;
        }
        public HistoriesFileNotExistException(string notExistFile)
        {
            NotExistFiles = new string[] { notExistFile };
        }
    }
}
