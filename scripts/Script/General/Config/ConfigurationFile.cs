/*
 * Reads a line-based text configuration into a dictionary keyed by parameter name. Read must run
 * before GetValueForParameter, which returns null for unknown names. Each line is trimmed and
 * skipped if blank or starting with '*'. Anything after "##" is cut off, the name is split from
 * the values on "::", and the values are split on "||". Project variables are then substituted
 * into each value. Subclasses only provide constructors. The equality operators defer to Equals,
 * and the bool conversion tests for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Script.General.Project;
using UnityEngine;
using UnityEngine.Serialization;
using WebSocketSharp;

namespace Script.General.Config
{
    public class ConfigurationFile
    {   
		protected const string TAG_AND_VALUE_SEPARATOR = "::";
		protected const string VALUES_SEPARATOR = "||";
		protected const string COMMENTS_SEPARATOR = "##";
        
		/// <summary>
		/// Holds a line's zero-based position in the file and its parsed values.
		/// </summary>
		protected struct LineInformationStruct
        {
            public int LineNumber;
            public List<string> LineParameters;
        }
        
        protected IDictionary<string, LineInformationStruct> Parameters = new Dictionary<string, LineInformationStruct>();
		protected FileInfo CurrentFile;
        
        protected ConfigurationFile(string path) : this(new FileInfo(path))
        {
            
        }

        protected ConfigurationFile(FileInfo currentFile)
        {
	        this.CurrentFile = currentFile;
        }
		
		public virtual void Read()
        {
            try
            {
                using (StreamReader parametersReader = CurrentFile.OpenText())
                {
                    // Each Read replaces the dictionary, so rereading drops all earlier entries.
                    Parameters = new Dictionary<string, LineInformationStruct>();
					
					string lineString;
                    LineInformationStruct currentLine = new LineInformationStruct();
                    currentLine.LineParameters = new List<string>();
					
                    int currentLineNumber = 0;

                    while ((lineString = parametersReader.ReadLine()) != null)
                    {
                        lineString = lineString.Trim();

                        if (lineString.IsNullOrEmpty() || lineString.StartsWith("*"))
                        {
                            // Skipped lines still advance the counter, so stored line numbers
                            // match positions in the file.
                            currentLineNumber++;
                            continue;
                        }
                        
						// Check if comment on line
						var lineToCheckForComment = Regex.Split(lineString, COMMENTS_SEPARATOR)[0].Trim();
						
						// Example: "Port :: 8080||8081 ## note" becomes the name "Port" and the
						// text "8080||8081". Only the part after the first "::" is used.
						var currentLineArray = Regex.Split(lineToCheckForComment, TAG_AND_VALUE_SEPARATOR);

						string currenParameterName = currentLineArray[0].Trim();
						
						// If there is at least one variable
						if(currentLineArray.Length>1) {
							currentLine.LineParameters = ParseValueAroundSeparator(currentLineArray[1], VALUES_SEPARATOR);							
						}

						// Check if project variables have been set
						for (int i = 0; i < currentLine.LineParameters.Count; i++)
						{
							// The parsed values are replaced in place with their project-variable
							// substitutions.
							currentLine.LineParameters[i] = ProjectReader.ReplaceProjectVariable(currentLine.LineParameters[i], true);
						}
						
						
						
                        // Store information
						currentLine.LineNumber = currentLineNumber;
						// When a name appears twice, the first entry wins and later ones are only
						// logged.
						if (!Parameters.TryAdd(currenParameterName, currentLine))
						{
							Debug.LogError("Couldn't add items for " + currenParameterName);
						}
						
                        currentLineNumber++;
                    }
                }
            }
            catch (Exception readerException)
            {
                // Read failures, such as a missing file, are logged and not thrown. The dictionary
                // may be left partly filled.
                Debug.LogError("Exception while reading "+CurrentFile?.FullName);
                Debug.LogError(readerException.ToString());
            }
        }

        protected virtual List<string> ParseValueAroundSeparator(string value, string separator)
        {
	        value = value.Trim();
	        if (string.IsNullOrEmpty(value))
	        {
		        // An empty value after "::" yields an empty list, not null.
		        return new List<string>();
	        }
	        
	        // Splitting values + add to lineInfo
	        return value.Split(separator, StringSplitOptions.None).ToList();
        }
		
		public virtual List<string> GetValueForParameter(string parameterName)
        {
	        if(!Parameters.ContainsKey(parameterName)) return null;
	        
	        return Parameters[parameterName].LineParameters;
		}
        
        public static bool operator ==(ConfigurationFile class1, ConfigurationFile class2)
        {
            // Casting to object avoids calling this operator again when checking for null.
            if ((object)class1 == null)
                return ((object)class2 == null);
			
            return class1.Equals(class2);
        }

        public static bool operator !=(ConfigurationFile class1, ConfigurationFile class2)
        {
            return !(class1 == class2);
        }

        /// <summary>
        /// Allows a configuration to be tested directly, as in if (config).
        /// </summary>
        public static implicit operator bool(ConfigurationFile class1)
        {
            return class1 != null;
        }
    }
}
