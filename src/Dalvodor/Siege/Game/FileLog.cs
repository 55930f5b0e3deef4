using System;
using System.IO;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Append-only text log in the app's persistent data folder. Each web request writes a start
	/// line under a new Guid and later an end line under the same Guid, so the two can be matched
	/// up; Log writes a line that belongs to no request.
	/// </summary>
	public class FileLog
	{
		private string filePath;

		public FileLog(string fileName)
		{
			filePath = Path.Combine(Application.persistentDataPath, fileName);
		}

		public Guid LogStart(string text)
		{
			Guid id = Guid.NewGuid();
			Append(string.Format("{0} START {1}", id, text));
			return id;
		}

		public void LogEnd(Guid id, string text)
		{
			Append(string.Format("{0} END {1}", id, text));
		}

		public void Log(string text)
		{
			Append(text);
		}

		/// <summary>
		/// Every line starts with the UTC time in round-trip format.
		/// </summary>
		private void Append(string line)
		{
			File.AppendAllText(filePath, DateTime.UtcNow.ToString("o") + " " + line + Environment.NewLine);
		}
	}
}
