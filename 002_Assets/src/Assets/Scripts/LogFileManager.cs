/*
 * Collects every Unity log message for the session into a buffer and appends it to one timestamped
 * file per app run. Logging stops for the rest of the session once that file grows past a size
 * limit. HandleLog fills the StringBuilder and its entry counter, and WriteLogFile drains both
 * into the session file, either after about a thousand entries outside the editor or on demand. At
 * startup, files in the log folder older than thirty days are deleted by the date encoded in their
 * names. A button lets the user zip the log folder to a chosen location after a final flush.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Humanizer;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.XML;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;


namespace ServicesAndManagers
{
	public class LogFileManager : SingletonMonoBehaviour<LogFileManager>
	{
		#region Constants

		private const string LogFileCopyNameBase = "RaceHub Log.log";
		/// <summary>
		/// Compared against whole elapsed days, so a file is removed only once it is at least 31
		/// days old.
		/// </summary>
		private const double MaxLogAgeInDays = 30;

		#endregion

		#region	Static Fields

		/// <summary>
		/// Appending "Low" straight onto the LocalApplicationData path turns ...\AppData\Local into
		/// ...\AppData\LocalLow, the folder holding Unity's Player.log on Windows.
		/// </summary>
		public static readonly string PathToLogsDirectory       = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"Low\Calvelin RenroTor\RaceHub™";
		public static readonly string PathToRaceHubLogsDirectory = PathToLogsDirectory + @"\RaceHub Logs";
		private static readonly string PathToPlayerLogFile = PathToLogsDirectory + @"\Player.log";
		private static readonly string PathToPlayerPrevLogFile      = PathToLogsDirectory + @"\Player-prev.log";
		
		#endregion
		

		#region	Inspector fields

		[SerializeField] private LocalizedString fileBrowserZipLocationText;
		/// <summary>
		/// Checked before each append. With the default 100,000,000 bytes, the first flush that
		/// finds the file larger than that writes its buffer plus a stop marker, then disables
		/// logging.
		/// </summary>
		[SerializeField] private long maxLogFileSizeBytes = 100000000;
		[SerializeField] private Button buttonZipLogFiles;
		/// <summary>
		/// Editor-only trigger. Ticking it in the inspector forces one WriteLogFile on the next
		/// Update, and the flag then resets itself.
		/// </summary>
		[SerializeField] private bool testLogSave;
		/// <summary>
		/// Set once the session file passes maxLogFileSizeBytes. HandleLog and WriteLogFile both
		/// return early while it is true, and nothing in this class clears it.
		/// </summary>
		[SerializeField] private bool loggedMaxFileSizeExceeded;

		#endregion

		#region	Properties

		public static bool LoggingStopped => SingletonMonoBehaviour<LogFileManager>.Instance.loggedMaxFileSizeExceeded;

		#endregion

		#region	Fields

		private StringBuilder _logStringBuilder;
		/// <summary>
		/// Counts appended entries rather than physical lines, since one stack trace can span many
		/// lines. It drives the flush threshold in HandleLog and is moved into _logFileLineCount on
		/// each write.
		/// </summary>
		private int           _stringBuilderLineCount;
		private int           _logFileLineCount;
		/// <summary>
		/// Built on the first write from the app start time, so every flush in one run lands in the
		/// same file.
		/// </summary>
		private string        _sessionLogFilePath;


		/// <summary>
		/// Single save-panel filter restricting the zip export to the .zip extension.
		/// </summary>
		private static readonly ExtensionFilter[] Extensions = new[] 
		{
			new ExtensionFilter("", "zip"),
		};
		#endregion

		#region	Unity Methods

		private void Awake()
		{
			
			// The folder is created before subscribing, so the first flush has somewhere to write.
			if (!Directory.Exists(PathToRaceHubLogsDirectory))
				Directory.CreateDirectory(PathToRaceHubLogsDirectory);

			_logStringBuilder = new StringBuilder();
			Application.logMessageReceived += HandleLog;
		}
		
		private void Start()
		{
			DeleteOldPlayerLogs();

			if (buttonZipLogFiles != null)
				buttonZipLogFiles.onClick.AddListener(OnZipLogFilesClick);
		}

		private void Update()
		{
			if (testLogSave && Application.isEditor)
			{
				testLogSave = false;
				WriteLogFile();
			}
		}

		private void OnDisable()
		{
			Application.logMessageReceived -= HandleLog;
		}
		

		#endregion

		#region	Methods

		/// <summary>
		/// Runs for every Unity log message and only appends to the buffer, so file I/O happens at
		/// most once per threshold's worth of entries.
		/// </summary>
		private void HandleLog(string logString, string stackTrace, LogType type)
		{
			if (loggedMaxFileSizeExceeded)
				return;
			
			// Release build, stack trace only for exceptions
			if (!Debug.isDebugBuild)
			{
				switch (type)
				{
					case LogType.Error:
					case LogType.Assert:
					case LogType.Warning:
					case LogType.Log:
						_logStringBuilder.AppendLine(logString);
						++_stringBuilderLineCount;
						break;
					// Exceptions keep their stack trace even in release builds and count as two
					// entries.
					case LogType.Exception:
						_logStringBuilder.AppendLine(logString);
						_logStringBuilder.AppendLine(stackTrace);
						_stringBuilderLineCount += 2;
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(type), type, null);
				}
			}
			else // Debug build, log everything
			{
				switch (type)
				{
					case LogType.Error:
					case LogType.Assert:
					case LogType.Warning:
					case LogType.Log:
					case LogType.Exception:
						_logStringBuilder.AppendLine(logString);
						_logStringBuilder.AppendLine(stackTrace);
						_stringBuilderLineCount += 2;
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(type), type, null);
				}
			}

			// In a release build, 1001 plain messages push the counter past 1000 and trigger a
			// write, and so do 501 exceptions. In the editor the buffer flushes only through
			// testLogSave or the zip button.
			if (_stringBuilderLineCount > 1000 && !Application.isEditor)
				WriteLogFile();
		}

		public void WriteLogFile()
		{
			// Nothing is written if the folder is missing, the buffer is empty or logging has
			// stopped. In all three cases the buffered text is kept.
			if (!Directory.Exists(PathToRaceHubLogsDirectory))
				return;
			if (_stringBuilderLineCount == 0)
				return;
			if (loggedMaxFileSizeExceeded)
				return;
			
			if (string.IsNullOrEmpty(_sessionLogFilePath))
			{
				// Gives a name like yyMMdd_HHmmss - RaceHub Log.log. Its first six characters are
				// what DeleteOldPlayerLogs parses back into a date.
				var timeStamp = GetYYMMDDTimestampWithClockTime(SoftwareUpdateService.AppStartTime);
				_sessionLogFilePath = PathToRaceHubLogsDirectory + @"\" + GetFileNameForLog(timeStamp);
			}

			if (File.Exists(_sessionLogFilePath))
			{

				try
				{
					FileInfo fileInfo = new FileInfo(_sessionLogFilePath);
					// The size is read before this flush is appended, so the file can exceed the
					// limit by one buffer. The stop marker rides on that final buffer, and the
					// flag blocks all later writes.
					if (fileInfo.Length > maxLogFileSizeBytes && !loggedMaxFileSizeExceeded)
					{
						_logStringBuilder.Append($"MAX LOG FILE SIZE REACHED - STOPPING LOG FOR THIS SESSION");
						loggedMaxFileSizeExceeded = true;
					}
					using (StreamWriter sw = File.AppendText(_sessionLogFilePath))
					{
						sw.WriteLine(_logStringBuilder.ToString());
						// The buffer and counter are reset only after the writer opened, so if
						// opening throws, the text stays buffered for the next attempt.
						_logStringBuilder.Clear();
						_logFileLineCount += _stringBuilderLineCount;
						_stringBuilderLineCount = 0;
					}
				}
				catch (Exception e)
				{
					ErrorInformer.AddException(e);
				}
			}
			else
			{
				try
				{
					// The first write of the session creates the file. Later flushes take the
					// append branch above.
					using (StreamWriter sw = new StreamWriter(_sessionLogFilePath))
					{

						string stringToWrite = _logStringBuilder.ToString();
						_logStringBuilder.Clear();
						_logFileLineCount += _stringBuilderLineCount;
						_stringBuilderLineCount = 0;
						sw.Write(stringToWrite);
						sw.Close();
					}
				}
				catch (Exception e)
				{
					ErrorInformer.AddException(e);
				}
			}
		}

		/// <summary>
		/// Copies Unity's Player.log into the same folder under a timestamped name. File.Copy
		/// without overwrite throws if a copy with the same second-resolution name exists, and this
		/// method does not catch it.
		/// </summary>
		public static void CopyPlayerLog()
		{
			if (!Directory.Exists(PathToLogsDirectory))
				return;
			if (!File.Exists(PathToPlayerLogFile))
				return;

			string timeStamp = GetYYMMDDTimestampWithClockTime(DateTime.Now);
			
			var fileName = GetFileNameForLog(timeStamp);

			File.Copy(PathToPlayerLogFile, PathToLogsDirectory + @"\" + fileName);
		}
		/// <summary>
		/// Treats the first six characters of every file name in the log subfolder as yyMMdd. A
		/// file whose name does not parse raises an exception that is reported, and the loop moves
		/// on to the next file.
		/// </summary>
		private static void DeleteOldPlayerLogs()
		{
			if (!Directory.Exists(PathToRaceHubLogsDirectory))
				return;
			
			string yearPart;
			var yearStr = DateTime.Now.Year.ToString();
			// Takes the century digits from the current four-digit year. These are prefixed to the
			// two-digit year read from each file name.
			yearPart = yearStr.Substring(0, yearStr.Length - 2);

			var files = Directory.GetFiles(PathToRaceHubLogsDirectory);

			foreach (var file in files)
			{
				try
				{
					// The name is taken after the last backslash, matching the Windows paths built
					// above.
					var pathParts = file.Split('\\');
					var fileName = pathParts[(pathParts.Length-1)];
					DateTime fileDate = new 
					(
						Convert.ToInt32(yearPart + fileName.Substring(0,2)),
						Convert.ToInt32(fileName.Substring(2, 2)),
						Convert.ToInt32(fileName.Substring(4, 2))
					);

					if ((DateTime.Now - fileDate).Days > MaxLogAgeInDays)
					{
						File.Delete(file);

						ErrorInformer.AddMessage("Deleted old log file from " + GetYYMMDDTimestampWithClockTime(fileDate));
					}
				}
				catch (Exception e)
				{
					ErrorInformer.AddException(e);
				}
			}
		}

		/// <summary>
		/// Asks for a save location asynchronously, starting in Documents with a timestamped
		/// default name.
		/// </summary>
		private static void OnZipLogFilesClick()
		{
			var timeStamp = GetYYMMDDTimestampWithClockTime(DateTime.Now);
			
			FileSelectWrapper.SaveFilePanelAsync(SingletonMonoBehaviour<LogFileManager>.Instance.fileBrowserZipLocationText.GetLocalizedString(), Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), timeStamp + " RaceHub logs", Extensions,
			path =>
			{
				// An empty path means the user cancelled.
				if (string.IsNullOrEmpty(path))
					return;
				// Flushes first, so the archive includes text still buffered for the current
				// session.
				Instance.WriteLogFile();
				// ZipFile.CreateFromDirectory throws when the destination exists, so a file the
				// user chose to overwrite is deleted first.
				if (File.Exists(path))
					File.Delete(path);
				// Only the log subfolder is archived. Player.log and its copies in the parent
				// folder are not included.
				ZipFile.CreateFromDirectory(PathToRaceHubLogsDirectory, path);
			});
		}
		
		private static string GetYYMMDDTimestampWithClockTime(DateTime dateTime)
		{
			// Two-digit year, month and day, then 24-hour time, so names sort chronologically
			// within one century.
			return dateTime.ToString("yyMMdd_HHmmss");
		}
		
		private static string GetFileNameForLog(string timeStamp)
		{
			return timeStamp + " - RaceHub Log.log";
		}
		
		#endregion
	}
}
