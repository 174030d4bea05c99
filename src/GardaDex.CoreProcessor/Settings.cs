/*
 * Holds four application settings, loads them from an ISettingsController at construction and
 * writes them back through it. Each value passes through a private setter that checks it: the
 * histories directory must exist, is normalised to a full path with a trailing separator and may
 * not lie under the current one, and the histories separation length may not be zero. Public
 * Simulate methods run the same checks without changing state, so new values can be tested before
 * ChangeSettings applies and saves them, and out flags report whether files should move or be
 * rebuilt. SettingsReferencer takes a read-only snapshot of the values.
 */
using System;
using System.IO;

namespace GardaDex.CoreProcessor
{
	/// <summary>
	/// 設定の起こりうる例外です。
	/// </summary>
	public class SettingsFileInvalidException : Exception
	{
	}

	/// <summary>
	/// 設定の参照位置のみを持ったクラスです。
	/// </summary>
	public class SettingsReferencer
	{

		public string HistoriesFilesDirectory { get; private set; }
		public byte FilesSeparationLength { get; private set; }
		public byte HistoriesSeparationLength { get; private set; }
		public byte RecentActionsCount { get; private set; }

		/// <summary>
		/// Builds a Settings first, so the same validation exceptions can surface here.
		/// </summary>
		public SettingsReferencer(ISettingsController controller)
		{
			Settings settings = new Settings(controller);
			HistoriesFilesDirectory = settings.HistoriesFilesDirectory;
			FilesSeparationLength = settings.FilesSeparationLength;
			HistoriesSeparationLength = settings.HistoriesSeparationLength;
			RecentActionsCount = settings.RecentActionsCount;
		}

		/// <summary>
		/// Copies the current values; later changes to settings are not reflected here.
		/// </summary>
		public SettingsReferencer(Settings settings)
		{
			HistoriesFilesDirectory = settings.HistoriesFilesDirectory;
			FilesSeparationLength = settings.FilesSeparationLength;
			HistoriesSeparationLength = settings.HistoriesSeparationLength;
			RecentActionsCount = settings.RecentActionsCount;
		}

	}

	/// <summary>
	/// 設定を扱うクラスです。
	/// </summary>
	public class Settings
	{

		/// <summary>
		/// Both nested exceptions derive from SettingsFileInvalidException, so one catch handles
		/// both file and value errors.
		/// </summary>
		public class SettingValueInvalidException : SettingsFileInvalidException { }

		public class HistoriesFilesDirectoryNotExistException : Settings.SettingValueInvalidException
		{
			public string Directory { get; private set; }
			public HistoriesFilesDirectoryNotExistException(string directory) { Directory = directory; }
		}

		/// <summary>
		/// 月の分離長を使わない値を取得します。
		/// </summary>
		public const byte NO_SEPARATION_FilesSeparationLength = 0;

		/// <summary>
		/// 履歴ファイルが置いてあるディレクトリへのパスを取得します。
		/// </summary>
		public string HistoriesFilesDirectory { get { return _HistoriesFilesDirectory; } }

		/// <summary>
		/// 先頭年別保存機能に於ける月の分離長を取得します。
		/// </summary>
		public byte FilesSeparationLength { get { return _FilesSeparationLength; } }

		/// <summary>
		/// 履歴の規定分離長を取得します。
		/// </summary>
		public byte HistoriesSeparationLength { get { return _HistoriesSeparationLength; } }

		/// <summary>
		/// 直近履歴表示個数を取得します。
		/// </summary>
		public byte RecentActionsCount { get { return _RecentActionsCount; } }

		//拡張性のためもあり
		private ISettingsController _Controller;

		//実データ
		private byte _FilesSeparationLength;
		private byte _HistoriesSeparationLength;
		private byte _RecentActionsCount;
		private string _HistoriesFilesDirectory;

		private void Set_HistoriesFilesDirectory(string value, out bool mayMoveFiles)
		{
			//ディレクトリ名正則化

			if (!Directory.Exists(value)) throw new HistoriesFilesDirectoryNotExistException(value);
			// Normalising before the comparisons below makes C:\h and C:\h\ count as the same
			// directory.
			value = Path.GetFullPath(value);

			if (!value.EndsWith(Path.DirectorySeparatorChar.ToString())) value += Path.DirectorySeparatorChar.ToString();

			//あまったれ表現
			if (value == HistoriesFilesDirectory)
			{
				// An identical path needs no move.
				mayMoveFiles = false;
				return;
			}

			//ディレクトリは元のディレクトリのサブディレクトリであってはならない
			if (_HistoriesFilesDirectory != null)
				if (value.StartsWith(HistoriesFilesDirectory))
					throw new SettingValueInvalidException();

			//完
			_HistoriesFilesDirectory = value;
			mayMoveFiles = true;
		}

		/// <summary>
		/// 履歴ファイルが置いてあるディレクトリへのパスの設定をシミュレートします。
		/// </summary>
		/// <param name="value">パス</param>
		/// <param name="mayMoveFiles">ファイルを移動させたほうが良い場合に <c>true</c>, そうでなければ <c>false</c></param>
		/// <returns>例外時に <c>true</c>, 例外なしなら <c>false</c></returns>
		public bool SimulateSetting_HistoriesFilesDirectory(string value, out bool mayMoveFiles)
		{
			//ディレクトリ名正則化

			if (!Directory.Exists(value))
			{
				// A missing directory is a case where the setter would throw, so this reports true
				// with no move.
				mayMoveFiles = false;
				return true;
			}
			value = Path.GetFullPath(value);
			if (!value.EndsWith(Path.DirectorySeparatorChar.ToString())) value += Path.DirectorySeparatorChar.ToString();

			//あまったれ表現
			if (value == HistoriesFilesDirectory)
			{
				mayMoveFiles = false;
				return false;
			}

			//ディレクトリは元のディレクトリのサブディレクトリであってはならない
			if (_HistoriesFilesDirectory != null)
				if (value.StartsWith(HistoriesFilesDirectory))
				{ 
					// A subdirectory of the current directory is refused here too and reported as
					// true.
					mayMoveFiles = false;
					return true;
				}

			//完
			mayMoveFiles = true;
			return false;
		}


		/// <summary>
		/// 先頭年別保存機能に於ける月の分離長を設定します。
		/// </summary>
		/// <param name="value">月の分離長</param>
		/// <param name="mayRebuild">ファイル群を作りなおそう。</param>
		private void Set_FilesSeparationLength(byte value, out bool mayRebuild)
		{
			//等しいとき
			if (value == _FilesSeparationLength)
			{
				// An unchanged length needs no rebuild; any other value, including 0 for no
				// separation, is stored and asks for one.
				mayRebuild = false;
				return;
			}

			//とにかく
			_FilesSeparationLength = value;
			mayRebuild = true;
			return;
		}

		/// <summary>
		/// 先頭年別保存機能に於ける月の分離長の設定をシミュレートします。
		/// </summary>
		/// <param name="value">月の分離長</param>
		/// <param name="mayRebuild">ファイル群を作りなおさなければならない場合に <c>true</c>, そうでなければ <c>false</c></param>
		public void SimulateSetting_FilesSeparationLength(byte value, out bool mayRebuild)
		{
			//等しいとき
			if (value == _FilesSeparationLength)
			{
				mayRebuild = false;
				return;
			}

			//とにかく
			mayRebuild = true;
			return;
		}

		/// <summary>
		/// 履歴の規定分離長を設定します。
		/// </summary>
		/// <param name="value">月の分離長</param>
		private void Set_HistoriesSeparationLength(byte value)
		{
			//Core 的には所期値の何じゃねえん
			if (value == 0) throw new SettingValueInvalidException();

			//等しくないとき
			if (value != _HistoriesSeparationLength)
				_HistoriesSeparationLength = value;
		}

		/// <summary>
		/// 履歴の規定分離長の設定をシミュレートします。
		/// </summary>
		/// <param name="value">月の分離長</param>
		/// <returns>例外時に <c>true</c>, 例外なしなら <c>false</c></returns>
		public bool SimulateSetting_HistoriesSeparationLength(byte value)
		{
			//Core 的には所期値の何じゃねえん
			if (value == 0) return true;

			//等しくないとき
			return (value != _HistoriesSeparationLength) && false;
		}

		/// <summary>
		/// 直近履歴表示個数を設定します。
		/// </summary>
		/// <param name="value">直近表示個数</param>
		public void Set_RecentActionsCount(byte value)
		{
			// Any byte value is accepted, including 0.
			_RecentActionsCount = value;
		}


		/// <summary>
		/// このクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="controller">設定ファイルのコントローラー</param>
		public Settings(ISettingsController controller)
		{
			_Controller = controller;
			// The move and rebuild flags mean nothing while loading, so they are discarded; a
			// missing directory or a histories separation length of 0 from the controller throws
			// here.
			bool dummy;
			Set_HistoriesFilesDirectory(_Controller.HistoriesFilesDirectory, out dummy);
			Set_FilesSeparationLength(_Controller.FilesSeparationLength, out dummy);
			Set_HistoriesSeparationLength(_Controller.HistoriesSeparationLength);
			Set_RecentActionsCount(_Controller.RecentActionsCount);
		}

		/// <summary>
		/// ディレクトリを設定します。
		/// </summary>
		/// <param name="HistoriesFilesDirectory">ディレクトリ</param>
		/// <param name="FilesSeparationLength">月の分離長</param>
		/// <param name="HistoriesSeparationLength">規定分離長</param>
		/// <param name="RecentActionsCount">直近表示個数</param>
		/// <param name="mayRebuild">履歴ファイルを作りなおそう。</param>
		/// <param name="mayMoveFiles">ディレクトリを移動させよう。</param>
		/// <returns><paramref name="HistoriesSeparationLength"/> が <c>0</c>なら例外スロー</returns>
		public void ChangeSettings(string HistoriesFilesDirectory, byte FilesSeparationLength, byte HistoriesSeparationLength, byte RecentActionsCount, out bool mayRebuild, out bool mayMoveFiles)
		{
			//全部完璧であることをAssertしているのでSET完了まではSIMULATE必要なし
			Set_HistoriesFilesDirectory(HistoriesFilesDirectory, out mayMoveFiles);
			// The setters run in order and assign as they go. If the histories separation length
			// is 0, the exception comes after the directory and the files separation length have
			// already changed in memory, and Save is not reached.
			Set_FilesSeparationLength(FilesSeparationLength, out mayRebuild);
			Set_HistoriesSeparationLength(HistoriesSeparationLength);
			Set_RecentActionsCount(RecentActionsCount);
			// Writes every value, changed or not, and asks the controller to persist them.
			Save();
		}

		private void Save()
		{
			_Controller.HistoriesFilesDirectory = HistoriesFilesDirectory;
			_Controller.FilesSeparationLength = FilesSeparationLength;
			_Controller.HistoriesSeparationLength = HistoriesSeparationLength;
			_Controller.RecentActionsCount = RecentActionsCount;

			_Controller.Save();
		}

		#region 静的メソッド

		public static void GetDefaultValues(string appDirectory, out string HistoriesFilesDirectory, out byte FilesSeparationLength, out byte HistoriesSeparationLength, out byte RecentActionsCount)
		{
			//正則化
			if (!appDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
				appDirectory += Path.DirectorySeparatorChar.ToString();

			// For appDirectory C:\app this gives C:\app\histories\, with no month separation, a
			// histories separation length of 1 and 30 recent actions.
			appDirectory += "histories" + Path.DirectorySeparatorChar;

			HistoriesFilesDirectory = appDirectory;
			FilesSeparationLength = NO_SEPARATION_FilesSeparationLength;
			HistoriesSeparationLength = 1;
			RecentActionsCount = 30;

			return;
		}

		/// <summary>
		/// Writes the defaults straight to the controller without the Settings checks, so the
		/// histories directory must exist before a Settings is built from it.
		/// </summary>
		public static void SaveDefaultValues(ISettingsController controller, string appDirectory)
		{
			string HistoriesFilesDirectory;
			byte FilesSeparationLength, HistoriesSeparationLength, RecentActionsCount;
			GetDefaultValues(appDirectory, out HistoriesFilesDirectory, out FilesSeparationLength, out HistoriesSeparationLength, out RecentActionsCount);
			controller.HistoriesFilesDirectory = HistoriesFilesDirectory;
			controller.FilesSeparationLength = FilesSeparationLength;
			controller.HistoriesSeparationLength = HistoriesSeparationLength;
			controller.RecentActionsCount = RecentActionsCount;

			controller.Save();
		}

		#endregion
	}
}
