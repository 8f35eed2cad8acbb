/*
 * Writes one uploaded chunk into the target file that an earlier step created, at the byte offset
 * sent in k20. Run checks the guid from k12. It then requires the guid's link file in the temp
 * folder and the target path read back through FileLocationInfoReadWrite. Only after that does it
 * seek in the target and copy the request's first posted file into it. Every outcome is written as
 * a <SELRITIX> reply: failures carry a "code|message" passed through GetEncryptStringCommon with
 * secureMode and secureKey from the parameters, and success is a bare [OK].
 */
using System;
using System.Web;
using System.Collections;
using System.IO;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.Util;

namespace Com.Obtarix.KUpload.Upload
{
    // 청크 업로드 처리 (c01 에서 만든 파일의 해당 위치에 전송된 청크를 쓴다)
    public class UploadRequest : CommonUtils
    {
        private HttpContext hcContext = null;
        private LoggerEventDelegate eLoggerEvent = null;

        private SettingVo settingVo = null;
        /// <summary>
        /// Request parameters keyed by names such as k12, k20, secureMode and secureKey; Run casts
        /// each value to String, so a value of another type throws and ends in the 500 reply.
        /// </summary>
        private Hashtable htParameter = null;

        public UploadRequest(HttpContext pContext, BeforeUploadEventDelegate pBeforeUploadEvent, AfterUploadEventDelegate pAfterUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            hcContext = pContext;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }

        public void Run()
        {
            try
            {
                String strGuid = (String)htParameter["k12"];

                // A guid holding a path separator or another invalid file-name character, or "..",
                // would change where the temp folder and file names point, so it is refused with
                // 400 before any path is built from it.
                if (!VeltetecUtils.GetNullOrEmpty(strGuid) && (strGuid.IndexOfAny(Path.GetInvalidFileNameChars()) > -1 || strGuid.Contains("..")))
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Invalid guid - strGuid : " + strGuid);

                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("400|Invalid upload request", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                    return;
                }

                String strTempFolder = GetTempFolder(settingVo, settingVo.GetTempPath(), strGuid);
                // For guid "abc" the link file is <temp folder>/abc.klnk; if it is not there, this
                // upload was never prepared and the reply is 029.
                String strTempFilePath = strTempFolder + StaticVariables.cPathChar + strGuid + StaticVariables.strTempSuffix;

                if (!File.Exists(strTempFilePath))
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Not found temp file on server - strTempFilePath : " + strTempFilePath);
                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("029|Not found temp file on server", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                    return;
                }

                // The record read back holds fields separated by '\v', and only the first one, the
                // target file path, is used here; an empty record gives an empty path and the 015
                // reply.
                String strNewFileLocation = FileLocationInfoReadWrite(settingVo, "R", strGuid, "").Split(StaticVariables.strVertical)[0];

                if (String.IsNullOrEmpty(strNewFileLocation) || !File.Exists(strNewFileLocation))
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Uploaded file does not exist - strNewFileLocation : " + strNewFileLocation);
                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("015|Uploaded file does not exist", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
                    return;
                }

                String strFileOffset = (String)htParameter["k20"];
                // A missing k20 writes at offset 0; non-numeric text makes long.Parse throw, which
                // lands in the outer catch as a 500 reply.
                long lFileOffset = VeltetecUtils.GetNullOrEmpty(strFileOffset) ? 0 : long.Parse(strFileOffset);
                // Files[0] throws when the request carries no posted file, which also ends in the
                // 500 reply.
                Stream oChunkStream = hcContext.Request.Files[0].InputStream;

                try
                {
                    // 다른 청크가 같은 파일에 동시에 쓸 수 있도록 공유 모드로 연다
                    using (FileStream fs = new FileStream(strNewFileLocation, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // Each chunk seeks to its own offset, so chunks may arrive in any order;
                        // offset 1048576 writes from the 1 MiB mark of the existing file.
                        // FileMode.Open means the target is never created here.
                        fs.Seek(lFileOffset, SeekOrigin.Begin);
                        oChunkStream.CopyTo(fs, StaticVariables.iBufferSize);
                    }
                }
                catch (Exception ex)
                {
                    // With rewrite switched off, the exception goes on to the outer catch and the
                    // client gets 500.
                    if (!settingVo.GetUseFailChunkFileReWrite())
                    {
                        throw;
                    }

                    // 쓰기에 실패한 청크는 c03 에서 병합하도록 임시 폴더에 남긴다
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Chunk write failed, kept for rewrite - " + ex.Message);
                    // The failed copy may already have read part of the chunk, so the stream is
                    // rewound to save all of it.
                    oChunkStream.Seek(0, SeekOrigin.Begin);
                    // Guid abc with offset 2048 gives abc.2048.krwc; FileMode.Create replaces an
                    // earlier side file for the same offset. If this write fails too, the
                    // exception reaches the outer catch.
                    using (FileStream fs = new FileStream(strTempFolder + StaticVariables.cPathChar + strGuid + "." + lFileOffset + StaticVariables.strReWriteTempSuffix, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        oChunkStream.CopyTo(fs, StaticVariables.iBufferSize);
                    }
                }

                // This line is also reached when the chunk went to the side file, so the client
                // sees [OK] in both cases.
                hcContext.Response.Clear();
                hcContext.Response.Write("<SELRITIX>[OK]</SELRITIX>");
            }
            catch (Exception e)
            {
                LogExec(eLoggerEvent, settingVo, "ERROR", "Upload Request Error - " + e.StackTrace + " - " + e.ToString());

                hcContext.Response.Clear();
                // The exception message is placed after code 500 inside the encrypted part of the
                // reply.
                hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Upload Request Error Exception : " + e.Message, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
            }
        }
    }
}
