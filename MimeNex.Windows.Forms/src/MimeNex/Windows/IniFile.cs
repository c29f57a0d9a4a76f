using System;
using System.IO;
using System.Text;

namespace MimeNex.Windows
{
    /// <summary>
    /// Reads values from an INI file the way Windows does: section and key names are compared
    /// without regard to case, and a missing file, section or key gives the default value.
    /// </summary>
    public class IniFile
    {
        private string path;

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFile"/> class.
        /// </summary>
        /// <param name="path">The path of the INI file.</param>
        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads a string from the INI file.
        /// </summary>
        /// <param name="section">The section name, without brackets.</param>
        /// <param name="key">The key name.</param>
        /// <param name="defaultValue">The value returned when the file, section or key is missing.</param>
        /// <returns>The value of the key, without surrounding blanks and quotes; otherwise, <paramref name="defaultValue"/>.</returns>
        public string GetString(string section, string key, string defaultValue)
        {
            if (!File.Exists(path))
                return defaultValue;

            // A file without a byte order mark is read in the system's ANSI code page, as Windows
            // reads it.
            string[] lines;
            using (StreamReader reader = new StreamReader(path, Encoding.Default, true))
                lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            bool inSection = false;
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();

                if (line.StartsWith("["))
                {
                    // Only the first section of that name is read, so a key that is missing there
                    // gives the default even when a later section of the same name has it.
                    if (inSection)
                        break;
                    int end = line.IndexOf(']');
                    string name = end < 0 ? line.Substring(1) : line.Substring(1, end - 1);
                    inSection = string.Equals(name.Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && !line.StartsWith(";"))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return Unquote(line.Substring(equals + 1).Trim());
                }
            }

            return defaultValue;
        }

        private static string Unquote(string value)
        {
            // A value wrapped in matching single or double quotes is returned without them.
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return value;
        }
    }
}
