/*
 * Removes an upload's stored file, its temporary file and its temporary folder for the guid in
 * parameter k12, and answers with one tagged [OK] or [FAIL] body. The guid is screened, then
 * resolved to a recorded location through FileLocationInfoReadWrite in read mode. Failure text is
 * passed through GetEncryptStringCommon with the request's secureMode and secureKey, and any
 * exception becomes a 500 failure.
 */
using System;
using System.Web;
using System.Collections;
using System.IO;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.Util;

namespace Com.Obtarix.KUpload.Upload
{
    // DELETE 처리
    public class DeleteRequest : CommonUtils
    {
		private HttpContext hcContext = null;
		private LoggerEventDelegate eLoggerEvent = null;
		
		private SettingVo settingVo = null;
		private Hashtable htParameter = null;
		
		public DeleteRequest(HttpContext pContext, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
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
				String strTempPath = settingVo.GetTempPath();
				String strGuid = (String)htParameter["k12"];

				// A null or empty guid skips this screening. A guid holding "..", or any character
				// not allowed in a file name, is refused with 400 before a path is built from it.
				if (!VeltetecUtils.GetNullOrEmpty(strGuid) && (strGuid.IndexOfAny(Path.GetInvalidFileNameChars()) > -1 || strGuid.Contains("..")))
				{
					LogExec(eLoggerEvent, settingVo, "ERROR", "Invalid guid - strGuid : " + strGuid);

					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("400|Invalid delete request", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
					return;
				}

				String strNewFileLocation = FileLocationInfoReadWrite(settingVo, "R", strGuid, "");

				if (strNewFileLocation.IndexOf(StaticVariables.strVertical) > -1)
				{
					// Only the part before the vertical separator is the file path, so
					// "path<sep>info" yields "path".
					strNewFileLocation = strNewFileLocation.Split(StaticVariables.strVertical)[0];
				}

				// With no recorded location nothing is deleted and OK is returned.
				if (VeltetecUtils.GetNullOrEmpty(strNewFileLocation) == true)
				{
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[OK]</SELRITIX>");
					return;
				}

				LogExec(eLoggerEvent, settingVo, "INFO", "Delete Start");
				LogExec(eLoggerEvent, settingVo, "INFO", "strNewFileLocation : " + strNewFileLocation);

				String strTempUploadFolder = GetTempFolder(settingVo, strTempPath, strGuid);
				String strTempFile = strTempUploadFolder + StaticVariables.cPathChar + strGuid + StaticVariables.strTempSuffix;

				// 업로드할 임시 파일 삭제
				File.Delete(strNewFileLocation);
				// File.Delete does not throw for an absent file. Directory.Delete below is
				// non-recursive, so a folder still holding other entries throws, and the catch
				// then answers 500 after both files are gone.
				File.Delete(strTempFile);

				// 업로드할 임시 폴더 삭제
				Directory.Delete(strTempUploadFolder);

				hcContext.Response.Clear();
				hcContext.Response.Write("<SELRITIX>[OK]</SELRITIX>");

			}
			catch (Exception e)
			{
				LogExec(eLoggerEvent, settingVo, "ERROR", "Delete Request Error - " + e.StackTrace + " - " +e.ToString());

				hcContext.Response.Clear();
                hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Delete Request Error Exception : " + e.Message, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
            }
		}

    }
}
