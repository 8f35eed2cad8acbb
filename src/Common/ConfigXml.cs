/*
 * Answers a request for a configuration XML file by finding it on disk and writing its whole text
 * back, framed as <SELRITIX>[OK]...</SELRITIX> or as [FAIL] with a code|message pair. The
 * constructor only stores its inputs, and Run does all the work in one pass. The file comes from
 * the settings' full config path when one is set, and otherwise from the configured folder plus
 * the k14 parameter. Every payload goes through GetEncryptStringCommon with mode "1" and the
 * request's secureKey.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

using Com.Obtarix.KUpload.Util;
using Com.Obtarix.Util;

namespace Com.Obtarix.KUpload.Common
{
    /// <summary>
    /// Config XML 설정 관련 요청 처리 클래스
    /// </summary>
    public class ConfigXml : CommonUtils
    {
        // 변수: HTTP Context 클래스
        private System.Web.HttpContext hcContext;

        // 변수: 로그 실행 핸들러(대리자)
        /// <summary>
        /// 로그 실행 핸들러(대리자)
        /// </summary>
        private LoggerEventDelegate eLoggerEvent;

        // 변수: ConfigXml 설정을 위한 환경설정 멤버 변수
        private SettingVo settingVo;

        // 변수: 파라매터 해시테이블
        /// <summary>
        /// 파라매터 해시테이블
        /// </summary>
        private Hashtable htParameter;

        /// <summary>
        /// ConfigXml 생성자
        /// </summary>
        /// <param name="pContext">HTTP Context 클래스</param>
        /// <param name="pLoggerEvent">로그 실행 핸들러(대리자)</param>
        /// <param name="pSettingVo">ConfigXml 설정을 위한 환경설정 객체</param>
        /// <param name="pParameter">파라매터 해시테이블</param>
        public ConfigXml(System.Web.HttpContext pContext, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            // Stores the references as given, without checks; a null settings object or parameter
            // table only fails later, when Run dereferences it.
            this.hcContext = pContext;
            this.eLoggerEvent = pLoggerEvent;
            this.settingVo = pSettingVo;
            this.htParameter = pParameter;
        }

        /// <summary>
        /// Config XML 실행
        /// </summary>
        // 업데이트일 : 2018/02/12
        public void Run()
        {
            string strContent = string.Empty;

            String strConfigPhysicalPath = settingVo.GetConfigPhysicalPath();
            String strConfigFileName = (String) htParameter["k14"];
            String strConfigXmlFullPath = settingVo.GetConfigPhysicalFullPath();

            String strFilePath = string.Empty;

            // When GetNullOrEmpty reports no full config path, the path is built from the folder
            // and the k14 name; otherwise the configured full path is used as it stands and k14 is
            // ignored.
            if (VeltetecUtils.GetNullOrEmpty(strConfigXmlFullPath))
            {
                LogExec(eLoggerEvent, settingVo, "INFO", "ConfigFIleName - " + strConfigFileName);

                // Both the folder and the requested name are required on this branch; if either is
                // missing, the request ends with code 003 before any file is touched.
                if (String.IsNullOrEmpty(strConfigPhysicalPath) || String.IsNullOrEmpty(strConfigFileName))
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Config physical path is null or empty - ConfigPhysicalPath : " + strConfigPhysicalPath + ", ConfigFileName : " + strConfigFileName);

                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("003|Config physical path is null or empty", "1", (String)htParameter["secureKey"]) + "</SELRITIX>");

                    return;
                }

                // The pattern matches each of backslash, slash, colon, asterisk, question mark,
                // double quote, less-than, greater-than and pipe, and every match is removed, so
                // "sub/app.xml" becomes "subapp.xml".
                String strFileNameChk = "\\\\|/|:|\\*|\\?|\"|<|>|\\|";
                strConfigFileName = Regex.Replace(strConfigFileName, strFileNameChk, "");

                strFilePath = Path.Combine(strConfigPhysicalPath, strConfigFileName);
            }
            else
            {
                strFilePath = strConfigXmlFullPath;
            }

            LogExec(eLoggerEvent, settingVo, "INFO", "ConfigXmlFullPath - " + strFilePath);

            // Both path sources meet here; a missing file is answered with code 004.
            if (!File.Exists(strFilePath))
            {
                LogExec(eLoggerEvent, settingVo, "ERROR", "The config xml file does not exist in that location - ConfigXmlFullPath + " + strFilePath);

                hcContext.Response.Clear();
                hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("004|The config xml file does not exist in that location", "1", (String)htParameter["secureKey"]) + "</SELRITIX>");
                return;
            }

            // GetTextFileEncoding picks the encoding for this file, and the whole file is read
            // into memory before anything is written.
            strContent = File.ReadAllText(strFilePath, GetTextFileEncoding(hcContext, settingVo, strFilePath, null));

            hcContext.Response.Clear();
            hcContext.Response.Write("<SELRITIX>[OK]" + GetEncryptStringCommon(strContent, "1", (String)htParameter["secureKey"]) + "</SELRITIX>");
        }
    }
}
