/*
 * Turns a text pattern with {NAME} placeholders into an anchored regular expression that extracts
 * the values from a line and a composite format string that writes them back. The constructor must
 * collect the placeholders before building the regex, because CreateRegexAndFormat walks them in
 * order of appearance. Values are exchanged through a dictionary keyed by placeholder name, which
 * callers share across several patterns.
 */
namespace MimeNex.KalenderSync
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	internal class FieldPattern
	{
		private List<string> placeholders;
		private Regex regex;
		private string format;

		public FieldPattern(string pattern)
		{
			this.FindPlaceHolders(pattern);
			this.CreateRegexAndFormat(pattern);
		}

		private void FindPlaceHolders(string pattern)
		{
			this.placeholders = new List<string>();

			// Only upper-case letters, digits and underscores count as a placeholder name.
			// Anything else in braces stays literal text.
			var regex = new Regex(@"\{([A-Z0-9_]+)\}");
			var matches = regex.Matches(pattern);
			foreach (Match match in matches)
			{
				this.placeholders.Add(match.Groups[1].Value);
			}
		}

		/// <summary>
		/// Example: "Unbestimmter Patient: {PATIENT_NR}" gives the format "Unbestimmter Patient:
		/// {0}" and the regex ^Unbestimmter[ ]*Patient:[ ]*(.*?)$. Each escaped space becomes [ ]*,
		/// so spaces in the input may be missing or repeated.
		/// </summary>
		private void CreateRegexAndFormat(string pattern)
		{
			string regexStr = "^";
			int startIndex = 0;
			for (int index = 0; index < this.placeholders.Count; index++)
			{
				string placeholder = this.placeholders[index];
				// Searching from startIndex finds the next occurrence, so a placeholder used twice
				// gets two groups, and the later group's value is the one FindValues keeps.
				int propIndex = pattern.IndexOf("{" + placeholder + "}", startIndex);
				var str = pattern.Substring(startIndex, propIndex - startIndex);
				// Lazy groups take as little as possible, so between two values the literal text
				// that separates them decides the split.
				regexStr += Regex.Escape(str).Replace(@"\ ", "[ ]*") + "(.*?)";
				this.format += str + "{" + index + "}";
				startIndex = propIndex + placeholder.Length + 2;
			}
			string tail = pattern.Substring(startIndex);
			regexStr += Regex.Escape(tail).Replace(@"\ ", "[ ]*") + "$";
			this.format += tail;

			this.regex = new Regex(regexStr);
		}

		public bool FindValues(string str, Dictionary<string, string> valuesByPlaceholder)
		{
			var match = this.regex.Match(str.Trim());
			if (match.Success)
			{
				for (int index = 0; index < this.placeholders.Count; index++)
				{
					var placeholder = this.placeholders[index];
					// Captured values are trimmed and overwrite any earlier entry with the same
					// name.
					valuesByPlaceholder[placeholder] = match.Groups[index + 1].Value.Trim();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns an empty string as soon as any placeholder lacks a non-empty value, so a pattern
		/// is all or nothing. A pattern without placeholders always returns its literal text.
		/// </summary>
		public string Format(Dictionary<string, string> valuesByPlaceholder)
		{
			if (this.placeholders.Count == 0)
				return this.format;

			var args = new List<object>();
			foreach (var placeholder in this.placeholders)
			{
				string arg;
				if (!valuesByPlaceholder.TryGetValue(placeholder, out arg))
				{
					arg = "";
				}
				if (string.IsNullOrEmpty(arg))
					return "";
				args.Add(arg);
			}
			return string.Format(this.format, args.ToArray());
		}
	}
}
