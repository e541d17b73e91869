/*
 * Pairs a method's parameters with incoming values. It keeps a list of named Parameter entries and
 * a parallel WebParams array of the values to pass. Entries come either from plain names, with
 * values passed through unchanged, or from reflected ParameterInfo, with values converted to each
 * declared type. Setting MethodParams marks the list dirty, and the next read of MethodParams or
 * WebParams rebuilds both from the stored input; setting WebParams replaces the array and clears
 * the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Data;

using System.ComponentModel;
using System.Reflection;

namespace RenneNia
{
    [Serializable]
    public class Parameter
    {
        [XmlAttribute]
        public string ParamName { get; set; }
        [XmlAttribute]
        public object ParamValue { get; set; }
        [XmlAttribute]
        public string ParamType { get; set; }
        [XmlAttribute]
        public string WebMethod { get; set; }
    }

    [Serializable]
    public class ParameterList : List<Parameter>
    {
        /// <summary>
        /// Set by the MethodParams setter and cleared by every rebuild and by the WebParams setter.
        /// </summary>
        private bool _dirty = false;

        public ParameterInfo[] MethodParams
        {
            get
            {
                // The MethodParams setter marks the list dirty and the next get rebuilds it; each
                // rebuild replaces the existing Parameter entries.
                if (_dirty)
                    ProcessParameterInfos();
                return _methodParams;
            }
            set
            {
                _methodParams = value;
                _dirty = true;
            }
        }

        public object[] WebParams
        {
            get
            {
                if (_dirty)
                {
                    // Names take precedence: if any names were given, a dirty rebuild uses them
                    // even after new MethodParams were set.
                    if (_paramNames != null && _paramNames.Length > 0)
                        ProcessParameterNames();
                    else
                        ProcessParameterInfos();
                }
                return _webParams;
            }
            set
            {
                _webParams = value;
                _dirty = false;
            }
        }

        private string[] _paramNames;
        private ParameterInfo[] _methodParams;
        /// <summary>
        /// The raw input values; only the two-argument constructors set this field, and every
        /// rebuild reads it.
        /// </summary>
        private object[] _webInput;
        private object[] _webParams;

        public ParameterList()
        {
        }

        public ParameterList(string[] paramNames, object[] webParams)
        {           
            _paramNames = paramNames;
            _webInput = webParams;
            ProcessParameterNames();
        }


        public ParameterList(ParameterInfo[] methodParams, object[] webParams)
        {
            _methodParams = methodParams;
            _webInput = webParams;
            ProcessParameterInfos();
        }
        
        private void ProcessParameterInfos()
        {
            _dirty = false;
            this.Clear();

            _webParams = new object[_methodParams.Length];
            for (int i = 0; i < _methodParams.Length; i++)
            {
                Parameter param = new Parameter();

                param.ParamName = _methodParams[i].Name;
                param.ParamType = _methodParams[i].ParameterType.ToString();

                param.ParamValue = null;
                // Missing trailing inputs become null, and extra inputs are ignored.
                if (i < _webInput.Length) param.ParamValue = _webInput[i];

                // DefaultValue is DBNull when the parameter declares no default, so only a real
                // default fills the gap.
                if (param.ParamValue == null && !(_methodParams[i].DefaultValue is DBNull)) param.ParamValue = _methodParams[i].DefaultValue;
              

                // A value that is still null is passed as an empty string, whatever the declared
                // type.
                if (param.ParamValue == null) _webParams[i] = "";
                else
                {
                    // A value whose type name contains "stream" is read to the end and passed on
                    // as a new UTF-8 MemoryStream; the source stream is consumed, and the
                    // Parameter entry keeps the original object. Any other value goes through
                    // Convert.ChangeType to the declared type, which throws for text like "abc"
                    // converted to int.
                    if (param.ParamValue.GetType().Name.ToLower().Contains("stream"))
                    { 
                        
                        StreamReader reader = new StreamReader((Stream)param.ParamValue) ;
                        
                        string fixedStringValue = reader.ReadToEnd();
                        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(fixedStringValue));
                        _webParams[i] = stream;
                       
                    }
                    else
                        _webParams[i] = Convert.ChangeType(param.ParamValue, _methodParams[i].ParameterType);
                    
                }

                this.Add(param);
            }        
        }
        private void ProcessParameterNames()
        {
            _dirty = false;
            this.Clear();

            _webParams = new object[_paramNames.Length];
            for (int i = 0; i < _paramNames.Length; i++)
            {
                Parameter param = new Parameter();

                param.ParamName = _paramNames[i];
                // Name-based entries are always typed "string", and their values pass through
                // unconverted.
                param.ParamType = "string";

                param.ParamValue = null;
                if (i < _webInput.Length) param.ParamValue = _webInput[i];

                if (param.ParamValue == null)  _webParams[i] = "";
                else
                    _webParams[i] = param.ParamValue;
                this.Add(param);
            }
        }
        /// <summary>
        /// Returns the first entry whose name matches ignoring case, or null if none does; a null
        /// name throws.
        /// </summary>
        public Parameter FindParameter(string paramName)
        {
            var name = paramName.ToLower();

            return this.Find(p => p.ParamName != null && p.ParamName.ToLower() == name);
        }
        /// <summary>
        /// Matches after running both names through TextUtils.CleanName and lower-casing them;
        /// returns the first match or null.
        /// </summary>
        public Parameter FindCleanParameter(string paramName)
        {
           var cleanName = TextUtils.CleanName(paramName).ToLower();

            return this.Find(p => TextUtils.CleanName(p.ParamName).ToLower() == cleanName);
        }

    }
}
