/*
 * Moves a directory tree by creating the destination, moving files level by level and finally
 * deleting the source recursively. It refuses to run when the source is missing
 * (DirectoryNotFoundException) or the destination already exists (DirectoryExistedYetException),
 * so it never merges into an existing tree.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GardaDex.CoreProcessor
{
	/// <summary>
	/// ディレクトリを移動します。
	/// </summary>
	public static class DirectoryMover
	{

		public class DirectoryExistedYetException : Exception { }

		/// <param name="sourceDir">移動するディレクトリ</param>
		/// <param name="destDir">新ディレクトリ</param>
		public static void MoveDirectory(string sourceDir, string destDir)
		{
			//ディレクトリ名正則化
			if (!sourceDir.EndsWith(Path.DirectorySeparatorChar.ToString())) sourceDir += Path.DirectorySeparatorChar.ToString();
			if (!destDir.EndsWith(Path.DirectorySeparatorChar.ToString())) destDir += Path.DirectorySeparatorChar.ToString();

			//なければ
			if (!Directory.Exists(sourceDir))
				throw new DirectoryNotFoundException();

			//あれば
			if (Directory.Exists(destDir))
				throw new DirectoryExistedYetException();
			else Directory.CreateDirectory(destDir);

			//ファイルの移動
			foreach (string file in Directory.GetFiles(sourceDir))
				File.Move(file, destDir + Path.GetFileName(file));

			//移動及び作成候補
			Queue<string> queue = new Queue<string>(Directory.GetDirectories(sourceDir));
			while (queue.Count > 0)
			{
				// Subdirectories are handled breadth-first. Each destination is its path with the
				// sourceDir prefix swapped: with source C:\a\, the folder C:\a\x\y\ becomes
				// destDir + x\y\.
				string shallBeMoveDir = queue.Dequeue() + Path.DirectorySeparatorChar.ToString();
				//アドレスはここから除去する
				string made = destDir + shallBeMoveDir.Remove(0, sourceDir.Length);
				Directory.CreateDirectory(made);

				//ファイルの移動
				foreach (string file in Directory.GetFiles(shallBeMoveDir))
					File.Move(file, made + Path.GetFileName(file));

				//サブディレクトリが含まれる情報を待ち行列に投げ込む
				foreach (string dir in Directory.GetDirectories(shallBeMoveDir))
					queue.Enqueue(dir);
			}

			//完全削除
			Directory.Delete(sourceDir, true);
		}
	}
}
