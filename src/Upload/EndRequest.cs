/*
 * Finishes a chunked upload request and writes an encrypted result. It locates the per-GUID temp
 * marker file and the recorded destination file. It can splice resumed chunk files into the
 * destination at offsets taken from their names. It then builds the path to return to the client,
 * optionally computes a hash, and hands everything to an after-upload callback. That callback may
 * rewrite the returned path, add a custom value or report a custom error. On success the temp file
 * and folder are deleted and an encrypted "[OK]" payload is written; each failure clears the
 * response and writes an encrypted "[FAIL]" code instead.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.Util;
using System.Web.Hosting;

namespace Com.Obtarix.KUpload.Upload
{
	public class EndRequest : CommonUtils
	{

		private HttpContext hcContext;
		private AfterUploadEventDelegate eAfterUploadEvent;
		private LoggerEventDelegate eLoggerEvent;
		private SettingVo settingVo;
		/// <summary>
		/// Request parameters keyed by short names; "k12" is used as the GUID, and "secureMode" and
		/// "secureKey" are passed to every response encryption.
		/// </summary>
		private Hashtable htParameter;

        public EndRequest(HttpContext pContext, AfterUploadEventDelegate pAfterUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            hcContext = pContext;
            eAfterUploadEvent = pAfterUploadEvent;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }
        /**
         * Task 실행 부분
         **/
        public void Run()
        {
            // Outer catch turns any exception not handled below into an encrypted "500|" failure,
            // so the client still receives a tagged response.
            try
            {
                char cFileSeparator = StaticVariables.cPathChar;
                String strTempPath = settingVo.GetTempPath();
                String strPhysicalPath = settingVo.GetPhysicalPath();
                String strVirtualPath = settingVo.GetVirtualPath();
                // The GUID names the temp folder and the temp marker file, and keys the
                // share-value and file-location records.
                String strGuid = (String)htParameter["k12"];

                String strTempFolder = GetTempFolder(settingVo, strTempPath, strGuid);
                // The temp file path is folder + separator + GUID + temp suffix; Run refuses to
                // finish when this file is absent.
                String strTempFilePath = strTempFolder + cFileSeparator + strGuid + StaticVariables.strTempSuffix;

                // 공용 증명값 정보 읽기, 삭제
                String strShareValue = "";
                if (settingVo.GetUseShareValue())
                {
                    // Read with mode "R", then removed with mode "D" before any check below, so
                    // the record is consumed even if this request then fails.
                    strShareValue = ShareValueInfoReadWrite(settingVo, "R", strGuid, "");
                    ShareValueInfoReadWrite(settingVo, "D", strGuid, "");
                }

                // A missing temp file ends the request with code 029 before the destination record
                // is read.
                if (!System.IO.File.Exists(strTempFilePath))
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Not found temp file on server - strTempFilePath : " + strTempFilePath);
                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("029|Not found temp file on server", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                    return;
                }

                String strNewFileLocation = FileLocationInfoReadWrite(settingVo, "R", strGuid, "");
                // The stored record is "path" + vertical separator + "original name". Appending
                // one more separator before splitting guarantees index 1 exists, so a record with
                // no name yields an empty original name rather than an index error.
                String strOriginalFileName = (strNewFileLocation + StaticVariables.strVertical).Split(StaticVariables.strVertical)[1];
				strNewFileLocation = strNewFileLocation.Split(StaticVariables.strVertical)[0];

                // The check runs on the path part only; an empty path or a path with no file on
                // disk fails with code 015.
                if (String.IsNullOrEmpty(strNewFileLocation) || !System.IO.File.Exists(strNewFileLocation))
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Uploaded file does not exist - strNewFileLocation : " + strNewFileLocation);
                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("015|Uploaded file does not exist", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                    return;
                }

                LogExec(eLoggerEvent, settingVo, "INFO", "End Start");
                LogExec(eLoggerEvent, settingVo, "INFO", "strNewFileLocation : " + strNewFileLocation);


                // Resume mode: each file ending in the rewrite-temp suffix holds resent bytes and
                // is written back over the destination at the offset in its name.
                if (settingVo.GetUseFailChunkFileReWrite())
                {
                    // 파일 이어올리기시 업로드한 ReWriteTemp 파일 목록을 조회한다.
                    System.IO.DirectoryInfo oTempDir = new System.IO.DirectoryInfo(strTempFolder);
                    FileInfo[] arrReWriteFile = oTempDir.GetFiles("*" + StaticVariables.strReWriteTempSuffix);

                    if (arrReWriteFile.Length > 0)
                    {
                        try
                        {
                            // The offset is the second dot-separated part of the file name, e.g.
                            // "name.1048576.suffix" gives seek position 1048576. A non-numeric
                            // part makes long.Parse throw into the catch around this loop.
                            for (int i = 0; i < arrReWriteFile.Length; i++)
                            {
                                // 파일명에 쓰여진 Seek 위치 가져오기
                                long seekPos = long.Parse(VeltetecUtils.GetFileNameByPath(arrReWriteFile[i].FullName).Split('.')[1]);
                                // 파일 쓰기
                                int iMaxBufferSize = StaticVariables.iBufferSize;
                                byte[] buffer = new byte[iMaxBufferSize];
                                int bufSize = 0;

                                // Opened write-only with FileMode.Open, so the destination is not
                                // truncated and only the range from seekPos onward is overwritten;
                                // FileShare.ReadWrite lets other handles stay open.
                                using (FileStream toFs = System.IO.File.Open(strNewFileLocation, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                                {
                                    FileStream fromFs = new FileStream(arrReWriteFile[i].FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                    try
                                    {
                                        toFs.Seek(seekPos, SeekOrigin.Begin);
                                        // Copies in buffer-sized blocks until Read returns 0 at
                                        // the end of the resume file.
                                        while ((bufSize = fromFs.Read(buffer, 0, iMaxBufferSize)) > 0)
                                        {
                                            toFs.Write(buffer, 0, bufSize);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // 오류발생시 처리 - 모든 ReWrite 파일 삭제
                                        for (int j = 0; j < arrReWriteFile.Length; j++)
                                        {
                                            // On a write error every resume file is deleted, not
                                            // only the current one, and the request fails with 500
                                            // and the exception message.
                                            if (arrReWriteFile[j].Exists) arrReWriteFile[j].Delete();
                                        }


                                        LogExec(eLoggerEvent, settingVo, "ERROR", "Error : " + ex.ToString());
                                        hcContext.Response.Clear();

                                        hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|" + ex.Message, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                                        return;
                                    }
                                    finally
                                    {
                                        // Runs on success and on failure: both streams are closed
                                        // and the current resume file is deleted, so a processed
                                        // file is removed whether or not copying succeeded.
                                        toFs.Close();
                                        fromFs.Close();

                                        // 파일 쓰기 후 ReWriteTemp 파일 삭제
                                        arrReWriteFile[i].Delete();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // 오류발생시 처리 - 모든 ReWrite 파일 삭제
                            for (int i = 0; i < arrReWriteFile.Length; i++)
                            {
                                // Catches failures outside the copy itself, such as parsing the
                                // offset or opening either file, with the same cleanup and 500
                                // response.
                                if (arrReWriteFile[i].Exists) arrReWriteFile[i].Delete();
                            }

                            LogExec(eLoggerEvent, settingVo, "ERROR", "Error : " + ex.ToString());
                            hcContext.Response.Clear();

                            hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|" + ex.Message, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                            return;
                        }
                    }
                }

                // Stays null unless the callback reports an error; it decides between the "[FAIL]"
                // and "[OK]" branches below.
                CustomError oCustomError = null;
                String strResult = string.Empty;
                String strErrorMessage = string.Empty;

                /**
                 * ResponseFileServerPath
                 **/
                String responseFileServerPath = "";
                // Physical-path mode returns the destination's file system path unchanged; if
                // neither path setting is set, the response path stays empty.
                if (!VeltetecUtils.GetNullOrEmpty(strPhysicalPath))
                {
                    LogExec(eLoggerEvent, settingVo, "INFO", "PhysicalPath Upload");
                    responseFileServerPath = strNewFileLocation;
                    LogExec(eLoggerEvent, settingVo, "INFO", "responseFileServerPath : " + responseFileServerPath);
                }
                else if (!VeltetecUtils.GetNullOrEmpty(strVirtualPath))
                {
                    LogExec(eLoggerEvent, settingVo, "INFO", "VirtualPath Upload");
                    String servPath = HostingEnvironment.MapPath(strVirtualPath);
                    // Virtual-path mode maps the virtual root to disk, strips that mapped prefix
                    // from the destination and prepends the virtual root without a trailing slash.
                    // E.g. "/files" mapped to "C:\site\files" with destination
                    // "C:\site\files\a\b.png" gives "/files\a\b.png".
                    responseFileServerPath = (strVirtualPath.EndsWith("/") ? strVirtualPath.Substring(0,strVirtualPath.Length-1) : strVirtualPath) + strNewFileLocation.Replace(servPath, "");
                    // Turns the remaining platform separators into URL slashes, so the example
                    // becomes "/files/a/b.png".
                    responseFileServerPath = responseFileServerPath.Replace(cFileSeparator, '/');
                    LogExec(eLoggerEvent, settingVo, "INFO", "responseFileServerPath : " + responseFileServerPath);

                }

                String responseCustomValue = string.Empty;
                String hashType = (String)htParameter["k06"];
                String responseHashValue = string.Empty;
                // A hash is wanted when "k06" is non-empty and not "0". A value supplied in "k25"
                // is used as is; otherwise the file is hashed, using the secure key when one was
                // given.
                if (!VeltetecUtils.GetNullOrEmpty(hashType) && !hashType.Equals("0"))
                {
                    responseHashValue = (String)htParameter["k25"];
                    if (VeltetecUtils.GetNullOrEmpty(responseHashValue))
                    {
                        String strSecureKey = "";
                        if (!VeltetecUtils.GetNullOrEmpty((String)htParameter["secureKey"]))
                        {
                            strSecureKey = (String)htParameter["secureKey"];
                        }
                        responseHashValue = HashValueExtract(eLoggerEvent, settingVo, strNewFileLocation, hashType, strSecureKey);
                    }
                }

                // Without a callback, the response path, custom value and error keep their
                // defaults and the request goes straight to the success branch.
                if (eAfterUploadEvent != null)
                {
                    try
                    {
                        String fileIndex = (String)htParameter["k20"];
                        String customValue = (String)htParameter["k21"];
                        // A missing "k21" is handed to the callback as an empty string, never
                        // null.
                        if (customValue == null)
                        {
                            customValue = "";
                        }
                        EventVo oEvent = new EventVo();
                        oEvent.SetContext(hcContext);
                        oEvent.SetNewFileLocation(strNewFileLocation);
                        oEvent.SetResponseFileServerPath(responseFileServerPath);
                        oEvent.SetCustomValue(customValue);
                        oEvent.SetFileIndex(fileIndex);
                        oEvent.SetCustomObject(settingVo.GetCustomObject());
                        oEvent.SetOriginalFileName(strOriginalFileName);
                        oEvent.SetGuid(strGuid);
                        oEvent.SetHashValue(responseHashValue);
                        oEvent.SetShareValue(strShareValue);

                        // The callback may change fields on oEvent, so the path, custom value and
                        // error are read back from it afterward.
                        eAfterUploadEvent(oEvent);

                        responseFileServerPath = oEvent.GetResponseFileServerPath();
                        // When the callback asks for path encryption, the last segment after
                        // whichever separator ('/' or '\') comes later is kept readable. It is
                        // appended after the encrypted full path, followed by '|'. E.g.
                        // "/files/a/b.png" becomes encrypted path + "/b.png|"; a path with no
                        // separator gives an empty name.
                        if (oEvent.GetPathEncrypt())
                        {
                            String sThumbnailFileName = string.Empty;
                            int sLastIndexForwardSlash = responseFileServerPath.LastIndexOf("/");
                            int sLastIndexBackSlash = responseFileServerPath.LastIndexOf("\\");
                            if (sLastIndexForwardSlash != -1 && sLastIndexForwardSlash > sLastIndexBackSlash)
                            {
                                sThumbnailFileName = responseFileServerPath.Substring(sLastIndexForwardSlash + 1);
                            }
                            else if (sLastIndexBackSlash != -1 && sLastIndexBackSlash > sLastIndexForwardSlash)
                            {
                                sThumbnailFileName = responseFileServerPath.Substring(sLastIndexBackSlash + 1);
                            }
                            responseFileServerPath = SELRITIXHandler.GetEncryptString(responseFileServerPath) + "/" + sThumbnailFileName + "|";
                        }

                        responseCustomValue = oEvent.GetResponseCustomValue();
                        oCustomError = oEvent.GetCustomError();
                    }
                    catch (Exception ex)
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "AfterUploadEvent Exception : " + ex.ToString());
                        string sMessage = "";
                        // Callback failures use code 100; messages containing "[Image API Error]"
                        // are passed on without the "AfterUploadEvent Exception" prefix.
                        if (ex.Message.IndexOf("[Image API Error]") < 0)
                        {
                            sMessage = "100|AfterUploadEvent Exception : " + ex.Message;
                        }
                        else
                        {
                            sMessage = "100|" + ex.Message;
                        }

                        sMessage = "[FAIL]" + GetEncryptStringCommon(sMessage, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);

                        hcContext.Response.Clear();
                        hcContext.Response.Write("<SELRITIX>" + sMessage + "</SELRITIX>");
                        return;
                    }
                }


                // A custom error skips temp cleanup and sends "[FAIL]" + encrypted "code|message";
                // strResult stays empty, so only one of the two is written at the end.
                if (oCustomError != null)
                {
                    strErrorMessage = oCustomError.GetErrorCode() + "|" + oCustomError.GetErrorMessage();
                    strErrorMessage = "[FAIL]" + GetEncryptStringCommon(strErrorMessage, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strErrorMessage);
                }
                else
                {
                    // 호출 완료 후 Temp 파일 삭제
                    File.Delete(strTempFilePath);
                    // Removes the temp folder after its marker file; Directory.Delete without
                    // recursion throws if the folder is not empty, which the outer catch reports
                    // as 500.
                    Directory.Delete(strTempFolder);

                    // Success payload is "name:path" + form-feed separator + custom value. When
                    // hashing applies it is prefixed with "hash::", e.g.
                    // "h1::photo.jpg:/files/a/b.png" + separator + "" when there is no custom
                    // value.
                    strResult = strOriginalFileName + ":" + responseFileServerPath + StaticVariables.strFormfeed + responseCustomValue;
                    if (!VeltetecUtils.GetNullOrEmpty(hashType) && !hashType.Equals("0"))
                    {
                        strResult = responseHashValue + "::" + strResult;
                    }

                    strResult = "[OK]" + GetEncryptStringCommon(strResult, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
                    LogExec(eLoggerEvent, settingVo, "INFO", "File upload OK");
                }

                /**
                 * 결과 response 작성
                 **/
                hcContext.Response.Clear();
                // Exactly one of strErrorMessage and strResult is non-empty here, so the tag holds
                // either a "[FAIL]" or an "[OK]" payload.
                hcContext.Response.Write("<SELRITIX>" + strErrorMessage + strResult + "</SELRITIX>");
            }
            catch (Exception ex)
            {
                LogExec(eLoggerEvent, settingVo, "ERROR", "Upload End Request Error - " + ex.StackTrace + " - " + ex.ToString());
                hcContext.Response.Clear();
                hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Upload End Request Error Exception : " + ex.Message, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                return;
            }


        }

    }
}
