/*
 * Maps history date blocks to file paths named year_month_length plus extension under a base
 * directory, grouped into year_month subdirectories when the separation length is nonzero.
 * ProvideFilePath builds the path and creates its parent through the queued list that Provide
 * drains, and GetFilePathsWithSort lists matching files in numeric date order. Two static methods
 * relocate an existing store: one moves matching files and year_month subdirectories to a new base
 * directory, and the other moves every matching file into the layout for a new separation length
 * and then removes empty subdirectories. Paths are built by plain concatenation, so BasePath must
 * end with a directory separator and Extension must include its leading dot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GardaDex.CoreProcessor
{
	/// <summary>
	/// データブロック日付範囲をファイル名に含める名付けを行うクラスです。
	/// </summary>
	public class DateNamedFileManager : FilesNamer
	{

		private const string SEPARATION_CHAR = "_";
		private static readonly string DIRECTORY_SEPARATION_CHAR = Path.DirectorySeparatorChar.ToString();
		private const string ALL_FILE_SEARCH_PATTERN = "*";

		/// <summary>
		/// 例外時にスローされる例外です。
		/// </summary>
		public class FilesAndDirectoriesCouldNotCompleteMovingException : Exception { }

		/// <summary>
		/// 基幹となるディレクトリのパスを取得します。
		/// </summary>
		public string BasePath { get; private set; }
		/// <summary>
		/// ファイル名の拡張子を取得します。
		/// </summary>
		public string Extension { get; private set; }
		/// <summary>
		/// 月の分離長を取得します。
		/// </summary>
		/// <remarks>
		/// 分離しないとき、値は<c>0</c>になります。
		/// </remarks>
		public byte SeparationLength { get; private set; }

		/// <summary>
		/// Directories waiting to be created by the next Provide call; Provide empties the list
		/// afterwards.
		/// </summary>
		List<string> _CreationDirectories;

		public override void Provide()
		{
			//ディレクトリを作成し
			foreach (string directory in _CreationDirectories)
				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory);
			//畳み込む
			_CreationDirectories.Clear();
		}

		/// <summary>
		/// パスをソートします。
		/// </summary>
		/// <param name="paths">ソートしたいパス</param>
		/// <returns>パスを含む配列</returns>
		private string[] _SortFilePaths(string[] paths)
		{
			//引き出し
			SortedDictionary<
				//0-
				ushort,
				//1-12
				SortedDictionary<
					//0..999 or 0..11
					byte,
					//0..999 or 0..11 and (1..1000 or 1..12)
					SortedDictionary<
						byte,
						//PATH
						string
					>
				>
			>
				dict = new SortedDictionary<ushort, SortedDictionary<byte, SortedDictionary<byte, string>>>();

			//ブロック分類
			foreach (string path in paths)
				if (_CheckFileNameIsHistoryFilesName(path, Extension))
				{
					//read
					string[] splited = Path.GetFileNameWithoutExtension(path).Split(new[] { SEPARATION_CHAR }, StringSplitOptions.None);
					// Only names with the configured extension and exactly two underscores reach
					// here; a part that is not plain digits (NumberStyles.None rejects signs and
					// spaces) throws FormatException, and that file is skipped.
					try
					{
						ushort years = ushort.Parse(splited[0], System.Globalization.NumberStyles.None); //etc 2000
						byte months = byte.Parse(splited[1], System.Globalization.NumberStyles.None);
						byte length = byte.Parse(splited[2], System.Globalization.NumberStyles.None);
						//write
						if (!dict.ContainsKey(years))
								dict.Add(years, new SortedDictionary<byte, SortedDictionary<byte, string>>());
						if (!dict[years].ContainsKey(months))
							dict[years].Add(months, new SortedDictionary<byte, string>());
						// Keys sort numerically, so 2000_9_1 comes before 2000_10_1; if two paths
						// share the same year, month and length, the one seen later replaces the
						// earlier one.
						dict[years][months][length] = path;
					}
					catch (IndexOutOfRangeException) { }
					catch (FormatException) { }
				}

			//入れ子を畳みつつ
			List<string> files = new List<string>();
			foreach (var years in dict)
				foreach (var months in years.Value)
					foreach (var blocks in months.Value)
						files.Add(blocks.Value);

			return files.ToArray();
		}

		public string[] GetFilePathsWithSort()
		{

			// The search is recursive, so files in year_month subdirectories are found whatever
			// separation length they were written with.
			return _SortFilePaths(Directory.GetFiles(BasePath, ALL_FILE_SEARCH_PATTERN, SearchOption.AllDirectories));
		}

		/// <summary>
		/// このクラスを初期化します。
		/// </summary>
		/// <param name="basePath">基幹となるディレクトリのパス</param>
		/// <param name="extension">拡張子</param>
		/// <param name="separationLength">月の分離長</param>
		/// <remarks><paramref name="separationLength"/> は、分離しないとき <c>0</c>にする</remarks>
		public DateNamedFileManager(string basePath, string extension, byte separationLength)
		{
			BasePath = basePath;
			Extension = extension;
			SeparationLength = separationLength;
			_CreationDirectories = new List<string>();
		}

		/// <summary>
		/// 期間からファイルパスを取得します。
		/// </summary>
		/// <param name="dataTerm">期間</param>
		public string ProvideFilePath(HistoryDateBlock dataTerm)
		{
			//取得します
			string path = _ShallBeFilePathByParameters(dataTerm, BasePath, Extension, SeparationLength);

			//このファイルを作成してよいように親ディレクトリを作成した後、
			string directory = Path.GetDirectoryName(path);
			// When no directory exists at this path, the parent is queued and Provide creates it
			// if missing, so the caller can write the file straight away.
			if (!Directory.Exists(path))
			{
				_CreationDirectories.Add(directory);
				//作成します
				Provide();
			}

			//返します
			return path;
		}

		/// <summary>
		/// 基幹ファイルをコピーし、新しいディレクトリへ迎え入れさせます。
		/// </summary>
		/// <param name="source">ソース</param>
		/// <param name="newDirectory">新基幹ディレクトリ</param>
		/// <exception cref="DateNamedFileManager.FilesAndDirectoriesCouldNotCompleteMovingException">ファイルもディレクトリもサニタイズ足り得なかったとき。</exception>
		public static void RecreateWithMoveBaseDirectory(DateNamedFileManager source, string newDirectory)
		{
			// Failures are collected instead of ending the loops, so every movable item is moved
			// before one exception reports that some were not.
			bool notCompleted = false;

			//ファイルを移動し
			foreach (string fileName in Directory.GetFiles(source.BasePath))
				if (_CheckFileNameIsHistoryFilesName(fileName, source.Extension))
					try
					{ File.Move(fileName, newDirectory + Path.GetFileName(fileName)); }
					catch (IOException) { notCompleted = true; }

			//ディレクトリを
			foreach (string directory in Directory.GetDirectories(source.BasePath))
				if (_CheckSubDirectoryNameIsForHistoriesFilesDirectory(directory))
				{
					//親ディレクトリ名の取得
					string[] splited = directory.Split(new[] { DIRECTORY_SEPARATION_CHAR }, StringSplitOptions.RemoveEmptyEntries);
					// The last path segment keeps the subdirectory's year_month name under the new
					// base; an existing destination is recorded as a failure, and that source
					// directory stays where it is.
					try
					{ DirectoryMover.MoveDirectory(directory + DIRECTORY_SEPARATION_CHAR, newDirectory + splited[splited.Length - 1] + DIRECTORY_SEPARATION_CHAR); }
					catch (DirectoryMover.DirectoryExistedYetException) { notCompleted = true; }
				}

			if (notCompleted)
				throw new FilesAndDirectoriesCouldNotCompleteMovingException();
		}
		/// <summary>
		/// 月の分離長を書き換え、ファイルを再配置します。
		/// </summary>
		/// <param name="source">ソース</param>
		/// <param name="separationLength">月の分離長</param>
		public static void RecreateWithChangeSeparationLength(DateNamedFileManager source, byte separationLength)
		{
			//ファイルを移動し
			foreach (var filePath in Directory.GetFiles(source.BasePath, ALL_FILE_SEARCH_PATTERN, SearchOption.AllDirectories))
				if (_CheckFileNameIsHistoryFilesName(filePath, source.Extension))
				{
					//名付けます
					string[] splited = Path.GetFileNameWithoutExtension(filePath).Split(new[] { SEPARATION_CHAR }, StringSplitOptions.None);
					// Each file is moved to the path computed for the new separation length, which
					// also creates its directory; names that fail to parse are skipped and stay
					// where they are. The source's own SeparationLength is neither read nor
					// changed.
					try
					{
						File.Move(filePath,
							_ProvideFilePathByParameters(
								//Clone
								new HistoryDateBlock
								{
									First = new YearsAndMonths
									{
										Years = ushort.Parse(splited[0], System.Globalization.NumberStyles.None),
										Months = byte.Parse(splited[1], System.Globalization.NumberStyles.None)
									},
									LengthMonths = byte.Parse(splited[2], System.Globalization.NumberStyles.None)//etc 12
								}
							,
							source.BasePath,
							source.Extension,
							separationLength)
						);
					}
					catch (IndexOutOfRangeException) { }
					catch (FormatException) { }
				}
			// Each top-level subdirectory that holds no files at any depth is then deleted, which
			// removes year_month folders emptied by the moves.
			foreach (var directory in Directory.GetDirectories(source.BasePath))
				if (Directory.GetFiles(directory, ALL_FILE_SEARCH_PATTERN, SearchOption.AllDirectories).Length == 0)
					Directory.Delete(directory);
		}

		public override string ProvideFilePath(DateBlockedHistoryElements data)
		{
			return ProvideFilePath(data.Term);
		}

		/// <summary>
		/// 期間からファイルパスを取得し、親ディレクトリを作成します。
		/// </summary>
		/// <param name="dataTerm">期間</param>
		/// <param name="basePath">基幹となるディレクトリのパス</param>
		/// <param name="extension">拡張子</param>
		/// <param name="separationLength">月の分離長</param>
		/// <remarks><paramref name="separationLength"/> は、分離しないとき <c>0</c>にする</remarks>
		private static string _ProvideFilePathByParameters(HistoryDateBlock dataTerm, string basePath, string extension, byte separationLength)
		{
			//取得しショートカットから生成し
			string path = _ShallBeFilePathByParameters(dataTerm, basePath, extension, separationLength);
			//ディレクトリの取得
			string directory = Path.GetDirectoryName(path);
			// Creates the directory directly instead of going through the queue used by
			// ProvideFilePath.
			if (!Directory.Exists(directory))
				//生成
				Directory.CreateDirectory(directory);

			//返します
			return path;
		}

		/// <summary>
		/// 期間からファイルパスを取得します。
		/// </summary>
		/// <param name="dataTerm">期間</param>
		/// <param name="basePath">基幹となるディレクトリのパス</param>
		/// <param name="extension">拡張子</param>
		/// <param name="separationLength">月の分離長</param>
		/// <remarks><paramref name="separationLength"/> は、分離しないとき <c>0</c>にする</remarks>
		private static string _ShallBeFilePathByParameters(HistoryDateBlock dataTerm, string basePath, string extension, byte separationLength)
		{
			//取得し
			string directory;

			// With length 0 the file sits directly in basePath: basePath C:\h\, first block
			// 2000/4, length 3 and extension .txt give C:\h\2000_4_3.txt.
			if (separationLength == 0)
				//パスを調合し
				//NOT分離
				directory = (basePath);
			else
			{
				// Otherwise the folder name comes from the First year and month returned by
				// HistorySeparator.ShouldStoreBlockOfMonth; numbers are written without zero
				// padding.
				var term = HistorySeparator.ShouldStoreBlockOfMonth(dataTerm.First, separationLength).First;
				directory = basePath
						+ term.Years
						+ SEPARATION_CHAR
						+ term.Months
						+ DIRECTORY_SEPARATION_CHAR;
			}

			return directory
				+ dataTerm.First.Years
				+ SEPARATION_CHAR
				+ dataTerm.First.Months
				+ SEPARATION_CHAR
				+ dataTerm.LengthMonths
				+ extension;
		}

		/// <summary>
		/// ディレクトリが履歴用ディレクトリかどうか検査します。
		/// </summary>
		/// <param name="directory">ディレクトリ<strong>名</strong>。</param>
		/// <returns>このメソッドが保障する条件を満たすなら <c>true</c>, そうでなければ <c>false</c>。</returns>
		private static bool _CheckSubDirectoryNameIsForHistoriesFilesDirectory(string directory)
		{
			//splitして最後だけ読んで
			string[] path_splited = directory.Split(new[] { DIRECTORY_SEPARATION_CHAR }, StringSplitOptions.RemoveEmptyEntries);
			// Only the last segment is tested, and any name with exactly one underscore, such as
			// 2000_1, passes; the parts are not checked to be numbers.
			string dirname = path_splited[path_splited.Length - 1];

			//アンダースコアの個数で篩う
			string[] splited = dirname.Split(new[] { SEPARATION_CHAR }, StringSplitOptions.None);
			if (splited.Length != 2) return false;
			return true;
		}

		/// <summary>
		/// ファイル名が履歴ファイルのものかどうか検査します。
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <param name="extension">拡張子</param>
		/// <returns>このメソッドが保障する条件を満たすなら <c>true</c>, そうでなければ <c>false</c>。</returns>
		private static bool _CheckFileNameIsHistoryFilesName(string filePath, string extension)
		{
			//まず拡張子検査
			if (Path.GetExtension(filePath) != extension)
				return false;

			//アンダースコアの個数で篩う
			string[] splited = Path.GetFileNameWithoutExtension(filePath).Split(new[] { SEPARATION_CHAR }, StringSplitOptions.None);
			// Exactly two underscores are required: 2000_4_3 passes, while 2000_4 and 2000_4_3_x
			// do not.
			if (splited.Length != 3) return false;
			return true;
		}
	}
}
