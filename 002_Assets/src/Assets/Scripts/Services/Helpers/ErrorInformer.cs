/*
 * Collects log messages, warnings, errors and exceptions into a shared thread-safe queue, each
 * tagged with an ErrorInfoType. Every public entry point builds its text and then passes it to
 * AddErrorInfo, which applies the stop flag and a size cap. Outside the editor each entry gets a
 * local-time prefix; in the editor it does not. Exceptions are timestamped by wrapping them in
 * ExceptionWithTimeStamp.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ServicesAndManagers;
using Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;

namespace Race_Hub_Scripts.Services {
	public static class ErrorInformer {
		/// <summary>
		/// Shared by all callers and threads; Info holds a string, except for Exception entries,
		/// which hold the exception object.
		/// </summary>
		public static readonly ConcurrentQueue<ErrorInfoContainer> ErrorInfoContainers;


		static ErrorInformer() {
			ErrorInfoContainers = new ConcurrentQueue<ErrorInfoContainer>();
		}

		public static void AddErrorMessage(string message) {
			if ( DebugManager.IsEditor ) {
				AddErrorInfo(message, ErrorInfoType.Warning);
				return;
			}

			AddErrorInfo(GetTimeStamp() + message, ErrorInfoType.Warning);
		}

		/// <summary>
		/// In the editor the current stack trace is appended instead of a timestamp; elsewhere only
		/// the timestamp is added.
		/// </summary>
		public static void AddMessage(string message) {
			if ( DebugManager.IsEditor ) {
				AddErrorInfo(message + " \n" + Environment.StackTrace, ErrorInfoType.Message);
				return;
			}

			AddErrorInfo(GetTimeStamp() + message, ErrorInfoType.Message);
		}

		public static void AddException(Exception ex) {
			if ( DebugManager.IsEditor ) {
				AddErrorInfo(ex, ErrorInfoType.Exception);
				return;
			}

			AddErrorInfo(new ExceptionWithTimeStamp(ex), ErrorInfoType.Exception);
		}

		/// <summary>
		/// A null or empty stackTrace falls back to the current trace, so a trace always follows
		/// the message.
		/// </summary>
		public static void AddMessageWithTrace(string message, string stackTrace = null) {
			if ( string.IsNullOrEmpty(stackTrace) )
				stackTrace = Environment.StackTrace;

			if ( DebugManager.IsEditor ) {
				AddErrorInfo(message + " \n" + stackTrace, ErrorInfoType.Message);
				return;
			}

			AddErrorInfo(GetTimeStamp() + message + " \n" + stackTrace, ErrorInfoType.Message);
		}

		public static void AddErrorWithTrace(string message, string stackTrace = null) {
			if ( string.IsNullOrEmpty(stackTrace) )
				stackTrace = Environment.StackTrace;

			if ( DebugManager.IsEditor ) {
				AddErrorInfo(message + " \n" + stackTrace, ErrorInfoType.Error);
				return;
			}

			AddErrorInfo(GetTimeStamp() + message + " \n" + stackTrace, ErrorInfoType.Error);
		}

		/// <summary>
		/// When IsDebugging is false, the message is logged without any trace.
		/// </summary>
		public static void AddMessageWithTraceIfDebugMode(string message) {
			if ( DebugManager.IsDebugging )
				AddMessageWithTrace(message, null);
			else
				AddMessage(message);
		}

		public static void AddErrorWithTraceIfDebugMode(string message) {
			if ( DebugManager.IsDebugging )
				AddErrorWithTrace(message);
			else
				AddErrorMessage(message);
		}

		/// <summary>
		/// Entries are dropped silently once logging is stopped or the queue already holds more
		/// than 100 items; because the check runs before Enqueue, the queue can reach 101.
		/// </summary>
		private static void AddErrorInfo(object info, ErrorInfoType type) {
			if ( LogFileManager.LoggingStopped )
				return;

			if ( ErrorInfoContainers.Count > 100 )
				return;

			ErrorInfoContainers.Enqueue(new ErrorInfoContainer {
				Info = info,
				Type = type
			});
		}

		/// <summary>
		/// The trailing space separates the stamp from the message text.
		/// </summary>
		private static string GetTimeStamp() {
			return $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] ";
		}

		/// <summary>
		/// Lists only keys whose Status is true, skips keysToIgnore, and logs the result as a
		/// warning; with prefix "On: " and keys A and C true, the output is "On: A | C".
		/// </summary>
		public static void LogStatusHolderBoolDictState<T>(IDictionary<T, StatusHolderBool> dict, string prefix, params T[] keysToIgnore)
			where T : Enum {
			var b = new StringBuilder();
			b.Append(prefix);

			var dictList = dict.Where( x => x.Value.Status ).ToArray();

			for ( int i = 0; i < dictList.Length; i++ ) {
				var item = dictList[i];

				if ( keysToIgnore.Contains(item.Key) )
					continue;

				b.Append($"{item.Key}");

				if ( i < dictList.Length - 1 )
					b.Append(" | ");
			}

			AddErrorMessage(b.ToString());
		}
		
		/// <summary>
		/// Joins the enum names after prefix with " | " and logs them as a warning; an empty list
		/// logs just the prefix.
		/// </summary>
		public static void LogEnumListAsErrorMessage<T>(List<T> list, string prefix) where T : Enum {
			var b = new StringBuilder();
			b.Append(prefix);

			foreach ( var item in list ) {
				b.Append($"{item}");
				
				if ( !item.Equals(list.Last()) )
					b.Append(" | ");
			}

			AddErrorMessage(b.ToString());
		}
	}

	public class ExceptionWithTimeStamp : Exception {
		private readonly Exception _e;
		private readonly DateTime _timeStamp;
		/// <summary>
		/// The timestamp is captured in the constructor, so it marks when the exception was logged,
		/// not when Message is read; the inner exception's full ToString text follows it.
		/// </summary>
		public override string Message => $"{GetTimeStamp()} {_e}";

		public ExceptionWithTimeStamp(Exception e) {
			_e = e;
			_timeStamp = DateTime.Now;
		}

		private string GetTimeStamp() {
			return $"[{_timeStamp:yyyy-MM-dd HH:mm:ss.fff}]";
		}

		public override string ToString() {
			return Message;
		}
	}

	public class ErrorInfoContainer {
		public ErrorInfoType Type;
		public object        Info;
	}
}
