/*
 * Reads one value out of a key=value list string, matching the key without regard to case and
 * trimming both sides.
 */
using System;

namespace Extensions
{
	public static class StringExt
	{
		/// <summary>"A=1;B=2".ReadToken("B", ";") gives "2"; a missing key gives "".</summary>
		public static string ReadToken(this string s, string key, string separator)
		{
			if(string.IsNullOrEmpty(s)) return "";
			foreach(string part in s.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries)) {
				int i = part.IndexOf('=');
				// Only the first '=' splits, so "A=x=y" gives "x=y"; a part that starts with '='
				// or has none is skipped.
				if(i > 0 && string.Compare(part.Substring(0, i).Trim(), key, true) == 0) return part.Substring(i + 1).Trim();
			}
			return "";
		}
	}
}
