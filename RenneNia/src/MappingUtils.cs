/*
 * Turns cell text into the value a mapping needs: in readback mode a bool, double, DateTime or
 * formatted string, and in writeback mode a value shaped for a column whose type is "string" or
 * "numeric". GetFormattedValue is the entry point; it branches first on the mapping data type,
 * then on the output or writeback format type, and hands values it has already parsed to
 * ConvertToWritebackValue, which shapes them for the column using the writeback format.
 * ParseNumericOrThrow, StringToBooleanDefault and FormatBoolean are the shared parsers and
 * formatters. Every member is static and no state is shared between calls.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Data;

namespace RenneNia
{
    public class MappingUtils
    {
        /// <summary>
        /// The format holds the true text and the false text separated by a comma, so "Yes,No" with
        /// false gives "No". With any other number of comma-separated parts, such as "Yes" or
        /// "A,B,C", it falls back to "True" or "False" from bool.ToString.
        /// </summary>
        private static string  FormatBoolean(string format, bool value)
        {
            if (String.IsNullOrEmpty(format))
                return value.ToString();
            else
            {
                string[] formats = format.Split(',');
                if (formats.Length == 2)
                    return value ? formats[0] : formats[1];
                else
                    return value.ToString();
            }
        }

        /// <summary>
        /// Evaluates the text as a DataTable expression rather than parsing only a literal, so
        /// "2*3" yields 6. A NaN or infinite result is returned as 0 instead of failing.
        /// </summary>
        private static double ParseNumericOrThrow(string strValue)
        {
            try
            {
                //compute activated
                System.Data.DataTable computationTable = new DataTable();
                computationTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                // Commas are replaced with dots before evaluation, so "1,5" is computed as 1.5.
                Object obj = computationTable.Compute(strValue.Replace(",", "."), "");

                double numericValue;
                // NumberStyles.Any lets the current culture's signs, thousands separators and
                // currency symbols through when the computed result is read back as a double.
                if (Double.TryParse(obj.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out numericValue))
                {
                    //fix nan and infinity issues before we send it back.
                    if (Double.IsNaN(numericValue) || Double.IsInfinity(numericValue))
                        numericValue = 0;

                    return numericValue;
                }
                else
                    throw new Exception();
            }
            catch (Exception)
            {
                // A null input, an expression error and the empty exception from the else branch
                // all end here, so callers see one message that carries the original text.
                throw new Exception("Unable to convert value [" + strValue + "] to numeric type.");
            }
        }

        /// <summary>
        /// Shapes an already parsed double, bool, string or DateTime for writeback. formatType
        /// chooses boolean or date handling, and a null formatType falls to the default branch. A
        /// tm1Type of exactly "string" gets text back; any other tm1Type gets 1 or 0, an OA date
        /// double, or a number.
        /// </summary>
        private static Object ConvertToWritebackValue(Object oValue, string tm1Type, string formatType, string format)
        {
            Object outValue = "";
            if (null == formatType)
                 formatType = "";

            //if its boolean - depending on the type and the format back apply false. 
            switch (formatType.ToLower())
            {
                // A string column gets FormatBoolean text for the result; any other column gets
                // the integer 1 or 0.
                case "bool":
                case "boolean":
                case "boolcustom": 
                    bool boolValue = false;

                    //if the data pull was of name n data type, the name doesnt go through the formatter and the back end is of double type, possible data loss.
                    if (oValue.GetType() == typeof(double))
                    {
                        // A double counts as true only above zero, so 0.5 is true while 0 and -1
                        // are false.
                        boolValue = (double)oValue > 0 ? true : false;
                    }
                    else if (oValue.GetType() == typeof(bool))
                    {
                        boolValue = (bool)oValue;
                    }
                    else if (oValue.GetType() == typeof(string))
                    {
                        //if the data is already boolean, and if the format is not empty
                        //check for the string contains the value wrt to format
                        if (!String.IsNullOrEmpty(format) && !format.Contains(oValue.ToString()))
                            return oValue.ToString();                    
                        // The check above is a case-sensitive substring test on the whole format,
                        // so with "Yes,No" the text "es" gets past it and then, since it does not
                        // equal "Yes", becomes false.
                        boolValue = String.IsNullOrEmpty(format) ? StringToBooleanDefault(oValue.ToString()) : format.Split(',')[0] == oValue.ToString();
                    }

                    // A string is true when it is the format's first word or, with no format, a
                    // true-like text; any type not matched above keeps boolValue false.
                    if (tm1Type == "string")
                        return FormatBoolean(format, boolValue);                        
                    else                                            
                        return boolValue ? 1 : 0;                        

                case "date":
                case "datetime":
                case "datecustom":
                    // MaxValue stays in place when the text does not parse as a date or the value
                    // has some other type, so that case writes MaxValue rather than failing.
                    DateTime dateValue = DateTime.MaxValue;
                    if (oValue.GetType() == typeof(double))
                    {
                       double oDate = (double)oValue;
                        // An OA date counts days as the whole part and the time of day as the
                        // fraction, so any x.5 is noon; values outside the OA range make
                        // FromOADate throw.
                        dateValue = DateTime.FromOADate(oDate);                                
                    }
                    else if (oValue.GetType() == typeof(string))
                    {
                        DateTime dt;
                        // TryParse reads the text with the current culture.
                        if (DateTime.TryParse(oValue.ToString(), out dt))
                            dateValue = dt;
                    }
                    else if (oValue.GetType() == typeof(DateTime))
                        dateValue = (DateTime)oValue;
                        
                    // A string column gets the date as text, using format as a .NET date format
                    // string such as "yyyy-MM-dd" when one is given; any other column gets the OA
                    // date double.
                    if(tm1Type == "string")
                    {
                        if(!String.IsNullOrEmpty(format))
                            return dateValue.ToString(format);
                        else
                            return dateValue.ToString();
                    }
                    else                    
                        return dateValue.ToOADate();                    

                // With no boolean or date format type, a numeric column receives a bool as 1 or 0
                // and anything else through ParseNumericOrThrow, which throws on text that is not
                // numeric. Every other column type receives ToString of the value.
                default:
                    //if the output value un the json is boolean or numeric and the style is defaulted
                    //without a known back end dimension type, just send the value back.        
                    if (tm1Type == "numeric")
                    {
                        if (oValue.GetType() == typeof(bool))
                            return (bool)oValue ? 1 : 0;
                        return ParseNumericOrThrow(oValue.ToString());
                    }
                    else
                        return oValue.ToString();
            }            
        }

        /// <summary>
        /// Comparison is case-insensitive through ToLower. Only null, empty text and the listed
        /// false words give false; the listed true words and any unrecognised text, such as
        /// "maybe", give true.
        /// </summary>
        private static bool StringToBooleanDefault(string strValue)
        {
            bool boolValue = false;

            if (String.IsNullOrEmpty(strValue))
                return false;

            //if element value is 0 or false or 1 or true, cany determine true/false value using bool.TryParse
            switch (strValue.ToLower())
            {
                case "false":
                case "0":
                case "null":
                case "undefined":
                case "f":
                case "n":
                case "no":
                    break;
                case "true":
                case "t":                    
                case "y":
                case "yes":
                case "1":
                    boolValue = true;
                    break;
                default:
                    boolValue = true;
                    break;

            }
            return boolValue;
        }

        /// <summary>
        /// Only here is tm1Type compared case-insensitively; "String" still selects the word rules.
        /// Any other type reads the text as a number, so "2" is true, while "0", "-1" and "abc" are
        /// false.
        /// </summary>
        public static bool StringToBoolean(string strValue, string tm1Type, string format)
        { 
            bool boolValue = false;

            //we could simply do a reverse lookup of the value from the format string to determine
            //if the value is valid.
            if (tm1Type.ToLower() == "string")
                boolValue = StringToBooleanDefault(strValue);
            else
            {
                double outputValue;

                if (Double.TryParse(strValue, out outputValue))
                    boolValue = outputValue > 0;
            }

            return boolValue;
        }


        /// <summary>
        /// strValue is the raw cell text, and mappingDataType chooses the numeric, boolean, date or
        /// other branch. Readback returns typed values or display text; with writebackMode set, the
        /// result is shaped for a column of type tm1Type. Each branch wraps its failures in one
        /// exception that names the value and columnName.
        /// </summary>
        public static Object GetFormattedValue(string strValue, string mappingDataType, string tm1Type, string outputFormat, string outputFormatType,
                    string writebackFormat, string writebackFormatType, string columnName, bool writebackMode = false)            
        {  
            #region default settings
            // An empty mapping type or tm1Type becomes "string". Later tests of tm1Type are exact,
            // so only lower-case "string" and "numeric" select those paths.
            if (String.IsNullOrEmpty(mappingDataType))
                mappingDataType = "string";
            if (String.IsNullOrEmpty(tm1Type))
                tm1Type = "string";
            if (null == mappingDataType)
                mappingDataType = "";
            // The null format settings become empty so the ToLower calls below cannot throw.
            if (null == outputFormat)
                outputFormat = "";
            if (null == outputFormatType)
                outputFormatType = "";
            if (null == writebackFormat)
                writebackFormat = "";
            if (null == writebackFormatType)
                writebackFormatType = "";
            #endregion

            switch (mappingDataType.ToLower())
            {
                #region numeric types
                // Readback returns the computed double. Writeback passes that double on, so with a
                // "bool" writeback format type and a string column, "3" becomes the format's true
                // text.
                case "numeric":
                    try
                    {
                        double outNumeric = ParseNumericOrThrow(strValue);

                        //6.1.1 add_on, if you have defined the output as a string on a numeric dimension.,convert the output value.
                        //the cell is aware of what type of dimension its writing to, so it can determine what to do with the 
                        //data type of the value.
                        if (writebackMode)
                            return ConvertToWritebackValue(outNumeric, tm1Type, writebackFormatType, writebackFormat); //outNumeric
                        else
                            return outNumeric;
                    }
                    catch(Exception exNumeric)
                    {
                        // The inner message is appended, so a bad numeric value reports both the
                        // column and the text that could not be converted.
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "] to numeric type. " + exNumeric.Message);
                    }
                #endregion numeric types                                        

                #region boolean types
                // In readback, a numeric column reads numeric text as above zero for true, and a
                // string column uses the word rules. Writeback splits on whether the text is
                // exactly a bool literal.
                case "boolean":
                case "bool":
                    bool booloutput = false;
                    try
                    {
                        #region writeback conversion
                        if (writebackMode)
                        {
                            bool outBoolean = false;
                            // Only "true" or "false" text reaches the bool path; other text goes
                            // to ConvertToWritebackValue as a string and is mapped through the
                            // format there.
                            if (Boolean.TryParse(strValue, out outBoolean))
                            {
                                booloutput = outBoolean;
                                return ConvertToWritebackValue(booloutput, tm1Type, writebackFormatType, writebackFormat);
                            }
                            else
                            {                             
                                // With no writeback format type, the default branch of
                                // ConvertToWritebackValue returns the text for a string column but
                                // throws through ParseNumericOrThrow for a numeric one, so "yes"
                                // cannot be written to a numeric column this way.
                                return ConvertToWritebackValue(strValue, tm1Type, writebackFormatType, writebackFormat);
                            }                            
                        }
                        #endregion writeback conversion
                        #region readback names
                        else
                        { 
                            //so if the backend column is a numeric type then do the followit.
                            if (tm1Type == "numeric")
                            {
                                double val;
                                // Text that is not a number gives false rather than an error, so
                                // "abc" reads back as false.
                                if (Double.TryParse(strValue, out val))
                                    return val > 0;
                                else
                                    return booloutput;
                            }                            
                            else
                            { 
                                return StringToBooleanDefault(strValue);                                
                            }
                        }
                        #endregion readback.

                    }
                    catch(Exception exBoolean)
                    {
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "] to boolean type. " + exBoolean.Message);                        
                    }
                    #endregion boolean types

                #region datetime types
                // In writeback, a numeric column with no writeback format type and text that
                // parses as a date gets its OA double directly. Every other case goes through
                // ConvertToWritebackValue, whose default branch keeps the text for string columns
                // and computes it as a number otherwise.
                case "date":
                case "datetime":
                    try
                    {
                        #region writeback conversion
                        if(writebackMode)
                        {
                            DateTime wbDate;
                            if (String.IsNullOrEmpty(writebackFormatType) && tm1Type == "numeric" && DateTime.TryParse(strValue, out wbDate))
                                return wbDate.ToOADate();
                            return ConvertToWritebackValue(strValue, tm1Type, writebackFormatType, writebackFormat);
                        }
                        #endregion writeback conversion
                        #region readback data entities
                        else
                        { 
                            //if the column is string, process based on string or OA_DateFormat.
                             if(tm1Type == "string")
                             { 
                                DateTime sDate;
                                // Readback from a string column returns a DateTime object, not
                                // text, and throws when the text does not parse as a date.
                                if(DateTime.TryParse(strValue, out sDate))
                                    return sDate;
                                else
                                    throw new Exception("Invalid date value [" + strValue + "]");
                             }
                             else
                             { 
                                double oDate;
                                // A numeric column holds an OA date, so numeric text becomes the
                                // matching DateTime, with any fraction read as the time of day.
                                if(Double.TryParse(strValue, out oDate))
                                    return DateTime.FromOADate(oDate);
                                else
                                    throw new Exception("Invalid OA date value [" + strValue + "]");                                 
                             }
                        }
                        #endregion readback data entities
                    }
                    catch(Exception exDate)
                    {
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "] to date type. " + exDate.Message);
                    }                    
                #endregion datetime types
                // Any other mapping type is decided first by outputFormatType. Boolean and date
                // format types return from the inner switch; all other values fall through to the
                // writeback handling further down.
                default:
                    try
                    {
                        object returnValue = "";
                       
                        switch (outputFormatType.ToLower())
                        {
                            case "bool":
                            case "boolean":
                            case "boolcustom":
                                // The value is read by tm1Type rules. A readback of "1" from a
                                // numeric column with the format "On,Off" therefore yields "On",
                                // while writeback yields the writeback format text or 1 or 0.
                                bool value = StringToBoolean(strValue, tm1Type, outputFormat);
                                if (writebackMode)
                                {
                                    if (tm1Type == "string")
                                        return FormatBoolean(writebackFormat, value);                                        
                                    else                                    
                                        return value ? 1 : 0;                                        
                                }
                                else
                                    return FormatBoolean(outputFormat, value);                                
                            case "date":
                            case "datetime":
                            case "datecustom":                                
                                // Writeback requires date text even for a numeric column: "45000"
                                // fails DateTime.TryParse and throws here instead of being taken
                                // as an OA date.
                                if (writebackMode)
                                {
                                    DateTime outDate;
                                    //if its already a date, convert and send.
                                    if (DateTime.TryParse(strValue, out outDate))
                                    {           
                                        //if the underlying column is a string, send in a string as well.
                                        if(tm1Type == "string")
                                        {
                                            if (!String.IsNullOrEmpty(writebackFormat))
                                                return outDate.ToString(writebackFormat) ;
                                            else
                                                return outDate.ToString();
                                        }
                                        else                                       
                                            return outDate.ToOADate();
                                    }
                                    else
                                        throw new Exception("Invalid date value [" + strValue + "]");
                                }
                                else
                                {
                                    // Both readback paths return text, unlike the date mapping
                                    // type, which returns a DateTime object.
                                    if (tm1Type == "string")
                                    {
                                        //if its string convert it to DateTime as per the input
                                        DateTime date;
                                        if (DateTime.TryParse(strValue, out date))
                                        {
                                            //if the output I have defined is a string, then convert that to the string representation.
                                            if (!String.IsNullOrEmpty(outputFormat))
                                                return date.ToString(outputFormat);
                                            else
                                                return date.ToString();
                                        }
                                        else
                                            throw new Exception("Invalid date value [" + strValue + "]");
                                    }
                                    else
                                    {
                                        //the data in tm1 is in OADate format. However, the client might choose to manually specify the
                                        //the format of the date through the format string. In this case, write back the
                                        //date in the format specified.
                                        double outDate;
                                        if (Double.TryParse(strValue, out outDate))
                                        {
                                            DateTime oaDate = DateTime.FromOADate(outDate);
                                            if (!String.IsNullOrEmpty(outputFormat))
                                                return oaDate.ToString(outputFormat);
                                            else
                                                return oaDate.ToString();
                                        }
                                        else
                                            throw new Exception("Invalid OA date value [" + strValue + "]");
                                    }
                                }
                        }

                        #region default match of individual format types
                        
                        // Reached only when outputFormatType is in neither the boolean nor the
                        // date family.
                        if (writebackMode)
                        {
                            if (!String.IsNullOrEmpty(writebackFormatType))
                            {
                                // The writeback format type decides how the text is parsed before
                                // ConvertToWritebackValue shapes it.
                                switch (writebackFormatType.ToLower())
                                {
                                    case "bool":
                                    case "boolean":
                                    case "boolcustom":
                                        {
                                            double outNumValue;
                                            // Number text is tried before bool literals, so "2"
                                            // goes on as the double 2.0 and ends up true, because
                                            // it is above zero.
                                            if (Double.TryParse(strValue, out outNumValue))
                                                return ConvertToWritebackValue(outNumValue, tm1Type, writebackFormatType, writebackFormat);

                                            bool outValue;
                                            if (Boolean.TryParse(strValue, out outValue))
                                                return ConvertToWritebackValue(outValue, tm1Type, writebackFormatType, writebackFormat);

                                            //the actual original value posted was a string
                                            throw new Exception("Unable to convert value [" + strValue + "] to boolean type.");
                                        }
                                    case "date":
                                    case "datetime":
                                    case "datecustom":
                                        {
                                            double outNumValue;
                                            // Number text is taken as an OA date first; only text
                                            // that is not a number is parsed as a date string.
                                            if (Double.TryParse(strValue, out outNumValue))
                                                return ConvertToWritebackValue(DateTime.FromOADate(outNumValue), tm1Type, writebackFormatType, writebackFormat); //parsed already
                                            DateTime outDate;
                                            if (DateTime.TryParse(strValue, out outDate))
                                                return ConvertToWritebackValue(outDate, tm1Type, writebackFormatType, writebackFormat);

                                            throw new Exception("Unable to convert value [" + strValue + "] to date type.");
                                        }
                                    // With an unrecognised writeback format type, a string column
                                    // keeps the text, while any other column gets the computed
                                    // number, so "2+3" is written as 5.
                                    default:
                                        {
                                            //for the default send the string as is being returned back from the unformatted value
                                            //of the target
                                            if (tm1Type == "string")
                                                returnValue = strValue;
                                            else
                                                return ParseNumericOrThrow(strValue); //throws exception
                                            break;
                                        }

                                }
                            }
                            else
                            {
                                //no format type specified, any further interpretations are manual.
                                //for non supported families, just send the damn data back as it was.
                                if (tm1Type == "string")
                                    returnValue = strValue;
                                else
                                    return ParseNumericOrThrow(strValue); //throws exception if not castable
                            }
                        }
                        else
                            returnValue = strValue;

                        // Returns the unchanged text for every readback here and for writeback to
                        // string columns on the paths that only set returnValue.
                        return returnValue;                        
                       #endregion 
                    }
                    catch(Exception exNonDimFormatted)
                    {
                        // The error for this branch names the column but no target type, because
                        // the failing conversion may be numeric, boolean or date.
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "]. " + exNonDimFormatted.Message);                        
                    }                    
            }

        }
    }
}
