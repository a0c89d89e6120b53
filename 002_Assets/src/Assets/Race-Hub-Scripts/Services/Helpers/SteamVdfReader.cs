/*
 * Maps installed Steam game names to the steamapps folder of the library holding them. A
 * line-based scan of libraryfolders.vdf builds an app-id-to-library dictionary: a "path" line
 * whose directory exists sets the current library, and the following "apps" block assigns each
 * listed id to it. For each id, the appmanifest_<id>.acf file in that folder supplies the appid
 * and name values. The two dictionaries are then joined into name to library path. Null is
 * returned when the vdf file is absent or empty.
 */
using System.Collections.Generic;
using System.IO;

namespace Race_Hub_Scripts.Services.Helpers
{
	public static class SteamVdfReader
	{
		public static Dictionary<string, string> AppNamesInstallPathDictionary(string dirPath)
		{
			Dictionary<string, string>? idLibraryDict = GetAppIdLibraryDictionary(dirPath);

			Dictionary<string, string>? idNamesDict = GetAppIdNamesDictionary(idLibraryDict);
			if (idNamesDict == null)
			{
				return null;
			}

			Dictionary<string, string> namesLibraryDict = new();
			foreach (KeyValuePair<string, string> idNameEntry in idNamesDict)
			{
				// The join key is the appid read from inside the manifest, so a manifest whose
				// appid is not a library key is dropped.
				if (!idLibraryDict.TryGetValue(idNameEntry.Key, out string? installPath))
				{
					continue;
				}

				// On duplicate names the first install path wins and later ones are only logged.
				if (!namesLibraryDict.TryAdd(idNameEntry.Value, installPath))
				{
					ErrorInformer.AddMessage("Unable to add game with name " + idNameEntry.Value +
					                         " to steam games, as name already exists");
					continue;
				}
			}

			return namesLibraryDict;
		}

		private static Dictionary<string, string> GetAppIdLibraryDictionary(string dirPath)
		{
			string filePath = Misc.AddDirSlash(dirPath) + "libraryfolders.vdf";
			if (!File.Exists(filePath))
			{
				return null;
			}

			string[] libLines = File.ReadAllLines(filePath);

			if (libLines.Length <= 0)
			{
				return null;
			}

			Dictionary<string, string> dict = new();
			string libraryPath = "";
			bool foundPath = false;
			for (int i = 0; i < libLines.Length; i++)
			{
				string s = libLines[i].Trim();
				// Braces reset the current library so a path from one library block cannot be
				// applied to apps in another.
				if (s == "{")
				{
					foundPath = false;
					libraryPath = "";
				}
				else if (s == "}")
				{
					foundPath = false;
					libraryPath = "";
				}
				else if (s.Contains("\"path\""))
				{
					libraryPath = "";
					foundPath = false;
					var strings = GetQuotedString(s);
					if (strings.Count != 2)
					{
						continue;
					}

					if (strings[0] != "path")
					{
						continue;
					}

					// The vdf stores backslashes doubled. For example, a value of C:\\Games\\Steam
					// becomes C:\Games\Steam\ and then C:\Games\Steam\steamapps\ below.
					string currentPath = Misc.AddDirSlash(strings[1].Replace(@"\\", @"\"));
					if (!Directory.Exists(currentPath))
					{
						continue;
					}

					libraryPath = currentPath + @"steamapps\";
					foundPath = true;
				}
				else if (s.Contains("\"apps\""))
				{
					// An apps block with no preceding valid path is ignored, and its entries are
					// then skipped line by line because they do not match any branch.
					if (!foundPath)
					{
						continue;
					}

					// Expects "{" on the next line, then reads entries until a line containing
					// "}". Each entry with exactly two quoted strings maps its first string, the
					// app id, to the current library; the second value is ignored.
					int k = i + 1;
					if (libLines[k].Trim() == "{")
					{
						while (k < libLines.Length)
						{
							k++;
							if (libLines[k].Contains("}"))
							{
								break;
							}

							List<string> quotedStrings = GetQuotedString(libLines[k]);
							if (quotedStrings.Count != 2)
							{
								continue;
							}

							if (quotedStrings[0] == "")
							{
								continue;
							}

							dict[quotedStrings[0]] = libraryPath;
						}
					}

					// Moves the outer loop to the block's last line read; its own increment then
					// continues after the block.
					i = k;
					foundPath = false;
					libraryPath = "";
				}
			}

			return dict;
		}

		private static Dictionary<string, string> GetAppIdNamesDictionary(
			Dictionary<string, string> appIDLibraryDict)
		{
			if (appIDLibraryDict == null)
			{
				return null;
			}

			Dictionary<string, string> nameIdDictionary = new();

			foreach (KeyValuePair<string, string> appIdLibraryPath in appIDLibraryDict)
			{
				// For example, library C:\Games\Steam\steamapps\ and id 123 give
				// C:\Games\Steam\steamapps\appmanifest_123.acf.
				string filePath = appIdLibraryPath.Value + "appmanifest_" + appIdLibraryPath.Key + ".acf";
				if (!File.Exists(filePath))
				{
					continue;
				}

				string[] lines = null;
				try
				{
					lines = File.ReadAllLines(filePath);
				}
				catch
				{
					ErrorInformer.AddErrorWithTrace(
						"Couldn't read app information file. Maybe it is corrupted? Skipping.");
					continue;
				}

				if (lines.Length <= 0)
				{
					continue;
				}

				string id = "";
				string name = "";
				foreach (string line in lines)
				{
					if (line.Contains("\"appid\""))
					{
						List<string> result = GetQuotedString(line);
						if (result.Count == 2 && result[0] == "appid")
						{
							id = result[1];
						}
					}
					else if (line.Contains("\"name\""))
					{
						List<string> result = GetQuotedString(line);
						if (result.Count == 2 && result[0] == "name")
						{
							name = result[1];
						}
					}

					// The scan stops at the first line where both values have been seen, so later
					// appid or name lines in the manifest are ignored.
					if (id != "" && name != "")
					{
						nameIdDictionary.Add(id, name);
						break;
					}
				}
			}

			return nameIdDictionary;
		}

		/// <summary>
		/// Returns the text between successive pairs of double quotes. For example, "path"
		/// "D:\\Lib" yields ["path", "D:\\Lib"]; text outside quotes is dropped.
		/// </summary>
		private static List<string> GetQuotedString(string source)
		{
			List<string> foundStrings = new();
			int index = 0;

			while (index < source.Length)
			{
				int start = source.IndexOf("\"", index);
				if (start < 0)
				{
					break;
				}

				start++;

				int end = source.IndexOf("\"", start);
				// An empty pair "" gives end == start and ends the scan, so strings after it on
				// the same line are not returned.
				if (end <= start)
				{
					break;
				}

				foundStrings.Add(source.Substring(start, end - start));

				index = end + 1;
			}

			return foundStrings;
		}
	}
}
