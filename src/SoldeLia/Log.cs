/*
 * Keeps an in-memory list of timestamped entries, each an action and a detail. Record adds an
 * entry and returns it so the caller can later call StopTimer to give it a duration. PrintAll
 * writes every entry as one Unity log message, and printWhileLogging also echoes each entry when
 * it is recorded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoldeLia
{
	public class Log
	{
		
		/// <summary>
		/// Duration, in seconds, is only reported after StopTimer.
		/// </summary>
		public class Entry
		{
			public string action;
			public string detail;
			public DateTime start;
			public DateTime stop;
			public bool hasDuration;
			public void StopTimer()
			{
				hasDuration = true;
				stop = DateTime.Now;
			}
			public override string ToString ()
			{
				string duration = "";
				if (hasDuration)
					duration = ". Duration: " + (stop - start).TotalSeconds.ToString();
				return "[" + action + "] " + detail + duration;
			}
		}

		/// <summary>
		/// Never trimmed; it grows with every Record for the object's lifetime.
		/// </summary>
		List<Entry> entries = new List<Entry>();

		public bool printWhileLogging = false;

		public Entry Record(string action, string detail)
		{
			Entry entry = new Entry ();
			entry.action = action;
			entry.detail = detail;
			entry.start = DateTime.Now;
			entries.Add (entry);
			if (printWhileLogging)
				Debug.Log (entry);
			return entry;
		}

		public void PrintAll()
		{
			string message = "";
			foreach (Entry entry in entries)
			{
				message += entry + "\n";
			}
			Debug.Log (message);
		}
	}
}
