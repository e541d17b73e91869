/*
 * Formats and parses values using format strings that may carry a "b:" or "c:" prefix and a tail
 * after a form feed. Each format is cut at the first form feed and stripped of its prefix.
 * Lower-case date letters mark a date format, which is rewritten into a .NET pattern before
 * DateTime.ToString or string.Format applies it. Parsing accepts plain numbers or dates, and dates
 * become OLE Automation day numbers. The extension class turns JSON into nested ExpandoObjects and
 * deep-copies objects with BinaryFormatter.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Xsl;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml.XPath;
using System.Web.Script.Serialization;
namespace RenneNia
{
    public static class JavaScriptSerializerExtensions
    {
        /// <summary>
        /// Expects a JSON object at the top level. Nested objects become ExpandoObjects
        /// recursively, but arrays are stored as deserialized, so objects inside them stay
        /// dictionaries.
        /// </summary>
        public static object DeserializeDynamic(this System.Web.Script.Serialization.JavaScriptSerializer serializer, string value)
        {
            var dictionary = serializer.Deserialize<IDictionary<string, object>>(value);
            return GetExpando(dictionary);
        }

        private static System.Dynamic.ExpandoObject GetExpando(IDictionary<string, object> dictionary)
        {
            IDictionary<string, object> expando = new System.Dynamic.ExpandoObject();

            foreach (var item in dictionary)
            {
                var dictionaryItem = item.Value as IDictionary<string, object>;

                if (dictionaryItem != null)
                {
                    expando.Add(item.Key, GetExpando(dictionaryItem));
                }
                else
                {
                    expando.Add(item.Key, item.Value);
                }
            }

            return (System.Dynamic.ExpandoObject)expando;
        }
        /// <summary>
        /// Makes a deep copy by a binary serialize/deserialize round trip; every type in the object
        /// graph must be [Serializable] or serialization throws.
        /// </summary>
        public static T Clone<T>(this T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }
    }
    public static class FormatUtils
    {

        #region public methods
        

        /// <summary>
        /// Example: "c:dd-mm-yyyy\fx" is cut to "c:dd-mm-yyyy", stripped to "dd-mm-yyyy" and
        /// reported as a date, while "b:#,##0" is not; only lower-case letters count.
        /// </summary>
        public static bool IsDateFormat(string sTM1Format)
        {
            string sTrimmedFormat = "";
            int idx = sTM1Format.IndexOf("\f");
            if (idx != -1) sTrimmedFormat = sTM1Format.Substring(0, idx);
            else sTrimmedFormat = sTM1Format;

            if (sTrimmedFormat.StartsWith("b:") || sTrimmedFormat.StartsWith("c:"))
                sTrimmedFormat = sTrimmedFormat.Substring(2);

            return HasDateFormatChars(sTrimmedFormat);
        }

        private static bool HasDateFormatChars(string trimmedFormat)
        {
            if (trimmedFormat.IndexOfAny(new char[] { 'h', 'n', 's', 'd', 'm', 'y' }, 0) != -1) return true;
            else return false;
        }

        public static string GetFormattedValue(string sTM1Format, double dVal)
        {
            string formattedType = "";
            return GetFormattedValue(sTM1Format, dVal, ref formattedType);
        }

        public static bool ConvertToTM1Value(string sVal, out double dVal)
        {
            // Numbers are tried first, so "2" returns 2 rather than being read as a date; parsing
            // uses the current culture.
            if (double.TryParse(sVal, out dVal)) return true;
            else
            {
                DateTime dateTime;
                if (ConvertToDateTimeValue(sVal, out dateTime))
                {
                    // Keeps the date part only; dates at or before the OLE Automation epoch give 0
                    // or less and are rejected.
                    dVal = dateTime.Date.ToOADate();
                    if (dVal > 0) return true;
                }
                return false;
            }
        }

        //Serialized dates are supported by IIS JSON Serializer 
        public static bool ConvertToDateTimeValue(string sVal, out DateTime dateTime)
        {
           

            //Try parsing Date format
            System.Text.RegularExpressions.Regex rgxDate = new Regex(@"/Date[\(](\d+[\-\+]?\d+)[\)]/");
            System.Text.RegularExpressions.Match matches = rgxDate.Match(sVal);
            // Handles the serialized form /Date(ms)/ or /Date(ms+offset)/. All slashes are
            // removed, the text is rewrapped as "\/Date(...)\/" for JavaScriptSerializer, and the
            // UTC result is converted to local time.
            if (rgxDate.IsMatch(sVal))
            {

                JavaScriptSerializer ser = new JavaScriptSerializer();
                dateTime = ser.Deserialize<DateTime>(string.Format("\"\\/{0}\\/\"", sVal.Replace("/", ""))).ToLocalTime();
                return true;
            }
            else
            {
                CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                // Otherwise tries every pattern of the current culture as an exact match, treating
                // the text as local time.
                string[] formats = culture.DateTimeFormat.GetAllDateTimePatterns();

                if (DateTime.TryParseExact(sVal, formats, culture, DateTimeStyles.AssumeLocal, out dateTime)) return true;
                else return false;                
            }            
        }

        /// <summary>
        /// Get the formatted value of the value
        /// </summary>
        public static string GetFormattedValue(string sTM1Format, string sVal)
        {
            string formattedType = "";
            return GetFormattedValue(sTM1Format, sVal, ref formattedType);
        }

        /// <summary>
        /// formattedType is set only on a "b:" prefix (percent, then currency, then numeric) or on
        /// a date pattern; otherwise the caller's value is left as it was.
        /// </summary>
        public static string GetFormattedValue(string sTM1Format, object oVal, ref string formattedType)
        {
            string sResult = "";

            // A null value gives an empty string and leaves formattedType untouched.
            if (oVal == null) return sResult;


            try
            {

                string sTrimmedFormat = "";

                int idx = sTM1Format.IndexOf("\f");
                if (idx != -1) sTrimmedFormat = sTM1Format.Substring(0, idx);
                else sTrimmedFormat = sTM1Format;
                

                if (sTrimmedFormat.StartsWith("b:"))
                {
                    sTrimmedFormat = sTrimmedFormat.Substring(2);
                    if (sTrimmedFormat.Contains("%")) formattedType = "percent";
                    else if (sTrimmedFormat.Contains("$")) formattedType = "currency";
                    else formattedType = "numeric";
                }

                if (sTrimmedFormat.StartsWith("c:"))
                    sTrimmedFormat = sTrimmedFormat.Substring(2);

                if (HasDateFormatChars(sTrimmedFormat))
                {
                    formattedType = "date";

                    // Order matters: months become M before minutes n become m, so "dd-mm-yy
                    // hh:nn" turns into "dd-MM-yy HH:mm"; hours are forced to the 24-hour form.
                    sTrimmedFormat = sTrimmedFormat.Replace("m", "M");
                    sTrimmedFormat = sTrimmedFormat.Replace("n", "m");
                    sTrimmedFormat = sTrimmedFormat.Replace("h", "H");
                    sTrimmedFormat = sTrimmedFormat.Replace("AMPM", "tt");
                    // Only doubles are read as OLE Automation dates. Other types, including the
                    // string overload's input, reach string.Format below, where a string value
                    // ignores the pattern.
                    if (oVal.GetType() == typeof(double))
                    {
                        return DateTime.FromOADate((double)oVal).ToString(sTrimmedFormat);
                    }
                    
                }
                
                // The trimmed format becomes a composite format item, so "#,##0.00" with 1234.5
                // gives "1,234.50" in an English culture.
                sResult = string.Format("{0:" + sTrimmedFormat + "}",oVal);
                

            }
            catch (Exception ex)
            {
                

                // Any failure, including a null format string, falls back to the value's ToString.
                sResult = oVal.ToString();
            }

            return sResult;

        }


        public static string ApplyAutoNumberFormat(int number, string format)
        {
            return ApplyAutoNumberFormat(number, format, "", "");
        }
        /// <summary>
        /// The tokens Parent.ID and Member.ID are substituted before formatting, so "Item {0}" with
        /// 5 gives "Item 5". A format without a placeholder, or one whose formatting throws, equals
        /// itself ignoring case and gets the number appended: "Item-" gives "Item-5". An empty
        /// format gives "5".
        /// </summary>
        public static string ApplyAutoNumberFormat(int number, string format, string memberID, string parentID)
        {
            string result = "";
            if (!string.IsNullOrEmpty(format))
            {
                if (!string.IsNullOrEmpty(parentID)) format = format.Replace("Parent.ID", parentID);
                if (!string.IsNullOrEmpty(memberID)) format = format.Replace("Member.ID", memberID);
                try
                {

                    result = string.Format(format, number);
                }
                catch (Exception e)
                {
                    result = format;
                }
                if (result.ToLower() == format.ToLower())
                    result = format + number;
            }
            else
                result = number.ToString();

            return result;
        }

        /// <summary>
        /// True only when the value's text parses as an int: 3.0 prints as "3" and passes, while
        /// 1.5 fails.
        /// </summary>
        public static bool IsNumericType(object value)
        {
            if (value == null) return false;

            int x;
            return int.TryParse(value.ToString(), out x);
        }
        #endregion
    }
}
