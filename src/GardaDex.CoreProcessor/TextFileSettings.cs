/*
 * Stores the four settings in a UTF-8 text file without BOM, one value per line: directory, files
 * separation length, histories separation length, then recent actions count. The file is read in
 * the constructor and written in full by Save. The properties and Save are explicit
 * ISettingsController members, so they are reachable only through that interface.
 */
using System;
using System.Text;
using System.IO;

namespace GardaDex.CoreProcessor
{
	/// <summary>
	/// このアプリケーションの設定ファイルのコントローラを表します。
	/// </summary>
	public class TextFileSettings : ISettingsController
	{
		string _FilePath;

		string _HistoriesFilesDirectory;
		byte _FilesSeparationLength;
		byte _HistoriesSeparationLength;
		byte _RecentActionsCount;


		private static Encoding _EncodingToUse
		{
			get
			{
				return new UTF8Encoding(false);
			}
		}

		string ISettingsController.HistoriesFilesDirectory
		{
			get
			{
				return _HistoriesFilesDirectory;
			}
			set
			{
				_HistoriesFilesDirectory = value;
			}
		}

		byte ISettingsController.FilesSeparationLength
		{
			get
			{
				return _FilesSeparationLength;
			}
			set
			{
				_FilesSeparationLength = value;
			}
		}

		byte ISettingsController.HistoriesSeparationLength
		{
			get
			{
				return _HistoriesSeparationLength;
			}
			set
			{
				_HistoriesSeparationLength = value;
			}
		}

		byte ISettingsController.RecentActionsCount
		{
			get
			{
				return _RecentActionsCount;
			}
			set
			{
				_RecentActionsCount = value;
			}
		}



		public TextFileSettings(string filePath)
		{
			_FilePath = filePath;
			_Load();
		}
		private void _Load()
		{
			//読み
			using (StreamReader reader = new StreamReader(_FilePath, _EncodingToUse))
			{
				// A missing line, or a number with spaces, a sign or a value over 255, is reported
				// as SettingsFileInvalidException; a failure to open the file happens before the
				// try and is not wrapped.
				try
				{
					_HistoriesFilesDirectory = reader.ReadLine();
					_FilesSeparationLength = byte.Parse(reader.ReadLine(), System.Globalization.NumberStyles.None);
					_HistoriesSeparationLength = byte.Parse(reader.ReadLine(), System.Globalization.NumberStyles.None);
					_RecentActionsCount = byte.Parse(reader.ReadLine(), System.Globalization.NumberStyles.None);
				}
				catch (Exception)
				{
					throw new SettingsFileInvalidException();
				}
			}
		}
		void ISettingsController.Save()
		{
			using (StreamWriter writer = new StreamWriter(_FilePath, false, _EncodingToUse))
			{
				writer.WriteLine(_HistoriesFilesDirectory);
				writer.WriteLine(_FilesSeparationLength.ToString());
				writer.WriteLine(_HistoriesSeparationLength.ToString());
				writer.WriteLine(_RecentActionsCount.ToString());
			}
		}

		public static void CreateFile(string filePath)
		{
			using (StreamWriter writer = new StreamWriter(filePath, false, _EncodingToUse))
			{
				// The template holds an empty directory and a histories separation length of 0,
				// both rejected by Settings, so real values such as those from
				// Settings.SaveDefaultValues must be written before a Settings is built.
				writer.WriteLine("");
				writer.WriteLine(Settings.NO_SEPARATION_FilesSeparationLength.ToString());
				writer.WriteLine("0");
				writer.WriteLine("0");
			}
		}
	}

}
