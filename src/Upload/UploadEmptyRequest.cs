/*
 * Handles an upload request that carries no file body. It checks the request's expiry stamp and
 * client, resolves where the file would be stored, lets the before- and after-upload callbacks
 * redirect, skip or fail it, and answers with one tagged [OK] or [FAIL] body. Control runs in a
 * fixed order: validation, the location lookup through GetFileLocationInfo, the before callback,
 * then the path, file-name and allowlist checks. After those come folder creation and optional
 * truncation, building the path returned to the client, and the after callback. Each callback gets
 * a fresh EventVo filled from the request parameters and settingVo, and its outputs steer the
 * later steps.
 */
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.Util;
using System;
using System.Web;
using System.Collections;
using System.IO;
using System.Web.Hosting;

namespace Com.Obtarix.KUpload.Upload
{
    // 일반 UPLOAD (PUT, POST) 처리
    public class UploadEmptyRequest : CommonUtils
    {
		private HttpContext hcContext = null;
		private BeforeUploadEventDelegate eBeforeUploadEvent = null;
		private AfterUploadEventDelegate eAfterUploadEvent = null;
		private LoggerEventDelegate eLoggerEvent = null;
		
		private SettingVo settingVo = null;
		private Hashtable htParameter = null;

		public UploadEmptyRequest(HttpContext pContext, BeforeUploadEventDelegate pBeforeUploadEvent, AfterUploadEventDelegate pAfterUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
		{
			hcContext = pContext;
			eBeforeUploadEvent = pBeforeUploadEvent;
			eAfterUploadEvent = pAfterUploadEvent;
			eLoggerEvent = pLoggerEvent;
			settingVo = pSettingVo;
			htParameter = pParameter;
		}

		/// <summary>
		/// Every outcome, success or failure, is written as a single &lt;SELRITIX&gt;...&lt;/SELRITIX&gt;
		/// body, and the response is cleared first so only that body reaches the client.
		/// </summary>
		public void Run()
		{
			try
			{
				// Request Validation 체크
				String strRequestValidation = (String)htParameter["krv"];
				// Parameter krv is an expiry stamp. When it is sent, the runtime check and the age
				// check below must both pass. When it is absent, the request is refused only if
				// the server forces validation.
				if (!VeltetecUtils.GetNullOrEmpty(strRequestValidation))
				{
					String strUserAgent = hcContext.Request.UserAgent;
					if (settingVo.GetRuntimes() == "agent")
					{
						// ToUpper makes the match case-insensitive, and IndexOf must be exactly 0,
						// so the user agent has to start with the fixed prefix. Containing the
						// prefix later in the string still fails with 400.
						if (VeltetecUtils.GetNullOrEmpty(strUserAgent) || strUserAgent.ToUpper().IndexOf("RAONKDEXT5") != 0)
						{
							LogExec(eLoggerEvent, settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation);
							String strAgentResult = "[FAIL]" + GetEncryptStringCommon("400|Upload request validation failed", (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
							hcContext.Response.Clear();
							hcContext.Response.Write("<SELRITIX>" + strAgentResult + "</SELRITIX>");
							return;
						}
					}

					// 20YYMMDDHHMMSS 형식의 문자열
					String strNowDate = System.DateTime.UtcNow.ToString("yyyyMMddHHmmss");
					// Both sides are compared as 14-digit numbers, so a stamp equal to the current
					// UTC second passes and one a second older fails with 401. A non-numeric krv
					// makes long.Parse throw, and the outer catch answers 500.
					if (long.Parse(strRequestValidation) < long.Parse(strNowDate))
					{
						LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate);
						String strResult = "[FAIL]" + GetEncryptStringCommon("401|Upload request validation failed", (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
						hcContext.Response.Clear();
						hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");
						return;
					}
				}
				else
				{
					if (settingVo.GetUseForceRequestValidation() == true)
					{
						LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation);
						String strResult = "[FAIL]" + GetEncryptStringCommon("402|Upload request validation failed", (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
						hcContext.Response.Clear();
						hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");
						return;
					}
				}

				String strCommand = (String)htParameter["kc"];
				Char cPathChar = StaticVariables.cPathChar;

				String strPhysicalPath = settingVo.GetPhysicalPath();
				String strVirtualPath = settingVo.GetVirtualPath();
				String strShareValue = String.Empty;
                String strOriginalFileName = (String)htParameter["k14"];
                String strErrorMessage = String.Empty;				

				LogExec(eLoggerEvent, settingVo, "INFO", "Upload Start");

				// Encrypt 결정
				Boolean bEncrypt = true;
				// Command c04 turns encryption off for the location lookup; every other command,
				// including none, keeps it on.
				if (strCommand == "c04")
				{
					bEncrypt = false;
				}

				// 파일 위치 구하기
				String strGuid = (String)htParameter["k12"];
                String strNewFileLocation = GetFileLocationInfo(eLoggerEvent, settingVo, htParameter, hcContext, bEncrypt, strGuid);

				// The lookup joins the path and an info flag with the vertical separator. A result
				// without a separator throws at index 1 and ends as 500. A flag of "1" governs the
				// deletions and the skip handling below.
				String strNewFileLocationInfo = strNewFileLocation.Split(StaticVariables.strVertical)[1];
				strNewFileLocation = strNewFileLocation.Split(StaticVariables.strVertical)[0];

				LogExec(eLoggerEvent, settingVo, "INFO", "strNewFileLocation : " + strNewFileLocation);

				if (VeltetecUtils.GetNullOrEmpty(strNewFileLocation))
				{
					LogExec(eLoggerEvent, settingVo, "ERROR", "The file location is null or empty - NewFileLocation : " + strNewFileLocation);

					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[FAIL]"+GetEncryptStringCommon("016|The file location is null or empty", (String)htParameter["secureMode"], (String)htParameter["secureKey"])+"</SELRITIX>");
					return;
				}
				else if (strNewFileLocation.IndexOf("error") == 0)
				{
					String[] arrNewFileLocation = strNewFileLocation.Split('|');
					LogExec(eLoggerEvent, settingVo, "ERROR", "Error : " + arrNewFileLocation[2]);

					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon(arrNewFileLocation[1] + "|" + arrNewFileLocation[2], (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
					return;
				}

				LogExec(eLoggerEvent, settingVo, "INFO", "strNewFileLocation : " + strNewFileLocation);

				// BeforeUploadEvent 처리				
				CustomError errorVo = null;

				Boolean bSkipFlag = false;

				String strFileIndex = (String) htParameter["k20"];
				String strCustomValue = (String) htParameter["k21"];
				// A missing custom value becomes an empty string, so both callbacks see non-null
				// text.
				if (strCustomValue == null)
				{
					strCustomValue = "";
				}

				if (eBeforeUploadEvent != null)
				{
					// The incoming path is kept so that a change made by the callback can be
					// detected afterwards.
					String oldNewFileLocation = strNewFileLocation;
					try
					{
						EventVo eventVo = new EventVo();
						eventVo.SetContext(hcContext);
						eventVo.SetNewFileLocation(strNewFileLocation);
						eventVo.SetCustomValue(strCustomValue);
						eventVo.SetFileIndex(strFileIndex);
						eventVo.SetCustomObject(settingVo.GetCustomObject());
						eventVo.SetOriginalFileName(strOriginalFileName);
						eventVo.SetGuid(strGuid);
						
						eBeforeUploadEvent(eventVo);

						strNewFileLocation = eventVo.GetNewFileLocation();
						
						errorVo = eventVo.GetCustomError();
						
						// eBeforeUploadEvent()에서 파일 skip 여부 체크
						// SetSkipFlag(Boolean skipFlag)를 true로 설정한 경우에만 skip
						bSkipFlag = eventVo.GetSkipFlag();

						// strNewFileLocation 변경을 통한 Cancel 시
						// SetShareValue에  파일명을 입력한 값을 클라이언트에 전달
						strShareValue = eventVo.GetShareValue();
					}
					catch (Exception e)
					{
						LogExec(eLoggerEvent, settingVo, "ERROR", "BeforeUploadEvent Exception : " + e.ToString());
						String strResult = "100|BeforeUploadEvent Exception : " + e.Message;
						strResult = "[FAIL]" + GetEncryptStringCommon(strResult, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
						
						hcContext.Response.Clear();
						hcContext.Response.Write("<SELRITIX>"+ strResult +"</SELRITIX>");
						return;
					}

					// When the callback moved the location, the file at the old path is removed if
					// the flag was "1". The new path then goes through
					// BeforeUploadEventPathChange, and its result is split again so that path and
					// flag stay paired.
					if (oldNewFileLocation != strNewFileLocation)
					{
						if (strNewFileLocationInfo == "1")
						{
							File.Delete(oldNewFileLocation);
						}

						strNewFileLocation = BeforeUploadEventPathChange(settingVo, htParameter, strNewFileLocation, true);
						strNewFileLocationInfo = strNewFileLocation.Split(StaticVariables.strVertical)[1];
						strNewFileLocation = strNewFileLocation.Split(StaticVariables.strVertical)[0];
					}
				}			
				
				// 비정상 flow 인경우만 임시 파일 삭제
				if (strNewFileLocationInfo == "1" && bSkipFlag == false)
				{
					File.Delete(strNewFileLocation);
				}

				// A custom error from the before callback is answered only after the deletion
				// above, so no folder is created and no path checks run.
				if (errorVo != null)
				{
					strErrorMessage = errorVo.GetErrorCode() + "|" + errorVo.GetErrorMessage();
					LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strErrorMessage);
					strErrorMessage = "[FAIL]" + GetEncryptStringCommon(strErrorMessage, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);

					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>"+ strErrorMessage +"</SELRITIX>");
					return;
				}

				// file path & file name double check
				String strPathCheckMessageError = CheckFilePath(eLoggerEvent, settingVo, strNewFileLocation);
				// Each check returns an empty string on success. The full-path check, the bare
				// file-name check and the allowlist check for mode "U" run in that order, and the
				// first non-empty message is sent as the failure.
				if (VeltetecUtils.GetNullOrEmpty(strPathCheckMessageError) == false)
				{
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strPathCheckMessageError, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
					return;
				}
				String strFileName = Path.GetFileName(strNewFileLocation);
				String strFileNameCheckMessageError = CheckUploadFileName(eLoggerEvent, settingVo, strFileName);
				if (VeltetecUtils.GetNullOrEmpty(strFileNameCheckMessageError) == false)
				{
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strFileNameCheckMessageError, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
					return;
				}
                String pathCheckMessageAllowlist = AllowDirectoryPathCheck(eLoggerEvent, settingVo, strNewFileLocation, "U");
				if (VeltetecUtils.GetNullOrEmpty(pathCheckMessageAllowlist) == false)
				{
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon(pathCheckMessageAllowlist, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
					return;
				}

				// 건너뜀이 아닌 경우만 폴더 생성
				if (!(strNewFileLocationInfo == "1" && bSkipFlag == true))
				{
					// 저장경로의 폴더 생성	
					String strNewFolderLocation = strNewFileLocation.Substring(0, strNewFileLocation.LastIndexOf(cPathChar));

					// NewFolderLocation이 존재하지 않으면 폴더 생성
					if (!Directory.Exists(strNewFolderLocation))
					{
						// The folder is the path up to its last cPathChar; a path without one
						// makes Substring throw and ends in the outer catch. This whole block is
						// skipped when the flag is "1" and the callback asked to skip.
						CreateFolder(strNewFolderLocation);
					}

					// 폴더 생성 완료 후 체크
					// NewFolderLocation이 존재하지 않으면 error 리턴
					if (!Directory.Exists(strNewFolderLocation))
					{
						// Existence is checked again after CreateFolder, so a folder that still
						// does not exist is answered with 008 here.
						LogExec(eLoggerEvent, settingVo, "ERROR", "Not found directory on server - NewFolderLocation : " + strNewFolderLocation);

						hcContext.Response.Clear();
						hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("008|Not found directory on server", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
						return;
					}

					// Transfer 중지 또는 오류로 인해 기존에 업로드 된 파일을 다시 업로드 하는 경우 파일의 내용을 Resize 한다.
					if (strCommand == "c05")
					{
						String strError = String.Empty;
						// FileMode.Create already empties an existing file, and SetLength(0) makes
						// it zero length explicitly. A failure is answered as 500 with the full
						// exception text.
						using (FileStream fs = new FileStream(strNewFileLocation, FileMode.Create, FileAccess.Write, FileShare.None))
						{
							try
							{
								fs.SetLength(0);
								fs.Close();
							}
							catch (Exception e)
							{
								LogExec(eLoggerEvent, settingVo, "ERROR", "Error : " + e.ToString() + " - NewFileLocation : " + strNewFileLocation);
								strError = "[FAIL]" + GetEncryptStringCommon("500|" + e.ToString(), (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
							}
							finally
							{
								fs.Close();
							}
						}

						if (strError != "")
						{
							hcContext.Response.Clear();
							hcContext.Response.Write("<SELRITIX>" + strError + "</SELRITIX>");
							return;
						}
					}
				}

				String responseFileServerPath = String.Empty;

				// Physical Path Upload
				if (!VeltetecUtils.GetNullOrEmpty(strPhysicalPath))
				{
					// A configured physical path takes precedence, and the virtual path is used
					// only without one. With neither, the returned path stays empty.
					LogExec(eLoggerEvent, settingVo, "INFO", "PhysicalPath Upload");
					
					// 클라이언트에 넘겨줄 파일서버의 파일경로
					responseFileServerPath = strNewFileLocation;

					LogExec(eLoggerEvent, settingVo, "INFO", "responseFileServerPath : " + responseFileServerPath);
				}
				// Virtual Path Upload
				else if (!VeltetecUtils.GetNullOrEmpty(strVirtualPath))
				{
					LogExec(eLoggerEvent, settingVo, "INFO", "VirtualPath Upload");

					// 클라이언트에 넘겨줄 파일서버의 파일경로
					String mappedPath = HostingEnvironment.MapPath(strVirtualPath);
					responseFileServerPath = (strVirtualPath.EndsWith("/") ? strVirtualPath.Substring(0, strVirtualPath.Length - 1):strVirtualPath) + strNewFileLocation.Replace(mappedPath, "");
					responseFileServerPath = responseFileServerPath.Replace(cPathChar, '/');

					LogExec(eLoggerEvent, settingVo, "INFO", "responseFileServerPath : " + responseFileServerPath);
				}

				// AfterUploadEvent 처리
				String strResponseCustomValue = String.Empty;
				
				if (eAfterUploadEvent != null)
				{
					try
					{
						EventVo eventVo = new EventVo();
						eventVo.SetContext(hcContext);
						eventVo.SetNewFileLocation(strNewFileLocation);
						eventVo.SetResponseFileServerPath(responseFileServerPath);
						eventVo.SetCustomValue(strCustomValue);
						eventVo.SetFileIndex(strFileIndex);
						eventVo.SetCustomObject(settingVo.GetCustomObject());
						eventVo.SetOriginalFileName(strOriginalFileName);
						eventVo.SetGuid(strGuid);
						eventVo.SetShareValue(strShareValue);
						
						// The after callback sees the path computed above and may replace it, ask
						// for it to be encrypted, add a response custom value or attach a custom
						// error.
						eAfterUploadEvent(eventVo);

						responseFileServerPath = eventVo.GetResponseFileServerPath();
						
						// 클라이언트에 넘겨줄 정보 중 파일서버의 경로에 대한 암호화 다운로드 사용여부 - AfterUploadEvent()에서 변경
						if (eventVo.GetPathEncrypt() == true)
						{
							String downloadFileName = String.Empty;

							// The download name is the text after whichever of / or \ comes last,
							// so "/up/a/b.txt" gives "b.txt". With neither present, the name stays
							// empty and the value ends in "/|".
							int indexOfSlash = responseFileServerPath.LastIndexOf("/");
							int indexOfBackSlash = responseFileServerPath.LastIndexOf("\\");
							if (indexOfSlash != -1 && indexOfSlash > indexOfBackSlash)
							{
								downloadFileName = responseFileServerPath.Substring(indexOfSlash + 1);
							}
							else if (indexOfBackSlash != -1 && indexOfBackSlash > indexOfSlash)
							{
								downloadFileName = responseFileServerPath.Substring(indexOfBackSlash + 1);
							}

							// The returned value becomes the encrypted full path, a slash, the
							// download name and a trailing vertical bar.
							responseFileServerPath = SELRITIXHandler.GetEncryptString(responseFileServerPath) + "/" + downloadFileName+ "|";
						}

						strResponseCustomValue = eventVo.GetResponseCustomValue();
						
						errorVo = eventVo.GetCustomError();
					}
					catch (Exception e)
					{
						LogExec(eLoggerEvent, settingVo, "ERROR", "AfterUploadEvent Exception : " + e.ToString());
						String strResult = "100|AfterUploadEvent Exception : " + e.Message;
						strResult = "[FAIL]" + GetEncryptStringCommon(strResult, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);

						hcContext.Response.Clear();
						hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");
						return;
					}
				}

				// A custom error from the after callback replaces the success answer, and it is
				// logged in its encrypted form.
				if (errorVo != null)
				{
					strErrorMessage = errorVo.GetErrorCode() + "|" + errorVo.GetErrorMessage();
					strErrorMessage = "[FAIL]" + GetEncryptStringCommon(strErrorMessage, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
					LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strErrorMessage);
				}
				else
				{
					// The success payload is the original name, a colon, the returned path, a form
					// feed and the custom value, encrypted as one string. With name a.txt, path
					// /up/a/b.txt and no custom value, it is "a.txt:/up/a/b.txt" followed by a
					// form feed.
					strErrorMessage = "[OK]" + GetEncryptStringCommon(strOriginalFileName + ":" + responseFileServerPath + StaticVariables.strFormfeed.ToString() + strResponseCustomValue, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
					LogExec(eLoggerEvent, settingVo, "INFO", "File upload OK");
				}

				hcContext.Response.Clear();
				hcContext.Response.Write("<SELRITIX>" + strErrorMessage + "</SELRITIX>");
			}
			catch (Exception e)
			{
				// Any exception not answered above, including parse, index and file-system errors,
				// ends here as a 500 failure carrying the exception message.
				LogExec(eLoggerEvent, settingVo, "ERROR", "Upload Empty Request Error - " + e.StackTrace + " - " +e.ToString());

				hcContext.Response.Clear();
				hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Upload Empty Request Error Exception : " + e.Message, (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>");
			}
		}

    }
}
