/*
 * Keeps caption suggestions as a sorted, duplicate-free set seeded from a file controller, accepts
 * additions only when the controller allows them, and writes the whole set back on Save. The text
 * controller reads one UTF-8 file without BOM in its constructor, so the file must already exist;
 * CreateEmptyFile can make it. That file holds all entries joined by a NUL separator, and empty
 * entries are dropped when it is split on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace GardaDex.CoreProcessor
{
	public class CaptionSuggestsTaker
	{
		SortedSet<string> _Suggests;
		CaptionSuggestsFileController _FileController;

		public CaptionSuggestsTaker(CaptionSuggestsFileController controller)
		{
			_FileController = controller;
			// Copies the controller's list once; later changes made here reach the controller only
			// through Save.
			_Suggests = new SortedSet<string>(_FileController.Suggests);
		}

		public bool Add(string item)
		{
			// Blank items and items the controller refuses, such as ones containing the separator,
			// throw instead of returning false; false means the item was already present.
			if (string.IsNullOrWhiteSpace(item) || !_FileController.CanSetThisItem(item))
				throw new ArgumentException();
			return _Suggests.Add(item);
		}

		public bool Remove(string item)
		{
			return _Suggests.Remove(item);
		}

		public string[] GetByArray()
		{
			return _Suggests.ToArray();
		}

		public void Save()
		{
			// Hands over a new array, so the controller's in-place separator stripping never
			// touches this set.
			_FileController.SaveSuggests(_Suggests.ToArray());
		}
	}

	public abstract class CaptionSuggestsFileController
	{
		public abstract string[] Suggests { get; }

		public abstract void SaveSuggests(string[] datas);

		public abstract bool CanSetThisItem(string item);

		protected CaptionSuggestsFileController() { }
	}

	public class TextCaptionSuggestsFileController : CaptionSuggestsFileController
	{
		private const string SUGGESTS_SEPARATION_CHAR = "\0";


		string _FilePath;

		string[] _Suggests;

		private static Encoding _EncodingToUse
		{
			get
			{
				return new UTF8Encoding(false);
			}
		}


		public override string[] Suggests { get { return _Suggests; } }

		public override bool CanSetThisItem(string item)
		{
			//このアイテムは文字列区切り文字を含めるべきではない
			if (item.Contains(SUGGESTS_SEPARATION_CHAR))
				return false;
			return true;
		}

		public TextCaptionSuggestsFileController(string filePath)
		{
			_FilePath = filePath;
			_Suggests = _LoadFile();
		}

		private string[] _LoadFile()
		{
			using (StreamReader reader = new StreamReader(_FilePath, _EncodingToUse))
				return reader.ReadToEnd().Split(new[] { SUGGESTS_SEPARATION_CHAR }, StringSplitOptions.RemoveEmptyEntries);
		}

		public override void SaveSuggests(string[] datas)
		{
			for (int i = 0; i < datas.Length; i++)
			{
				if (datas[i].Contains(SUGGESTS_SEPARATION_CHAR))
					datas[i] = datas[i].Replace(SUGGESTS_SEPARATION_CHAR, string.Empty);
			}

			_Suggests = datas;

			SaveFile(Suggests);
		}

		private void SaveFile(string[] datas)
		{
			using (StreamWriter writer = new StreamWriter(_FilePath, false, _EncodingToUse))
				writer.Write(string.Join(SUGGESTS_SEPARATION_CHAR, datas));
		}

		public static void CreateEmptyFile(string filePath)
		{
			using (File.Create(filePath))
			{ }
		}
	}
}
