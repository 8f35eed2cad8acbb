/**
 * OS에 종속되는 Setting Value Object
 *
 * 이 클래스는 OS 환경에 종속적인 설정 값들을 처리하기 위한 Value Object Class 입니다.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;

using Com.Obtarix.Util;
namespace Com.Obtarix.KUpload.Util
    {
    /// <summary>
    /// Keeps runtime, path, logging, viewer, file-rule and cloud settings in private fields behind
    /// Get/Set method pairs. Most setters store the argument as given. SetPhysicalPath,
    /// SetFileNameRule, SetFileNameRuleEx, SetNetworkCredentials, both SetDebugMode overloads and
    /// SetCloudInfo instead check, reshape or act on their input. Fields without an initializer
    /// start at null, zero or false, and their getters return those values until the matching
    /// setter runs.
    /// </summary>
    [Serializable]
    public class SettingVo
        {
        ///////////////////////////////
        // OS생성자에서 접근하는 값들

        private bool bIsDebugMode = false;
        /// <summary>
        /// Stays null until SetNetworkCredentials gets a user ID that VeltetecUtils.GetNullOrEmpty
        /// does not flag. GetImpersonator hands out this same instance.
        /// </summary>
        private Impersonator impersonator;
        /// <summary>
        /// Both Hashtables are kept by reference. A caller that changes a table after passing it in
        /// changes what later readers of this object see.
        /// </summary>
        private Hashtable     htCustomObject = null;
        private Hashtable     htAddHttpHeader = null;
        /// <summary>
        /// These string arrays are also kept by reference and stay null until their setters run.
        /// Nothing here copies, sorts or checks their entries.
        /// </summary>
        private string[]      arrFileBlackWordList = null;
        private string[]      arrAllowExtensionSpecialSymbol = null;
        private string[]    arrAllowUploadDirectoryPath = null;
        private string[]    arrAllowDownloadDirectoryPath = null;
        /// <summary>
        /// Null until SetFileNameRule runs. After any call it holds exactly "GUID" or
        /// "REALFILENAME".
        /// </summary>
        private string      strFileNameRule;
        /// <summary>
        /// Null until SetFileNameRuleEx runs. After any call it holds one of "", "_", "#" or "i".
        /// </summary>
        private string      strFileNameRuleEx;

        /// <summary>
        /// Written only by SetUploadCheckFileExtension, together with arrFileExtensionListUpload,
        /// so the number and the list always come from the same call.
        /// </summary>
        private int         iAllowOrLimitUpload = 0;
        private string[]    arrFileExtensionListUpload;

        /// <summary>
        /// Written only by SetDownloadCheckFileExtension, paired with arrFileExtensionListDownload
        /// in the same way as the upload pair.
        /// </summary>
        private int         iAllowOrLimitDownload = 0;
        private string[]    arrFileExtensionListDownload;

        private bool bZipFailFileAllow = false;
        private bool bUseViewerImageClickEvent = false;
        private bool bUseFilePathSemicolon = false;
        /// <summary>
        /// Both Regex objects come from outside. This class only stores and returns them and never
        /// builds or runs them.
        /// </summary>
        private Regex checkFilePathRegex;
        private Regex checkFileExtensionRegex;
        private string[] arrAllowExternalDownloadUrl;
        private string[] arrNotAllowGarbageCleanDirectoryPath;
        private bool bUseShareValue = false;
        /// <summary>
        /// Unlike the other feature flags in this group, this one starts as true.
        /// </summary>
        private bool bUseHighCompressionRatio = true;
        private bool bUseForceRequestValidation = false;
        private bool bUseFailChunkFileReWrite = false;

        // cloud 사용
        private bool bCloudUse = false;
        /// <summary>
        /// SetCloudInfo can raise these two flags, and nothing in this class lowers them again.
        /// </summary>
        private bool bCloudDisableOverwrite = false;
        private bool bCloudUseContentType = false;

        ///////////////////////////////
        // OS LISTENER에서 접근하는 값들
        private string strRuntimes = "agent";
        /// <summary>
        /// The listener path fields start as empty strings rather than null, so a getter called
        /// before its setter returns "".
        /// </summary>
        private string strTempPath = String.Empty;
        private string strVirtualPath  = String.Empty;
        /// <summary>
        /// Once set through SetPhysicalPath, this path has one trailing slash or backslash removed.
        /// </summary>
        private string strPhysicalPath = String.Empty;
        private string strConfigPhysicalPath = String.Empty;
        private string strConfigPhysicalFullPath = String.Empty;
        /// <summary>
        /// The default of 2 applies until SetGarbageCleanDay overrides it.
        /// </summary>
        private int    iGarbageCleanDay = 2;

        ///////////////////////////////
        // 환경설정에서 접근하는 값들
        private string     strLogType = "C";        // C: Custom, L:log4net
        /// <summary>
        /// Only the SetDebugMode overload that takes a SELRITIXParameterVo changes this level. The
        /// three-argument overload leaves it at "DEBUG" or at the last value read from that
        /// overload.
        /// </summary>
        private string     strLogLevel = "DEBUG";
        /// <summary>
        /// Written by both SetDebugMode overloads before any directory or log4net work happens.
        /// </summary>
        private string     strLogFilePath = String.Empty;

        private string     strDownloadRootPath = String.Empty;

        /// <summary>
        /// The viewer asset defaults are relative paths beginning with "../". Each has its own
        /// setter that replaces the default without any check.
        /// </summary>
        private string     strViewerJsPath = "../js/raonkupload.viewer.js";
        private string     strPhotoViewerJsPath = "../js/raonkupload.photoviewer.min.js";
        private string     strPhotoViewerCssPath = "../css/raonkupload.photoviewer.min.css";
        private string     strViewerBase64JsPath = "../js/raonkupload.base64.js";
        private string     strViewerCssPath = "../css/raonkupload.viewer.min.css";
        private string     strViewerLoadingImagePath = "../images/loading.gif";
        private string     strViewerBrokenImagePath = "../images/broken.png";
        private string     strLogAddText = String.Empty;
        /// <summary>
        /// Empty by default. SetZipFilePassword stores whatever string it receives.
        /// </summary>
        private string     strZipFilePassword = String.Empty;

        /// <summary>
        /// Both storage choices start as "session", and their setters accept any string.
        /// </summary>
        private string     strDownloadStatusSave = "session";
        private string     strHashValueSave = "session";

        /// <summary>
        /// Starts as true, unlike most of the bool settings above it.
        /// </summary>
        private bool	   bExternalFileBasicCookieSetting = true;

        // agent
        private bool   bUseExternalDownload = true;
        /// <summary>
        /// Both agent flags start as true, so these features are on until a setter turns them off.
        /// </summary>
        private bool   bUseGarbageClean = true;
        // Cloud
        private string     strCloudType = String.Empty;
        /// <summary>
        /// The cloud strings start empty. SetCloudInfo overwrites the first seven from its table
        /// even when a key is missing, which leaves null in that field.
        /// </summary>
        private string     strCloudAuthMethod = String.Empty;
        private string     strCloudAuthHeader = String.Empty;
        private string     strCloudAccessKeyId = String.Empty;
        private string     strCloudSecretKey = String.Empty;
        private string     strCloudEndPoint = String.Empty;
        private string     strCloudBucket = String.Empty;
        /// <summary>
        /// Replaced only when SetCloudInfo finds a value for it, so otherwise it keeps "" or an
        /// earlier value.
        /// </summary>
        private string     strCloudS3Acl = String.Empty;
        // Openstack cloud
        private string     strCloudSessionToken = "";
        /// <summary>
        /// The Openstack fields start as "" and are replaced only when SetCloudInfo's table carries
        /// a value for them.
        /// </summary>
        private string     strCloudProjectName = "";
        private string     strCloudDomainId = "";
        //  SWork Auth Key
        private string     strSWorkAuthKey = String.Empty;
        // OpenFolderApp Auth Key
        private string     strOpenFolderApp = String.Empty;
        /**
         *
         * 런타임 값 설정
         *
         * @param pRuntimes로 설정값을 가져옴
         */
        public void SetRuntimes(String pRuntimes)
            {
            // Stored as given. There is no check against a list of runtime names.
            strRuntimes = pRuntimes;
            }



        /**
         *
         * 런타임 값 조회
         *
         * @return 런타임 값 SERVLET/AGENT/ASP/PHP
         */
        public String GetRuntimes()
            {
            return strRuntimes;
            }

        public void SetTempPath(String pTempPath)
            {
            strTempPath = pTempPath;
            }

        public String GetTempPath()
            {
            return strTempPath;
            }

        public void SetVirtualPath(String pVirtualPath)
            {
            strVirtualPath = pVirtualPath;
            }


        public String GetVirtualPath()
            {
            return strVirtualPath;
            }

        public void SetPhysicalPath(String pPhysicalPath)
            {
            // The argument is stored first so that the trailing-separator check below reads the
            // new value.
            strPhysicalPath = pPhysicalPath;
            // Comparing the last index of "\\" or "/" with the final index asks whether the path
            // ends in a separator. The Length > 0 guard lets an empty string pass through
            // unchanged.
            if (strPhysicalPath.Length > 0 && (strPhysicalPath.LastIndexOf("\\") == strPhysicalPath.Length - 1 || strPhysicalPath.LastIndexOf("/") == strPhysicalPath.Length - 1))
                {
                // Removes exactly one character. For example, C:\site\ becomes C:\site and
                // /var/www/ becomes /var/www, while a path ending in two backslashes keeps one.
                strPhysicalPath = strPhysicalPath.Substring(0, strPhysicalPath.Length - 1);
                }
            }

        public String GetPhysicalPath()
            {
            return strPhysicalPath;
            }

        public void SetConfigPhysicalPath(String pConfigPhysicalPath)
            {
            strConfigPhysicalPath = pConfigPhysicalPath;
            }

        public String GetConfigPhysicalPath()
            {
            return strConfigPhysicalPath;
            }


        public void SetConfigPhysicalFullPath(String pConfigPhysicalFullPath)
            {
            strConfigPhysicalFullPath = pConfigPhysicalFullPath;
            }

        public String GetConfigPhysicalFullPath()
            {
            return strConfigPhysicalFullPath;
            }

        public void SetGarbageCleanDay(int pGarbageCleanDay)
            {
            // There is no range check, so zero or negative day counts are stored as they are.
            iGarbageCleanDay = pGarbageCleanDay;
            }

        public int GetGarbageCleanDay()
            {
            return iGarbageCleanDay;
            }

		/**
		 *
		 * 로그 출력 설정
		 *
		 * @param  pIsDebugMode true/false
		 */
        public void SetDebugMode(bool pIsDebugMode, string pLogType, string pLogFilePath)
            {
            // The three settings are stored before any file system work. Log type and path
            // therefore stay recorded even when the log4net branch later turns debug mode off.
            bIsDebugMode = pIsDebugMode;
            strLogType = pLogType;
            strLogFilePath = pLogFilePath;
            //custom
            if (pLogType == "C")
                {
                // Custom logging needs the folder to exist. CreateDirectory also creates missing
                // parent folders, and this runs whether or not debug mode is on.
                if (!Directory.Exists(pLogFilePath))
                    {
                    Directory.CreateDirectory(pLogFilePath);
                    }
                }
            //log4net
            else if (pLogType == "L")
                {

                // A null path skips log4net setup entirely and leaves debug mode as passed in.
                if (pLogFilePath != null)
                    {
                    string pConfigFile = string.Empty;
                    // The argument may name the config file itself or a folder. For example,
                    // D:\logs, if it is not an existing file, becomes D:\logs\Log4Net.xml.
                    if (File.Exists(pLogFilePath))
                        {
                        pConfigFile = pLogFilePath;
                        }
                    else
                        {
                        pConfigFile = Path.Combine(pLogFilePath, "Log4Net.xml");
                        }

                    // When no config file exists at the resolved location, the else branch forces
                    // debug mode off.
                    if (File.Exists(pConfigFile))
                        {
                        try
                            {
                            // log4net is reached by reflection through its assembly-qualified type
                            // name, so no compile-time reference is needed. If the type cannot be
                            // found, GetType returns null and setup is skipped with debug mode
                            // unchanged.
                            Type objType = Type.GetType("log4net.Config.XmlConfigurator, log4net");
                            if (objType != null)
                                {
                                // Selects the Configure overload that takes a single FileInfo.
                                // Invoke with a null target calls it as a static method.
                                MethodInfo method = objType.GetMethod("Configure", new Type[] { typeof(System.IO.FileInfo) });
                                if (method != null)
                                    {
                                    method.Invoke(null, new object[] { new System.IO.FileInfo(pConfigFile) });
                                    }
                                }
                            }
                        catch
                            {
                            // DLL을 설정해 주세요
                            bIsDebugMode = false;
                            }
                        }
                    else
                        {
                        // 파일을 설정하세요
                        bIsDebugMode = false;
                        }
                    }


                }
            }
        /**
         *
         * 로그 출력 설정 XML
         *
         * @param  parameterVo XML LOG 정보
         */
        public void SetDebugMode(SELRITIXParameterVo parameterVo)
            {
            // Unlike the three-argument overload, this one also takes the log level. It reads the
            // log4net config location from GetLogConfigPath rather than from the log file path.
            bIsDebugMode = parameterVo.GetIsDebugMode();
            strLogType = parameterVo.GetLogType();
            strLogLevel = parameterVo.GetLogLevel();
            strLogFilePath = parameterVo.GetLogFilePath();
            //custom
            if (strLogType == "C")
                {
                // Same folder creation as the other overload. It happens before debug mode matters
                // and uses the path just read from the parameter object.
                if (!Directory.Exists(strLogFilePath))
                    {
                    Directory.CreateDirectory(strLogFilePath);
                    }
                }
            //log4net
            else if (strLogType == "L")
                {
                // This outer try also covers the path handling, so an exception from Path.Combine
                // or File.Exists likewise ends with debug mode off.
                try
                    {
                    String pConfigFile = parameterVo.GetLogConfigPath();
                    // A non-empty value that is not an existing file is treated as a folder, and
                    // Log4Net.xml is appended. A null or empty value reaches File.Exists
                    // unchanged, which reports false, so debug mode is turned off.
                    if (!String.IsNullOrEmpty(pConfigFile) && !File.Exists(pConfigFile))
                        {
                        pConfigFile = Path.Combine(pConfigFile, "Log4Net.xml");
                        }
                    
                    if (File.Exists(pConfigFile))
                        {
                        try
                            {

                            // Same reflective lookup as the other overload: a missing type leaves
                            // debug mode as read from the parameter object, and a failing
                            // Configure call turns it off.
                            Type objType = Type.GetType("log4net.Config.XmlConfigurator, log4net");
                            if (objType != null)
                                {
                                MethodInfo method = objType.GetMethod("Configure", new Type[] { typeof(System.IO.FileInfo) });
                                if (method != null)
                                    {
                                    method.Invoke(null, new object[] { new System.IO.FileInfo(pConfigFile) });
                                    }
                                }

                            }
                        catch
                            {
                            // DLL을 설정해 주세요
                            bIsDebugMode = false;
                            }
                        }
                    else
                        {
                        // 파일을 설정하세요
                        bIsDebugMode = false;
                        }
                    }
                catch
                    {
                    // 파일을 설정하세요
                    bIsDebugMode = false;
                    }

                }


            }        /**
         *
         * 로그 출력 설정을 조회
         *
         * @return 로그 출력 여부
         */
        public bool GetIsDebugMode()
            {
            // Reflects any downgrade SetDebugMode made after a missing file or a failed log4net
            // setup, so it can be false even when the caller asked for true.
            return bIsDebugMode;
            }


        /**
         *
         * 로그 타입을 조회
         *
         * @param String pLogType
         *  C : Custom
         *  L : Log4Net
         */
        public String GetLogType()
            {
            return strLogType;
            }


        public String GetLogLevel()
            {
            return strLogLevel;
            }


        /**
         *
         * 로그 파일 경로 설정 정보
         *
         * @param String pLogFilePath
         */
        public String GetLogFilePath()
            {
            return strLogFilePath;
            }


        /**
         *
         * 다운로드 루트 경로 값 설정
         *
         * @param  pDownloadRootPath 루트 경로
         */
        public void SetDownloadRootPath(String pDownloadRootPath)
            {
            // Stored as given, with no trailing-separator trimming like SetPhysicalPath applies.
            strDownloadRootPath = pDownloadRootPath;
            }



        /**
         *
         * 다운로드 루트 경로 값 조회
         *
         * @return 다운로드 루트 경로
         */
        public String GetDownloadRootPath()
            {
            return strDownloadRootPath;
            }

        /**
         *
         * 인증 정보 값 설정
         *
         * @param pUserID
         * @param pUserPassword
         * @param pDomain
         */
        public void SetNetworkCredentials(String pUserID, String pUserPassword, String pDomain)
            {
            // Credentials are built only when VeltetecUtils.GetNullOrEmpty does not flag the user
            // ID. Otherwise any impersonator from an earlier call stays in place.
            if (!VeltetecUtils.GetNullOrEmpty(pUserID))
                {
                // Only an exactly empty domain falls back to the local machine name. A null domain
                // is passed on as null.
                if (pDomain == "")
                    {
                    pDomain = Environment.MachineName;
                    }
                // The Impersonator constructor receives user, domain, password in that order,
                // which differs from this method's user, password, domain parameter order.
                impersonator = new Impersonator(pUserID, pDomain, pUserPassword);
                }
            }

        /**
         *
         * 인증 정보 값 조회
         *
         * @return 인증 정보 값
         */
        public Impersonator GetImpersonator()
            {
            // Returns null when no usable user ID has reached SetNetworkCredentials.
            return impersonator;
            }


        /**
         *
         * 뷰어 js 파일 경로 설정
         *
         * @param pViewerJsPath
         */
        public void SetViewerJsPath(String pViewerJsPath)
            {
            strViewerJsPath = pViewerJsPath;
            }

        public void SetPhotoViewerJsPath(String pPhotoViewerJsPath)
            {
            strPhotoViewerJsPath = pPhotoViewerJsPath;
            }

        public void SetPhotoViewerCssPath(String pPhotoViewerCssPath)
            {
            strPhotoViewerCssPath = pPhotoViewerCssPath;
            }



        /**
         *
         * 뷰어 js 파일 경로 조회
         *
         * @return 뷰어 js 파일 경로
         */
        public String GetViewerJsPath()
            {
            return strViewerJsPath;
            }

        public String GetPhotoViewerJsPath()
            {
            return strPhotoViewerJsPath;
            }

        public String GetPhotoViewerCssPath()
            {
            return strPhotoViewerCssPath;
            }


        /**
         *
         * 뷰어 js 파일 경로 설정
         *
         * @param pViewerBase64JsPath
         */
        public void SetViewerBase64JsPath(String pViewerBase64JsPath)
            {
            strViewerBase64JsPath = pViewerBase64JsPath;
            }

        /**
         *
         * 뷰어 js 파일 경로 조회
         *
         * @return 뷰어 js 파일 경로
         */
        public String GetViewerBase64JsPath()
            {
            return strViewerBase64JsPath;
            }


        /**
         *
         * 뷰어 css 파일 경로 설정
         *
         * @param pViewerCssPath
         */
        public void SetViewerCssPath(String pViewerCssPath)
            {
            strViewerCssPath = pViewerCssPath;
            }

        /**
         *
         * 뷰어 css 파일 경로 조회
         *
         * @return 뷰어 css 파일 경로
         */
        public String GetViewerCssPath()
            {
            return strViewerCssPath;
            }



        /**
         *
         * 뷰어 로딩이미지 경로 설정
         *
         * @param pViewerLoadingImagePath
         */
        public void SetViewerLoadingImagePath(String pViewerLoadingImagePath)
            {
            strViewerLoadingImagePath = pViewerLoadingImagePath;
            }

        /**
         *
         * 뷰어 로딩이미지 경로 조회
         *
         * @return 뷰어 로딩이미지 경로
         */
        public String GetViewerLoadingImagePath()
            {
            return strViewerLoadingImagePath;
            }



        /**
         *
         * 뷰어 이미지 로딩 실패시 이미지 경로 설정
         *
         * @param pViewerBrokenImagePath
         */
        public void SetViewerBrokenImagePath(String pViewerBrokenImagePath)
            {
            strViewerBrokenImagePath = pViewerBrokenImagePath;
            }

        /**
         *
         * 뷰어 이미지 로딩 실패시 이미지 경로 조회
         *
         * @return
         */
        public String GetViewerBrokenImagePath()
            {
            return strViewerBrokenImagePath;
            }



        /**
         *
         * 로그텍스트 설정
         *
         * @param pLogAddText
         */
        public void SetLogAddText(String pLogAddText)
            {
            strLogAddText = pLogAddText;
            }

        /**
         *
         * 로그텍스트 조회
         *
         * @return 로그텍스트
         */
        public String GetLogAddText()
            {
            return strLogAddText;
            }




        /**
         *
         * 사용자 환경 설정
         *
         * @param pCustomObject
         */
        public void SetCustomObject(Hashtable pCustomObject)
            {
            // Keeps the caller's Hashtable itself, so later changes to it by the caller show
            // through GetCustomObject.
            htCustomObject = pCustomObject;
            }

        /**
         *
         * 사용자 환경 설정 조회
         *
         * @return 사용자 환경
         */
        public Hashtable GetCustomObject()
            {
            return htCustomObject;
            }


        /**
         *
         * 압축 파일 패스워드
         *
         * @param pZipFilePassword
         */
        public void SetZipFilePassword(String pZipFilePassword)
            {
            strZipFilePassword = pZipFilePassword;
            }

        /**
         *
         * 압축 파일 패스워드
         *
         * @return 압축 파일 패스워드
         */
        public String GetZipFilePassword()
            {
            return strZipFilePassword;
            }


        /// <summary>
        /// Accepts any string. The field starts as "session", and nothing here restricts it to a
        /// set of values.
        /// </summary>
        public void SetDownloadStatusSave(String pDownloadStatusSave)
            {
            strDownloadStatusSave = pDownloadStatusSave;
            }

        public String GetDownloadStatusSave()
            {
            return strDownloadStatusSave;
            }

        public void SetHashValueSave(String pHashValueSave)
            {
            strHashValueSave = pHashValueSave;
            }

        public String GetHashValueSave()
            {
            return strHashValueSave;
            }


        /**
         *
         * Http Header 정보를 설정한다
         *
         * @param pAddHttpHeader
         */
        public void SetAddHttpHeader(Hashtable pAddHttpHeader)
            {
            // Keeps the caller's Hashtable reference, so its entries are whatever the caller
            // leaves in it.
            htAddHttpHeader = pAddHttpHeader;
            }

        /**
         *
         * Http Header 정보를 반환한다
         *
         * @return htAddHttpHeader
         */
        public Hashtable GetAddHttpHeader()
            {
            return htAddHttpHeader;
            }


        /**
         *
         * 파일명 Black List 를 설정한다
         *
         * @param pFileBlackWordList
         */
        public void SetFileBlackWordList(String[] pFileBlackWordList)
            {
            // Keeps the caller's array as is, including null, without trimming or deduplicating
            // entries.
            arrFileBlackWordList = pFileBlackWordList;
            }


        /**
         *
         * 파일명 Black List 를 반환한다
         *
         * @return arrFileBlackWordList
         */
        public String[] GetFileBlackWordList()
            {
            return arrFileBlackWordList;
            }


        /**
         *
         * 확장자에 허용할 특수기호 리스트 등록
         *
         * @param pAllowExtensionSpecialSymbol
         */
        public void SetAllowExtensionSpecialSymbol(String[] pAllowExtensionSpecialSymbol)
            {
            arrAllowExtensionSpecialSymbol = pAllowExtensionSpecialSymbol;
            }


        /**
         *
         * 확장자에 허용할 특수기호 리스트 반환
         *
         * @return arrAllowExtensionSpecialSymbol
         */
        public String[] GetAllowExtensionSpecialSymbol()
            {
            return arrAllowExtensionSpecialSymbol;
            }


        /**
         *
         * 지정된 디렉토리만 업로드 허용  설정
         *
         * @param pAllowUploadDirectoryPath
         */
        public void SetAllowUploadDirectoryPath(String[] pAllowUploadDirectoryPath)
            {
            // Null until set. This class only stores the list and does not compare any path
            // against it.
            arrAllowUploadDirectoryPath = pAllowUploadDirectoryPath;
            }


        /**
         *
         * 지정된 디렉토리만 업로드 허용  반환
         *
         * @return arrAllowUploadDirectoryPath
         */
        public String[] GetAllowUploadDirectoryPath()
            {
            return arrAllowUploadDirectoryPath;
            }


        /**
         *
         * 지정된 디렉토리만 다운로드 허용 설정
         *
         * @param pAllowDownloadDirectoryPath
         */
        public void SetAllowDownloadDirectoryPath(String[] pAllowDownloadDirectoryPath)
            {
            arrAllowDownloadDirectoryPath = pAllowDownloadDirectoryPath;
            }


        /**
         *
         * 지정된 디렉토리만 다운로드 허용 반환
         *
         * @return arrAllowDownloadDirectoryPath
         */
        public String[] GetAllowDownloadDirectoryPath()
            {
            return arrAllowDownloadDirectoryPath;
            }


        /**
         *
         * 등록할 파일명 규칙 설정
         *
         * @param pFileNameRule
         */
        public void SetFileNameRule(String pFileNameRule)
            {
            // Matching is exact and case-sensitive. Any other value, such as "guid", an empty
            // string or null, falls back to "GUID".
            if (pFileNameRule == "GUID" || pFileNameRule == "REALFILENAME")
                {
                strFileNameRule = pFileNameRule;
                }
            else
                {
                strFileNameRule = "GUID";
                }
            }


        /**
         *
         * 설정된 파일명 규칙 반환
         *
         * @return strFileNameRule
         */
        public String GetFileNameRule()
            {
            return strFileNameRule;
            }

        public void SetFileNameRuleEx(String pFileNameRuleEx)
            {
            // The accepted values are the empty string, "_", "#" and "i". Anything else, null
            // included, becomes "_"; for example, "-" is stored as "_".
            if (pFileNameRuleEx == "" ||
                pFileNameRuleEx == "_" ||
                pFileNameRuleEx == "#" ||
                pFileNameRuleEx == "i"
                )
                {
                strFileNameRuleEx = pFileNameRuleEx;
                }
            else
                {
                strFileNameRuleEx = "_";
                }
            }

        public String GetFileNameRuleEx()
            {
            return strFileNameRuleEx;
            }





        /**
         *
         * 업로드되는 확장자 검증 설정
         *
         * @param pAllowOrLimit
         * @param pFileExtensionList
         */
        public void SetUploadCheckFileExtension(int pAllowOrLimit, String[] pFileExtensionList)
            {
            // Both values are assigned in one call. The list reference is kept as given and may be
            // null.
            iAllowOrLimitUpload = pAllowOrLimit;
            arrFileExtensionListUpload = pFileExtensionList;
            }


        /**
         *
         * 업로드되는 확장자 검증 허용 값 반환
         *
         * @return (int) AllowOrLimit
         */
        public int GetAllowOrLimitUpload()
            {
            return iAllowOrLimitUpload;
            }


        /**
         *
         * 업로드되는 확장자 검증 리스트 반환
         *
         * @return arrFileExtensionListUpload
         */
        public String[] GetFileExtensionListUpload()
            {
            return arrFileExtensionListUpload;
            }


        /**
         *
         * 다운로드되는 확장자 검증 설정
         *
         * @param pAllowOrLimit
         * @param pFileExtensionList
         */
        public void SetDownloadCheckFileExtension(int pAllowOrLimit, String[] pFileExtensionList)
            {
            // Mirrors the upload pair: the number and the list are replaced together, and the list
            // reference is kept as given.
            iAllowOrLimitDownload = pAllowOrLimit;
            arrFileExtensionListDownload = pFileExtensionList;
            }


        /**
         *
         * 다운로드되는 확장자 검증 허용 값 반환
         *
         * @return pAllowOrLimit
         */
        public int GetAllowOrLimitDownload()
            {
            return iAllowOrLimitDownload;
            }


        /**
         *
         * 다운로드되는 확장자 검증 리스트 반환
         *
         * @return arrFileExtensionListDownload
         */
        public String[] GetFileExtensionListDownload()
            {
            return arrFileExtensionListDownload;
            }

        /// <summary>
        /// Overrides the default of true.
        /// </summary>
        public void SetExternalFileBasicCookieSetting(bool pExternalFileBasicCookieSetting)
            {
            bExternalFileBasicCookieSetting = pExternalFileBasicCookieSetting;
            }



        public bool GetExternalFileBasicCookieSetting()
            {
            return bExternalFileBasicCookieSetting;
            }


        public void SetZipFailFileAllow(bool pZipFailFileAllow)
            {
            bZipFailFileAllow = pZipFailFileAllow;
            }
        public bool GetZipFailFileAllow()
            {
            return bZipFailFileAllow;
            }


        public void SetUseViewerImageClickEvent(bool pUseViewerImageClickEvent)
            {
            bUseViewerImageClickEvent = pUseViewerImageClickEvent;
            }

        public bool GetUseViewerImageClickEvent()
            {
            return bUseViewerImageClickEvent;
            }

        public void SetUseFilePathSemicolon(bool pUseFilePathSemicolon)
            {
            bUseFilePathSemicolon = pUseFilePathSemicolon;
            }

        public bool GetUseFilePathSemicolon()
            {
            return bUseFilePathSemicolon;
            }


        /// <summary>
        /// Stored without compiling or testing it against any input. Null is accepted and returned
        /// as is.
        /// </summary>
        public void SetCheckFilePathRegex(Regex pCheckFilePathRegex)
            {
            checkFilePathRegex = pCheckFilePathRegex;
            }

        public Regex GetCheckFilePathRegex()
            {
            return checkFilePathRegex;
            }


        public void SetCheckFileExtensionRegex(Regex pCheckFileExtensionRegex)
            {
            checkFileExtensionRegex = pCheckFileExtensionRegex;
            }

        public Regex GetCheckFileExtensionRegex()
            {
            return checkFileExtensionRegex;
            }


        public void SetUseExternalDownload(bool pUseExternalDownload)
            {
            bUseExternalDownload = pUseExternalDownload;
            }

        public bool GetUseExternalDownload()
            {
            return bUseExternalDownload;
            }

        /// <summary>
        /// Keeps the caller's array reference. This class does not check the entries as URLs.
        /// </summary>
        public void SetAllowExternalDownloadUrl(String[] pAllowExternalDownloadUrl)
            {
            arrAllowExternalDownloadUrl = pAllowExternalDownloadUrl;
            }


        public String[] GetAllowExternalDownloadUrl()
            {
            return arrAllowExternalDownloadUrl;
            }

        /// <summary>
        /// Keeps the caller's array reference, with null allowed. No path normalization is done
        /// here.
        /// </summary>
        public void SetNotAllowGarbageCleanDirectoryPath(String[] pNotAllowGarbageCleanDirectoryPath)
            {
            arrNotAllowGarbageCleanDirectoryPath = pNotAllowGarbageCleanDirectoryPath;
            }



        public String[] GetNotAllowGarbageCleanDirectoryPath()
            {
            return arrNotAllowGarbageCleanDirectoryPath;
            }


        /// <summary>
        /// Overrides the default of true set on the field.
        /// </summary>
        public void SetUseGarbageClean(bool pUseGarbageClean)
            {
            bUseGarbageClean = pUseGarbageClean;
            }

        public bool GetUseGarbageClean()
            {
            return bUseGarbageClean;
            }


        public void SetUseShareValue(bool pbUseShareValue)
            {
            bUseShareValue = pbUseShareValue;
            }

        public bool GetUseShareValue()
            {
            return bUseShareValue;
            }


        /// <summary>
        /// Overrides the default of true set on the field.
        /// </summary>
        public void SetUseHighCompressionRatio(bool pbUseHighCompressionRatio)
            {
            bUseHighCompressionRatio = pbUseHighCompressionRatio;
            }

        public bool GetUseHighCompressionRatio()
            {
            return bUseHighCompressionRatio;
            }


        public void SetUseForceRequestValidation(bool pUseForceRequestValidation)
            {
            bUseForceRequestValidation = pUseForceRequestValidation;
            }

        public bool GetUseForceRequestValidation()
            {
            return bUseForceRequestValidation;
            }


        public void SetUseFailChunkFileReWrite(bool pUseFailChunkFileReWrite)
            {
            bUseFailChunkFileReWrite = pUseFailChunkFileReWrite;
            }

        public bool GetUseFailChunkFileReWrite()
            {
            return bUseFailChunkFileReWrite;
            }
        /// <summary>
        /// Cloud 설정을 저장
        /// </summary>
        /// <param name="pCloudInfo">Hashtable for cloud</param>
        public void SetCloudInfo(Hashtable pCloudInfo)
            {
            // Any call marks cloud use as on, whatever the table holds, and nothing in this class
            // turns it back off.
            bCloudUse = true;
            // A missing key yields null from the Hashtable, and the String cast keeps it null, so
            // these seven fields are overwritten with null. A stored value of another type throws
            // InvalidCastException.
            strCloudType = (String)pCloudInfo["CloudType"];
            strCloudAuthMethod = (String)pCloudInfo["CloudAuthMethod"];
            strCloudAuthHeader = (String)pCloudInfo["CloudAuthHeader"];
            strCloudAccessKeyId = (String)pCloudInfo["CloudAccessKeyId"];
            strCloudSecretKey = (String)pCloudInfo["CloudSecretKey"];
            strCloudEndPoint = (String)pCloudInfo["CloudEndPoint"];
            strCloudBucket = (String)pCloudInfo["CloudBucket"];
            // The ACL is replaced only when VeltetecUtils.GetNullOrEmpty does not flag the entry,
            // so otherwise it keeps its earlier value.
            if (!VeltetecUtils.GetNullOrEmpty((String)pCloudInfo["CloudS3Acl"]))
                {
                strCloudS3Acl = (String)pCloudInfo["CloudS3Acl"];
                }
            // Both the "CloudDisableOverwirte" and "CloudDisableOverwrite" keys are checked, and
            // either one holding true raises the same flag. The entry must be a boxed bool,
            // because the cast throws on a string such as "true".
            if (!VeltetecUtils.GetNullOrEmpty(pCloudInfo["CloudDisableOverwirte"])
                && (bool)pCloudInfo["CloudDisableOverwirte"] == true
                )
                {
                bCloudDisableOverwrite = true;
                }
            if (!VeltetecUtils.GetNullOrEmpty(pCloudInfo["CloudDisableOverwrite"])
                && (bool)pCloudInfo["CloudDisableOverwrite"] == true
                )
                {
                bCloudDisableOverwrite = true;
                }
            // These flags are only ever set to true. A false value or a missing key leaves the
            // current setting, so a later call cannot clear a flag raised earlier.
            if (!VeltetecUtils.GetNullOrEmpty(pCloudInfo["CloudUseContentType"])
                && (bool)pCloudInfo["CloudUseContentType"] == true
                )
                {
                bCloudUseContentType = true;
                }

            // sWork 용
            if (!VeltetecUtils.GetNullOrEmpty(pCloudInfo["CloudSessionToken"]))
                {
                // The three Openstack values keep their prior value, "" at first, when
                // VeltetecUtils.GetNullOrEmpty flags the entry.
                strCloudSessionToken = (String)pCloudInfo["CloudSessionToken"];
                }
            if (!VeltetecUtils.GetNullOrEmpty(pCloudInfo["CloudProjectName"]))
                {
                strCloudProjectName = (String)pCloudInfo["CloudProjectName"];
                }
            if (!VeltetecUtils.GetNullOrEmpty(pCloudInfo["CloudDomainId"]))
                {
                strCloudDomainId = (String)pCloudInfo["CloudDomainId"];
                }
            }


        /// <summary>
        /// True only after SetCloudInfo has been called at least once.
        /// </summary>
        public bool GetCloudUse()
            {
            return bCloudUse;
            }

        public string GetCloudType()
            {
            return strCloudType;
            }

        public string GetCloudAuthMethod()
            {
            return strCloudAuthMethod;
            }


        public string GetCloudAuthHeader()
            {
            return strCloudAuthHeader;
            }


        public string GetCloudAccessKeyId()
            {
            return strCloudAccessKeyId;
            }

        public string GetCloudSecretKey()
            {
            return strCloudSecretKey;
            }


        public string GetCloudEndPoint()
            {
            return strCloudEndPoint;
            }


        public string GetCloudBucket()
            {
            return strCloudBucket;
            }

        public string GetCloudS3Acl()
            {
            return strCloudS3Acl;
            }

        /// <summary>
        /// Both spellings return the same field, matching the two keys SetCloudInfo accepts.
        /// </summary>
        public bool GetCloudDisableOverwirte()
            {
            return bCloudDisableOverwrite;
            }
        public bool GetCloudDisableOverwrite()
            {
            return bCloudDisableOverwrite;
            }

        public bool GetCloudUseContentType()
            {
            return bCloudUseContentType;
            }

        /// <summary>
        /// Returns "" until SetCloudInfo supplies a value, unlike the seven always-overwritten
        /// cloud fields, which can become null.
        /// </summary>
        public string GetCloudSessionToken()
            {
            return strCloudSessionToken;
            }
        public string GetCloudProjectName()
            {
            return strCloudProjectName;
            }

        public string GetCloudDomainId()
            {
            return strCloudDomainId;
            }
        public string GetSWorkAuthKey()
            {
            return strSWorkAuthKey;
            }
        /// <summary>
        /// The SWork key is set through its own setter, not through SetCloudInfo, and starts as an
        /// empty string.
        /// </summary>
        public void SetSWorkAuthKey(string pSWorkAuthKey)
            {
            strSWorkAuthKey = pSWorkAuthKey;
            }


        public string GetOpenFolderApp()
            {
            return strOpenFolderApp;
            }
        public void SetOpenFolderApp(string pOpenFolderApp)
            {
            // Stored as given, and the default is an empty string.
            strOpenFolderApp = pOpenFolderApp;
            }

        }
    }
