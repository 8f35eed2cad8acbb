/*
 * Lists the files directly inside a folder named by the k45 request parameter and answers with
 * each file's name, full path and size. The folder is looked up first as a physical path and,
 * failing that, as a URL or virtual path mapped through the current request. A folder that is
 * found is normalised and must pass AllowDirectoryPathCheck in mode "D" before it is listed. Each
 * answer goes through GetEncryptStringCommon with the request's secureMode and secureKey, then
 * through GetResponseString.
 */
using System;
using System.Collections;
using System.IO;

using Com.Obtarix.KUpload.Util;
using Com.Obtarix.Util;

namespace Com.Obtarix.KUpload.Common
{
    /// <summary>
    /// 다운로드 폴더 하위 파일 정보 요청 처리 클래스
    /// </summary>
    public class GetFileInfoInFolder : CommonUtils
    {
        // 변수: HTTP Context 클래스
        private System.Web.HttpContext hcContext;

        // 변수: 로그 실행 핸들러(대리자)
        /// <summary>
        /// 로그 실행 핸들러(대리자)
        /// </summary>
        private LoggerEventDelegate eLoggerEvent;

        // 변수: 다운로드 폴더 하위 파일 정보 조회를 위한 환경설정 멤버 변수
        private SettingVo settingVo;

        // 변수: 파라매터 해시테이블
        /// <summary>
        /// 파라매터 해시테이블
        /// </summary>
        private Hashtable htParameter;

        /// <summary>
        /// GetFileInfoInFolder 생성자
        /// </summary>
        /// <param name="pContext">HTTP Context 클래스</param>
        /// <param name="pLoggerEvent">로그 실행 핸들러(대리자)</param>
        /// <param name="pSettingVo">GetFileInfoInFolder 설정을 위한 환경설정 객체</param>
        /// <param name="pParameter">파라매터 해시테이블</param>
        public GetFileInfoInFolder(System.Web.HttpContext pContext, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            // Keeps the given references for Run; nothing is validated here.
            this.hcContext = pContext;
            this.eLoggerEvent = pLoggerEvent;
            this.settingVo = pSettingVo;
            this.htParameter = pParameter;
        }

        /// <summary>
        /// 다운로드 폴더 하위 파일 정보 실행
        /// </summary>
        public void Run()
        {
            // An empty or missing k45 skips everything below and is answered with code 030.
            String strDbFolderPath = (String) htParameter["k45"];

            if (!VeltetecUtils.GetNullOrEmpty(strDbFolderPath))
            {
                Boolean bIsSearchFolder = false;

                LogExec(eLoggerEvent, settingVo, "INFO", "strFolderPath : " + strDbFolderPath);
                // First try: k45 is taken as a physical directory path on the server.
                if (Directory.Exists(strDbFolderPath))
                {
                    bIsSearchFolder = true;
                }
                if (!bIsSearchFolder)
                {
                    LogExec(eLoggerEvent, settingVo, "INFO", "Not found file of physicalpath on server");
                }

                if (!bIsSearchFolder)
                {
                    int iArr = -1;

                    LogExec(eLoggerEvent, settingVo, "INFO", "virtualpath Check start");
                    strDbFolderPath = strDbFolderPath.Replace("http://", "");
                    strDbFolderPath = strDbFolderPath.Replace("https://", "");

                    iArr = strDbFolderPath.IndexOf("/");
                    if (iArr > -1)
                    {
                        strDbFolderPath = strDbFolderPath.Substring(iArr);
                    }

                    // MapPath throws on paths it can't map; the empty result then fails the
                    // existence check below, so the folder counts as not found.
                    try
                    {
                        strDbFolderPath = hcContext.Request.MapPath(strDbFolderPath);
                    }
                    catch
                    {
                        strDbFolderPath = "";
                    }

                    LogExec(eLoggerEvent, settingVo, "INFO", "strFolderPath(Final) : " + strDbFolderPath);

                    if (!VeltetecUtils.GetNullOrEmpty(strDbFolderPath) && Directory.Exists(strDbFolderPath))
                    {
                        bIsSearchFolder = true;
                    }

                    if (!bIsSearchFolder)
                    {
                        LogExec(eLoggerEvent, settingVo, "INFO", "Not found folder of virtualpath on server");
                    }
                }

                String strAllowResult = null;
                if (bIsSearchFolder)
                {
                    // GetFullPath resolves segments such as "." and "..", and the check receives
                    // the path with exactly one trailing separator, so "C:\data" and "C:\data\"
                    // are checked the same way.
                    strDbFolderPath = Path.GetFullPath(strDbFolderPath);

                    // 다운로드 허용 디렉토리 체크
                    strAllowResult = AllowDirectoryPathCheck(eLoggerEvent, settingVo, strDbFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, "D");
                }

                // Not found is reported first, with code 031; otherwise a non-empty result from
                // the directory check is sent back as the failure message itself.
                if (!bIsSearchFolder)
                {
                    hcContext.Response.Clear();
                    hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("031|Folder path does not exist", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
                }
                else if (!VeltetecUtils.GetNullOrEmpty(strAllowResult))
                {
                    hcContext.Response.Clear();
                    hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon(strAllowResult, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
                }
                else
                {
                    // 해당 폴더 하위의 파일들 정보 조회
                    String[] strFiles = Directory.GetFiles(strDbFolderPath);

                    // Each entry is the file name, strVertical, the full path, strVertical and the
                    // byte length, and entries are joined with strFormfeed. A 10-byte a.txt in
                    // C:\d gives a.txt, strVertical, C:\d\a.txt, strVertical, 10. An empty folder
                    // yields an empty list that is still answered as [OK].
                    String strSearchFileList = "";
                    foreach (String strFile in strFiles)
                    {
                        if (strSearchFileList != "")
                        {
                            strSearchFileList += StaticVariables.strFormfeed.ToString();
                        }

                        strSearchFileList += VeltetecUtils.GetFileNameByPath(strFile) + StaticVariables.strVertical.ToString()
                                              + strFile + StaticVariables.strVertical.ToString()
                                              + new FileInfo(strFile).Length.ToString();
                    }

                    hcContext.Response.Clear();
                    hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[OK]" + GetEncryptStringCommon(strSearchFileList, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
                }
            }
            else
            {
                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("030|Wrong folder path", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
            }
        }


    }
}
