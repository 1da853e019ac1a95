namespace SoldeLia
{
	/// <summary>
	/// Cuts nested objects out of a reply's JSON text so they can be parsed on their own.
	/// </summary>
	public static class JsonHelper
	{
		/// <summary>
		/// The JSON text of the value under the top-level key, or null when the key is absent.
		/// Braces and quotes inside strings don't end it.
		/// </summary>
		public static string GetJsonObject(string json, string key)
		{
			int depth = 0;
			for (int i = 0; i < json.Length; i++)
			{
				char c = json[i];
				if (c == '"')
				{
					int end = SkipString(json, i);
					if (depth == 1 && json.Substring(i + 1, end - i - 2) == key)
					{
						int colon = end;
						while (colon < json.Length && json[colon] != ':') colon++;
						if (colon < json.Length && json.Substring(end, colon - end).Trim().Length == 0)
							return ReadValue(json, colon + 1);
					}
					i = end - 1;
				}
				else if (c == '{' || c == '[') depth++;
				else if (c == '}' || c == ']') depth--;
			}
			return null;
		}

		// Index just past the string that opens at start.
		static int SkipString(string json, int start)
		{
			int i = start + 1;
			while (i < json.Length && json[i] != '"')
				i += json[i] == '\\' ? 2 : 1;
			return i + 1;
		}

		static string ReadValue(string json, int start)
		{
			int depth = 0;
			int i = start;
			while (i < json.Length)
			{
				char c = json[i];
				if (c == '"')
				{
					i = SkipString(json, i);
					continue;
				}
				if (c == '{' || c == '[') depth++;
				else if (c == '}' || c == ']')
				{
					if (depth == 0) break;
					depth--;
				}
				else if (c == ',' && depth == 0) break;
				i++;
				if (depth == 0 && (c == '}' || c == ']')) break;
			}
			return json.Substring(start, i - start).Trim();
		}
	}
}
