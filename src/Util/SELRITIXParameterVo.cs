/*
 * Holds debug and logging settings as a serializable object. Each private field starts with a
 * default and has a Get/Set pair that reads or overwrites it, with no validation and no link
 * between fields.
 */
using System;

namespace Com.Obtarix.KUpload.Util
{
    /// <summary>
    /// Marking the class serializable lets its private fields, including any defaults no setter has
    /// replaced, be serialized with it.
    /// </summary>
    [Serializable]
    public class SELRITIXParameterVo
    {
        private bool bIsDebugMode = false;
        public bool GetIsDebugMode()
        {
            return bIsDebugMode;
        }
        public void SetIsDebugMode(bool pIsDebugMode)
        {
            this.bIsDebugMode = pIsDebugMode;
        }

        private string strLogType = "C";
        public string GetLogType()
        {
            return strLogType;
        }
        /// <summary>
        /// Stores the value exactly as given, so a null or unrecognised code is not rejected here.
        /// </summary>
        public void SetLogType(string pLogType)
        {
            this.strLogType = pLogType;
        }

        /// <summary>
        /// Stays DEBUG until SetLogLevel replaces it with any string.
        /// </summary>
        private string strLogLevel = "DEBUG";
        public string GetLogLevel()
        {
            return strLogLevel;
        }
        public void SetLogLevel(string pLogLevel)
        {
            this.strLogLevel = pLogLevel;
        }

        private string strLogFilePath = "";
        public string GetLogFilePath()
        {
            return strLogFilePath;
        }
        public void SetLogFilePath(string pLogFilePath)
        {
            this.strLogFilePath = pLogFilePath;
        }

        private string strLogConfigPath = "";
        public string GetLogConfigPath()
        {
            return strLogConfigPath;
        }
        public void SetLogConfigPath(string pLogConfigPath)
        {
            this.strLogConfigPath = pLogConfigPath;
        }
    }
    /* END Class */
}
