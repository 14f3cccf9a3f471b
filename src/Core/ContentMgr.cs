using System;
using System.Collections.Generic;
using System.IO;
using static SollaLin.Core.Utils;

namespace SollaLin.Core
{
	/// <summary>
	/// Content Manager that handles the (re)location of content.
	/// </summary>
	public static class ContentMgr
	{
		public const String DATA_DIR = "data";
		public const String DEFAULT_MOD = "base";

		public static String Mod { get; private set; }

		/// <summary>
		/// Fetches the Stream for a content file.
		/// </summary>
		/// <param name="dir">The content-type directory</param>
		/// <param name="file">The name of the file</param>
		public static Stream GetFile(string dir, string file)
		{
			Stream str;
			if (LoadFile(dir, file, out str))
				return str;
			if (LoadFile("textures", file, out str))
				return str;
			if (LoadFile("fonts", file, out str))
				return str;
            if (LoadFile("shaders", file, out str))
				return str;
            if (LoadFile("models", file, out str))
				return str;
			if (LoadFile("scripts", file, out str))
				return str;
			return null;
		}

		/// <summary>
		/// Returns whether a file exists.
		/// </summary>
		/// <param name="dir">The content-type directory</param>
		/// <param name="file">The name of the file</param>
		/// <returns>True if exists.</returns>
		public static bool Exists(string dir, string file)
		{
			Stream str;
			var exists = LoadFile(dir, file, out str);
			if (str != null)
				str.Close();
			return exists;
		}

		/// <summary>
		/// Fetches the names of all both static and modal files.
		/// </summary>
		/// <param name="dir">The directory.</param>
		public static IEnumerable<string> GetFiles(string dir)
		{
			// A kind that the data or mod directory does not hold adds no files from there.
			string data = DATA_DIR + Path.DirectorySeparatorChar + dir, mod = Mod + Path.DirectorySeparatorChar + dir;
			foreach (var file in Arrays.Join(Directory.Exists(data) ? Directory.GetFiles(data, "*", SearchOption.AllDirectories) : new string[0], Directory.Exists(mod) ? Directory.GetFiles(mod, "*", SearchOption.AllDirectories) : new string[0]))
				yield return Path.GetFileName(file);
		}

		public static IEnumerable<string> GetFilesSorted(string dir)
		{
			var files = new List<string>(GetFiles(dir));
			files.Sort();
			return files.ToArray();
		}

		/// <summary>
		/// A file in the mod directory takes precedence over the same path under the data
		/// directory.
		/// </summary>
		private static bool LoadFile(string dir, string file, out Stream str)
		{
			str = null;
			var filenm = Mod + Path.DirectorySeparatorChar + dir + Path.DirectorySeparatorChar + file;
			if (!File.Exists(filenm))
			{
				filenm = DATA_DIR + Path.DirectorySeparatorChar + dir + Path.DirectorySeparatorChar + file;
				if (!File.Exists(filenm))
					return false;
			}
			// The caller owns the returned stream and must close it.
			str = new FileStream(filenm, FileMode.Open, FileAccess.Read);
			return true;
		}

		/// <summary>
		/// Changes the cm mod.
		/// </summary>
		/// <param name="mod">The mod.</param>
		public static void ChangeMod(string mod)
		{
			Mod = mod;
		}
	}
}
