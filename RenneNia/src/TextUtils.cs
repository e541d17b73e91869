using System;
using System.Linq;
using System.Text;

namespace RenneNia
{
    /// <summary>
    /// Helpers for object names: a clean form to compare and to use in file names, and object prefixes.
    /// </summary>
    public static class TextUtils
    {
        /// <summary>
        /// Keeps only the letters, digits and underscores of the name.
        /// </summary>
        public static string CleanName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return "";

            return new string(name.Where(c => Char.IsLetterOrDigit(c) || c == '_').ToArray());
        }

        /// <summary>
        /// Puts the prefix in front of the name, unless the name already starts with it.
        /// </summary>
        public static string AddPrefix(string name, string prefix)
        {
            if (String.IsNullOrEmpty(prefix) || name == null || name.StartsWith(prefix))
                return name;

            return prefix + name;
        }

        /// <summary>
        /// Takes the prefix off the front of the name, if the name starts with it.
        /// </summary>
        public static string RemovePrefix(this string name, string prefix)
        {
            if (String.IsNullOrEmpty(prefix) || name == null || !name.StartsWith(prefix))
                return name;

            return name.Substring(prefix.Length);
        }
    }
}
