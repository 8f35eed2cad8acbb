/*
 * Prepares the server side of a file upload before any data arrives. It checks the request's
 * expiry stamp, and in one runtime mode also the client's user agent. It then picks a temporary
 * folder and settles any earlier attempt for the same upload. Finally it resolves the destination
 * path, lets an optional hook change or reject it, and creates the destination file at its
 * announced size. Run reads all input from the parameter table given to the constructor, and each
 * branch clears the response and writes one tagged, encrypted reply that starts with [OK] or
 * [FAIL].
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Common;

namespace Com.Obtarix.KUpload.Upload
{
    /// <summary>
    /// Handles one prepare request; build it with the current context, the hooks, the settings and
    /// the parsed request parameters, then call Run once.
    /// </summary>
    public class PrepareRequest : CommonUtils
    {
        /// <summary>
        /// Source of the user agent and target of every reply that Run writes.
        /// </summary>
        private HttpContext hcContext;
        /// <summary>
        /// Optional hook run before the file is created; it may move the destination, supply a
        /// custom error, confirm a skip or set a share value.
        /// </summary>
        private BeforeUploadEventDelegate eBeforeUploadEvent;
        /// <summary>
        /// Hook asked whether a recorded, full-sized earlier upload may be resumed; it is invoked
        /// without a null check.
        /// </summary>
        private BeforeResumeUploadEventDelegate eBeforeResumeUploadEvent;
        /// <summary>
        /// Logging callback passed to every CommonUtils.LogExec call.
        /// </summary>
        private LoggerEventDelegate eLoggerEvent;
        /// <summary>
        /// Settings that decide the runtime mode, forced validation, the temp path and share-value
        /// use.
        /// </summary>
        private SettingVo settingVo;
        /// <summary>
        /// Request parameters keyed by short codes; secureMode and secureKey from it encrypt every
        /// reply.
        /// </summary>
        private Hashtable htParameter;

        /// <summary>
        /// Only stores its arguments; all the work happens in Run.
        /// </summary>
        public PrepareRequest(HttpContext pContext, BeforeUploadEventDelegate pBeforeUploadEvent, BeforeResumeUploadEventDelegate pBeforeResumeUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            this.hcContext = pContext;
            this.eBeforeUploadEvent = pBeforeUploadEvent;
            this.eBeforeResumeUploadEvent = pBeforeResumeUploadEvent;
            this.eLoggerEvent = pLoggerEvent;
            this.settingVo = pSettingVo;
            this.htParameter = pParameter;
        }

        /// <summary>
        /// Runs the checks in a fixed order: validation, temp folder choice, cleanup of earlier
        /// state, destination lookup, hook, path and name checks, then file allocation. The first
        /// failure writes a [FAIL] reply and returns. Any exception that escapes, including parse
        /// errors on numeric parameters, ends in the outer catch with code 500.
        /// </summary>
        public void Run()
        {
            try
            {
                // krv carries the request's expiry as a UTC timestamp string; when it is absent,
                // the request passes unless forced validation is on.
                string strRequestValidation = (string)this.htParameter["krv"];

                if (VeltetecUtils.GetNullOrEmpty(strRequestValidation) == false)
                {
                    string strUserAgent = this.hcContext.Request.UserAgent;

                    // In the agent runtime, the user agent must begin with a fixed prefix. IndexOf
                    // must return exactly 0, and ToUpper makes the match case-insensitive.
                    if (this.settingVo.GetRuntimes() == "agent")
                    {
                        if (VeltetecUtils.GetNullOrEmpty(strUserAgent) || strUserAgent.ToUpper().IndexOf("RAONKDEXT5") != 0)
                        {
                            CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation);

                            string strResult = "[FAIL]" + CommonUtils.GetEncryptStringCommon("400|Upload request validation failed", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                            this.hcContext.Response.Clear();
                            this.hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");

                            return;
                        }
                    }

                    // The format yields a 14-digit number from year down to seconds, so comparing
                    // the numbers matches comparing the times.
                    string strNowDate = DateTime.UtcNow.ToString("yyyyMMddHHmmss");

                    // The request is expired once the current UTC stamp is greater than krv; a krv
                    // that is not numeric makes Int64.Parse throw, which leads to the 500 reply.
                    if (Int64.Parse(strRequestValidation) < Int64.Parse(strNowDate))
                    {
                        CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate);

                        string strResult = "[FAIL]" + CommonUtils.GetEncryptStringCommon("401|Upload request validation failed", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");

                        return;
                    }
                } else {
                    // With forced validation on, a request without krv is refused with code 402.
                    if (this.settingVo.GetUseForceRequestValidation() == true)
                    {
                        CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation);

                        string strResult = "[FAIL]" + CommonUtils.GetEncryptStringCommon("402|Upload request validation failed", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");

                        return;
                    }
                }

                char cPathChar = StaticVariables.cPathChar;

                string strTempPath = this.settingVo.GetTempPath();
                string strShareValue = "";
                bool bUseShareValue = this.settingVo.GetUseShareValue();

                // k12 names the temporary folder; it must be a single path segment so that joining
                // it to the temp path stays one level below that path.
                string strTempFolderGuid = (string)this.htParameter["k12"];

                // A bad name throws rather than replying directly, so the outer catch sends the
                // 500 reply.
                if (IsSingleFolderName(strTempFolderGuid) == false)
                {
                    CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Invalid temp folder name - k12 : " + strTempFolderGuid);

                    throw new ArgumentException("Invalid temp folder name");
                }

                // The name as the client sent it; comparing it with the final name at the end
                // tells whether a renamed folder must be reported back.
                string strTempFolderOriginalGuid = strTempFolderGuid;

                string strLogTempDir = strTempPath + cPathChar + strTempFolderGuid + cPathChar;

                // k14 is the client's original file name, k05 the resume flag, k11 the file index,
                // k20 an offset passed on to hooks and k21 a free custom value.
                string strOriginalFileName = (string)this.htParameter["k14"];
                string strResumeFlag = (string)this.htParameter["k05"];
                string strFileIndex = (string)this.htParameter["k11"];
                string strFileOffset = (string)this.htParameter["k20"];
                string strCustomValue = (string)this.htParameter["k21"];

                // A missing k21 becomes empty so the hooks always receive a string.
                if (strCustomValue == null)
                {
                    strCustomValue = "";
                }

                // A request counts as a resume only when k05 is "1" and k11 is "1". Any other
                // request must not reuse an existing folder, so the loop adds a 12-digit
                // zero-padded counter until it finds a free name. For example, with k12 "abc" and
                // the counter at 7, it tries "abc_000000000007".
                if (!(strResumeFlag == "1" && strFileIndex != string.Empty && strFileIndex == "1"))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(strLogTempDir);

                    while (dirInfo.Exists == true)
                    {
                        strTempFolderGuid = strTempFolderOriginalGuid + "_" + StaticVariables.lGuidAdditionNumber.ToString().PadLeft(12, '0');

                        // The counter is static, so it is shared by all requests in the process
                        // and keeps growing.
                        StaticVariables.lGuidAdditionNumber++;

                        strLogTempDir = strTempPath + cPathChar + strTempFolderGuid + cPathChar;

                        dirInfo = new DirectoryInfo(strLogTempDir);
                    }
                }

                // The working temp folder comes from GetTempFolder for the chosen name, with a
                // trailing separator added.
                strLogTempDir = CommonUtils.GetTempFolder(this.settingVo, strTempPath, strTempFolderGuid) + cPathChar;

                // k13 is the announced file size in bytes; the file is created at this length and
                // later checked against it.
                long lFileSize = long.Parse((string)this.htParameter["k13"]);

                // Reads what an earlier prepare recorded for this folder. An empty result means
                // nothing was recorded.
                string strDestFileLocation = CommonUtils.FileLocationInfoReadWrite(this.settingVo, "R", strTempFolderGuid, "");
                // Link info file inside the temp folder; replies that report a success are only
                // sent while it exists.
                string strFileLinkInfo = strLogTempDir + cPathChar + strTempFolderGuid + StaticVariables.strTempSuffix;

                // Set when earlier state was thrown away; the final reply then reports size 0
                // instead of the file's length.
                bool bResumeDelFlag = false;

                if (strDestFileLocation != "")
                {
                    // A record is written as the location, the separator, then the original name,
                    // so only the part before the first separator is the path.
                    if (strDestFileLocation.IndexOf(StaticVariables.strVertical) > -1)
                    {
                        strDestFileLocation = strDestFileLocation.Split(StaticVariables.strVertical)[0];
                    }

                    if (File.Exists(strDestFileLocation) == true)
                    {
                        // The recorded file is kept only for a resume whose size equals k13
                        // exactly; every other case below deletes the file, the link info and the
                        // folder.
                        if (strResumeFlag == "1" && strFileIndex != string.Empty && strFileIndex == "1")
                        {
                            if (lFileSize == new FileInfo(strDestFileLocation).Length)
                            {
                                bool bResult = true;

                                // If the resume hook throws, the exception is swallowed and
                                // bResult stays true, so the resume goes ahead.
                                try
                                {
                                    EventVo eventVo = new EventVo();

                                    eventVo.SetContext(this.hcContext);
                                    eventVo.SetNewFileLocation(strDestFileLocation);
                                    eventVo.SetCustomValue(strCustomValue);
                                    eventVo.SetFileIndex(strFileOffset);
                                    eventVo.SetCustomObject(this.settingVo.GetCustomObject());
                                    eventVo.SetOriginalFileName(strOriginalFileName);
                                    eventVo.SetGuid(strTempFolderGuid);

                                    // The share value is read back from storage only when the
                                    // setting enables it, and otherwise stays empty.
                                    if (bUseShareValue == true)
                                    {
                                        strShareValue = CommonUtils.ShareValueInfoReadWrite(this.settingVo, "R", strTempFolderGuid, "");
                                    }

                                    eventVo.SetShareValue(strShareValue);

                                    this.eBeforeResumeUploadEvent.Invoke(eventVo);

                                    // The hook's answer decides whether the existing file is
                                    // reused.
                                    bResult = eventVo.GetResumeFlag();
                                }
                                catch (Exception)
                                {
                                }

                                // On an accepted resume, the reply returns the existing path, its
                                // current length and "-", and no new file is created.
                                if (bResult == true)
                                {
                                    this.hcContext.Response.Clear();
                                    this.hcContext.Response.Write("<SELRITIX>[OK]" + CommonUtils.GetEncryptStringCommon(strDestFileLocation + StaticVariables.strVertical + new FileInfo(strDestFileLocation).Length.ToString() + StaticVariables.strVertical + "-", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                                    return;
                                }

                                // Directory.Delete without the recursive flag requires the folder
                                // to be empty once the two files are gone; otherwise it throws
                                // into the outer catch.
                                File.Delete(strDestFileLocation);

                                File.Delete(strFileLinkInfo);

                                Directory.Delete(strLogTempDir);

                                bResumeDelFlag = true;
                            }
                            else
                            {
                                File.Delete(strDestFileLocation);

                                File.Delete(strFileLinkInfo);

                                Directory.Delete(strLogTempDir);

                                bResumeDelFlag = true;
                            }
                        }
                        else
                        {
                            File.Delete(strDestFileLocation);

                            File.Delete(strFileLinkInfo);

                            Directory.Delete(strLogTempDir);

                            bResumeDelFlag = true;
                        }
                    }
                    else
                    {
                        File.Delete(strFileLinkInfo);

                        Directory.Delete(strLogTempDir);

                        bResumeDelFlag = true;
                    }
                }
                else
                {
                    // A resume was asked for but nothing was recorded, so the folder is cleared
                    // and the upload starts fresh.
                    if (strResumeFlag == "1" && strFileIndex != string.Empty && strFileIndex == "1")
                    {
                        File.Delete(strFileLinkInfo);

                        Directory.Delete(strLogTempDir);

                        bResumeDelFlag = true;
                    }
                }

                // GetFileLocationInfo returns the destination and a skip flag joined by the
                // separator; a result without the separator makes the index [1] throw.
                strDestFileLocation = CommonUtils.GetFileLocationInfo(this.eLoggerEvent, this.settingVo, htParameter, this.hcContext, true, strTempFolderGuid);
                string strSkipFlag = strDestFileLocation.Split(StaticVariables.strVertical)[1];
                strDestFileLocation = strDestFileLocation.Split(StaticVariables.strVertical)[0];

                if (VeltetecUtils.GetNullOrEmpty(strDestFileLocation) == true)
                {
                    CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "The file location is null or empty - NewFileLocation : " + strDestFileLocation);

                    string strResult = "[FAIL]" + CommonUtils.GetEncryptStringCommon("005|The file location is null or empty", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                    this.hcContext.Response.Clear();
                    this.hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");

                    return;
                }

                // An "error|code|message" result is split on '|', and its code and message are
                // sent back as the failure.
                if (strDestFileLocation.IndexOf("error") == 0)
                {
                    string[] strArrFileLocation = strDestFileLocation.Split('|');

                    CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", strArrFileLocation[2]);

                    string strResult = "[FAIL]" + CommonUtils.GetEncryptStringCommon(strArrFileLocation[1] + "|" + strArrFileLocation[2], (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                    this.hcContext.Response.Clear();
                    this.hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");

                    return;
                }

                CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strNewFileLocation : " + strDestFileLocation);

                /* Call Upload Hook */
                CustomError customError = null;
                // Set by the hook to confirm that an existing file at the destination should be
                // kept.
                bool bSkipFlag = false;

                // The hook is optional; without it, the resolved destination and skip flag are
                // used as they are.
                if (eBeforeUploadEvent != null)
                {
                    string strOldFileLocation = strDestFileLocation;

                    try
                    {
                        EventVo eventVo = new EventVo();

                        eventVo.SetContext(this.hcContext);
                        eventVo.SetNewFileLocation(strDestFileLocation);
                        eventVo.SetCustomValue(strCustomValue);
                        eventVo.SetFileIndex(strFileOffset);
                        eventVo.SetCustomObject(this.settingVo.GetCustomObject());
                        eventVo.SetOriginalFileName(strOriginalFileName);
                        eventVo.SetGuid(strTempFolderGuid);

                        this.eBeforeUploadEvent.Invoke(eventVo);

                        strDestFileLocation = eventVo.GetNewFileLocation();
                        customError = eventVo.GetCustomError();
                        bSkipFlag = eventVo.GetSkipFlag();
                        strShareValue = eventVo.GetShareValue();

                        // The hook's share value is written only when the setting enables it and
                        // the value is not empty.
                        if (bUseShareValue == true && string.IsNullOrEmpty(strShareValue) == false)
                        {
                            CommonUtils.ShareValueInfoReadWrite(this.settingVo, "W", strTempFolderGuid, strShareValue);
                        }
                    }
                    catch (Exception e)
                    {
                        CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "BeforeUploadEvent Exception : " + e.ToString());

                        // Any hook exception is reported with code 100 plus its message, and
                        // nothing is created.
                        string strEventError = "100|BeforeUploadEvent Exception : " + e.Message;

                        strEventError = "[FAIL]" + CommonUtils.GetEncryptStringCommon(strEventError, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>" + strEventError + "</SELRITIX>");

                        return;
                    }

                    // When the hook moved the destination and the skip flag was "1", the file at
                    // the old path is deleted. The new path is then re-resolved, and its skip flag
                    // replaces the old one.
                    if (strOldFileLocation != strDestFileLocation)
                    {
                        if (strSkipFlag == "1")
                        {
                            File.Delete(strOldFileLocation);
                        }

                        strDestFileLocation = CommonUtils.BeforeUploadEventPathChange(this.settingVo, htParameter, strDestFileLocation, true);
                        strSkipFlag = strDestFileLocation.Split(StaticVariables.strVertical)[1];
                        strDestFileLocation = strDestFileLocation.Split(StaticVariables.strVertical)[0];
                    }
                }

                // A file already exists at the destination but the hook did not confirm keeping
                // it, so it is deleted and created again below.
                if (strSkipFlag == "1" && bSkipFlag == false)
                {
                    File.Delete(strDestFileLocation);
                }

                // A custom error from the hook skips all remaining work and becomes the reply at
                // the else branch.
                if (customError == null)
                {
                    // This and the two checks below return an empty string on success, or error
                    // text that is sent back as the failure reply.
                    string strCheckFilePath = CommonUtils.CheckFilePath(this.eLoggerEvent, this.settingVo, strDestFileLocation);

                    /* file location check */
                    if (VeltetecUtils.GetNullOrEmpty(strCheckFilePath) == false)
                    {
                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon(strCheckFilePath, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                        /* end */
                        return;
                    }

                    /* file name ext check */
                    string strFileName = Path.GetFileName(strDestFileLocation);

                    string strCheckFileName = CommonUtils.CheckUploadFileName(this.eLoggerEvent, this.settingVo, strFileName);

                    if (VeltetecUtils.GetNullOrEmpty(strCheckFileName) == false)
                    {
                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon(strCheckFileName, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                        /* end */
                        return;
                    }

                    /* ETC */
                    string strCheckDirectory = CommonUtils.AllowDirectoryPathCheck(this.eLoggerEvent, this.settingVo, strDestFileLocation, "U");

                    if (VeltetecUtils.GetNullOrEmpty(strCheckDirectory) == false)
                    {
                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon(strCheckDirectory, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                        /* end */
                        return;
                    }

                    // Both flags set means the existing file is kept. Its location is recorded and
                    // the reply carries its current length, two "-" fields and the FESKIP marker.
                    if (strSkipFlag == "1" & bSkipFlag == true)
                    {
                        CommonUtils.FileLocationInfoReadWrite(this.settingVo, "W", strTempFolderGuid, strDestFileLocation + StaticVariables.strVertical + strOriginalFileName);

                        if (File.Exists(strFileLinkInfo) == false)
                        {
                            CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Link file does not exist - TempFilePath : " + strFileLinkInfo);

                            this.hcContext.Response.Clear();
                            this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon("013|Link file does not exist", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                            return;
                        }

                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>[OK]" + CommonUtils.GetEncryptStringCommon(strDestFileLocation + StaticVariables.strVertical + new FileInfo(strDestFileLocation).Length.ToString() + StaticVariables.strVertical + "-" + StaticVariables.strVertical + "-" + StaticVariables.strVertical + "FESKIP", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                        /* end */
                        return;
                    }

                    // The folder is everything before the last path separator; a path without one
                    // makes Substring throw into the outer catch.
                    string strNewFolderLocation = strDestFileLocation.Substring(0, strDestFileLocation.LastIndexOf(cPathChar));

                    if (Directory.Exists(strNewFolderLocation) == false)
                    {
                        CommonUtils.CreateFolder(strNewFolderLocation);
                    }

                    // Checked again after CreateFolder, because creation is only confirmed by the
                    // folder existing now.
                    if (Directory.Exists(strNewFolderLocation) == false)
                    {
                        CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Not found directory on server - NewFolderLocation : " + strNewFolderLocation);

                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon("008|Not found directory on server", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                        return;
                    }

                    string strErrResult = string.Empty;

                    // FileMode.Create empties any existing file, and SetLength then extends it to
                    // k13 bytes. For example, k13 "1048576" gives a 1 MiB file that the later
                    // chunk requests fill.
                    using (FileStream nFile = new FileStream(strDestFileLocation, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        try
                        {
                            nFile.SetLength(lFileSize);
                            nFile.Close();
                        }
                        catch (Exception e)
                        {
                            CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Error : " + e.ToString() + " - NewFileLocation : " + strDestFileLocation);

                            // An allocation failure, for example too little disk space, is kept
                            // here and reported after the stream is disposed.
                            strErrResult = "[FAIL]" + CommonUtils.GetEncryptStringCommon("500|" + e.ToString(), (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);
                        }
                        finally
                        {
                            nFile.Close();
                        }
                    }

                    if (VeltetecUtils.GetNullOrEmpty(strErrResult) == false)
                    {
                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>" + strErrResult + "</SELRITIX>");

                        return;
                    }

                    if (File.Exists(strDestFileLocation) == false)
                    {
                        CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "File not created - NewFileLocation : " + strDestFileLocation);

                        this.hcContext.Response.Clear();
                        this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon("011|File not created", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                        return;
                    }
                    else
                    {
                        // The file must have exactly the announced length before its location and
                        // original name are recorded for later requests.
                        if (new FileInfo(strDestFileLocation).Length == lFileSize)
                        {
                            CommonUtils.FileLocationInfoReadWrite(this.settingVo, "W", strTempFolderGuid, strDestFileLocation + StaticVariables.strVertical + strOriginalFileName);

                            if (File.Exists(strFileLinkInfo) == false)
                            {
                                CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Link file does not exist - TempFilePath : " + strFileLinkInfo);

                                this.hcContext.Response.Clear();
                                this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon("013|Link file does not exist", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                                return;
                            }
                        }
                        else
                        {
                            CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "The size of the generated file does not match the actual size - RealFileSize : " + new FileInfo(strDestFileLocation).Length.ToString() + ", CheckFileSize : " + lFileSize.ToString());

                            this.hcContext.Response.Clear();
                            this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon("012|The size of the generated file does not match the actual size", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");

                            return;
                        }
                    }

                    // The length is read from disk, so it equals k13 at this point.
                    string strCurFileSize = new FileInfo(strDestFileLocation).Length.ToString();
                    string strResult = "";

                    // The third field tells the client the folder name actually used, for example
                    // "abc_000000000007", or "-" when k12 was kept unchanged. The second field is
                    // "0" whenever earlier state was discarded.
                    if (strTempFolderGuid != strTempFolderOriginalGuid)
                    {
                        strResult = strDestFileLocation + StaticVariables.strVertical + (bResumeDelFlag == true ? "0" : strCurFileSize) + StaticVariables.strVertical + strTempFolderGuid;
                    }
                    else
                    {
                        strResult = strDestFileLocation + StaticVariables.strVertical + (bResumeDelFlag == true ? "0" : strCurFileSize) + StaticVariables.strVertical + "-";
                    }

                    this.hcContext.Response.Clear();
                    this.hcContext.Response.Write("<SELRITIX>[OK]" + CommonUtils.GetEncryptStringCommon(strResult, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");
                }
                else
                {
                    // The hook's code and message are joined with '|' in the same code|message
                    // form as the other failures.
                    string strCustomError = customError.GetErrorCode() + "|" + customError.GetErrorMessage();

                    CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Custom Error : " + strCustomError);

                    strCustomError = "[FAIL]" + CommonUtils.GetEncryptStringCommon(strCustomError, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

                    this.hcContext.Response.Clear();
                    this.hcContext.Response.Write("<SELRITIX>" + strCustomError + "</SELRITIX>");
                }
            }
            catch (Exception e)
            {
                // Both the stack trace and the full exception are logged, while the client gets
                // only code 500 and the message.
                CommonUtils.LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Upload Prepare Request Error - " + e.StackTrace + " - " + e.ToString());

                this.hcContext.Response.Clear();
                this.hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon("500|Upload Prepare Request Error Exception : " + e.Message, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>");
            }
        }

        /// <summary>
        /// True when the name has no directory part: Path.GetFileName strips everything up to the
        /// last separator, so "a/b" gives "b" and fails, while "." and ".." are refused explicitly.
        /// A null name returns true.
        /// </summary>
        private static bool IsSingleFolderName(string pName)
        {
            if (pName == null)
            {
                return true;
            }

            return pName == Path.GetFileName(pName) && pName != "." && pName != "..";
        }
    }
}
