/*
 * Handles a download preparation request: it checks the request, lets an optional
 * BeforeDownloadEvent handler rewrite paths or supply streams, resolves each requested file to a
 * local, mapped or external location, and replies with a result wrapped in SELRITIX tags. Run
 * reads everything from the HttpContext and parameter table stored by the constructor, so the
 * object must be built first, and Run is its only entry point. Each failure clears the response
 * and writes "[FAIL]" plus a "code|message" string passed through GetEncryptStringCommon with the
 * secureMode and secureKey parameters, then returns. Success writes "[OK]", carrying the resolved
 * path list and total size, or nothing more when the handler supplied stream data. Along the way
 * it sets X-veltetec-cl to the total byte count and, in some single-file cases, X-veltetec-civ.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;

using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.Util;

namespace Com.Obtarix.KUpload.Download
{
	/// <summary>
	/// Holds one request's context and settings and runs the preparation once. It inherits the
	/// response, encryption, logging and file-check helpers it calls from CommonUtils.
	/// </summary>
	public class PrepareRequest : CommonUtils
	{
		private HttpContext hcContext = null;
		/// <summary>
		/// Optional handler called before any path is resolved. When null, the requested paths are
		/// used as sent.
		/// </summary>
		private BeforeDownloadEventDelegate eBeforeDownloadEvent = null;
		private LoggerEventDelegate eLoggerEvent = null;

		/// <summary>
		/// Shared settings object. Run writes the event's zip password and extra HTTP headers back
		/// into it, so later code reading the same SettingVo sees those values.
		/// </summary>
		private SettingVo settingVo = null;
		/// <summary>
		/// Request parameters keyed by short names such as "krv", "k30" and "secureMode". Single
		/// values are read by casting to string, and lists go through GetParameterValue.
		/// </summary>
		private Hashtable htParameter = null;

		public PrepareRequest(HttpContext pContext, BeforeDownloadEventDelegate pBeforeDownloadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
		{
			this.hcContext = pContext;
			this.eBeforeDownloadEvent = pBeforeDownloadEvent;
			this.eLoggerEvent = pLoggerEvent;
			this.settingVo = pSettingVo;
			this.htParameter = pParameter;
		}

		/// <summary>
		/// Runs the whole preparation and ends by writing exactly one response body. The outer
		/// catch turns any unexpected exception, including a non-numeric "krv", into a 500 failure.
		/// </summary>
		public void Run()
		{
			try
			{
				// File Prepare Validation Check
				string strRequestValidation = (string)this.htParameter["krv"];
	
				// A non-empty "krv" turns on the agent and expiry checks. When it is absent, the
				// request is rejected only if forced validation is configured.
				if(!VeltetecUtils.GetNullOrEmpty(strRequestValidation))
				{
					// UserAgent Check
					string strUserAgent = this.hcContext.Request.UserAgent;
			
					if(this.settingVo.GetRuntimes() == "agent")
					{
						// The upper-cased user agent must begin with the expected marker. IndexOf
						// returning a position other than 0 also fails, so a marker found later in
						// the string is rejected as well.
						if(VeltetecUtils.GetNullOrEmpty(strUserAgent) || strUserAgent.ToUpper().IndexOf("RAONKDEXT5") != 0)
						{
							LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation);

							string strResponseData =  "[FAIL]" + GetEncryptStringCommon("403|Download request validation failed", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

							this.hcContext.Response.Clear();
							this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>" + strResponseData + "</SELRITIX>")));

							return;
						}
					}

					// Request expiry check
					string strNowDate = DateTime.UtcNow.ToString("yyyyMMddHHmmss");

					// Both values are 14-digit yyyyMMddHHmmss numbers in UTC, so comparing them as
					// longs orders them in time. A "krv" earlier than the current second means the
					// request has expired. A value that does not parse throws and reaches the
					// outer catch.
					if(long.Parse(strRequestValidation) < long.Parse(strNowDate))
					{
						LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate);

						string strResponseData =  "[FAIL]" + GetEncryptStringCommon("404|Download request validation failed", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

						this.hcContext.Response.Clear();
						this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>" + strResponseData + "</SELRITIX>")));

						return;
					}
				}
				else if(this.settingVo.GetUseForceRequestValidation())
				{
					LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation);

					string strResponseData =  "[FAIL]" + GetEncryptStringCommon("405|Download request validation failed", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

					this.hcContext.Response.Clear();
					this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>" + strResponseData + "</SELRITIX>")));

					return;
				}
				// File Prepare Validation Check End

				// Number of user-compressed file
				string strUserCompression = (string)this.htParameter["k04"];

				// Any non-empty "k04" sets this flag. The compressibility check later also needs
				// Convert.ToInt32 of "k04" to be below 10, and a non-numeric value throws there.
				bool boolIsUserCompression = false;

				if(!VeltetecUtils.GetNullOrEmpty(strUserCompression))
				{
					boolIsUserCompression = true;
				}

				// Variables to be used in this method
				string[] aryFilePath = GetParameterValue(htParameter, "k30");
				string[] aryFileName = GetParameterValue(htParameter, "k31");
				string[] aryCustomValue = GetParameterValue(htParameter, "k21");
                string strCompressionYN = (string)this.htParameter["k05"];

				// The count is taken before the event handler can replace aryFilePath. Every later
				// loop relies on the handler keeping the array the same length.
				int intFileCount = aryFilePath.Length;
				long longFileSizeTotal = 0;

				bool boolUseStream = false;
				bool boolStreamLength = false;

				CustomError customError = null;
				
				string strAuthorization = (string)this.htParameter["k43"];
				ArrayList arlHttpHeaders = new ArrayList();
				// "k44" may arrive as one string or as a string array. Both shapes are normalized
				// into aryRequestHttpHeaders, which is passed on to external file checks and
				// compression.
				if (htParameter["k44"] != null)
				{
					if (htParameter["k44"].GetType() == typeof(string))
					{
						arlHttpHeaders.Add((string)htParameter["k44"]);
					}
					else
					{
						string[] requestHttpHeaders = (string[])htParameter["k44"];
						for (int i = 0, len = requestHttpHeaders.Length; i < len; i++)
						{
							arlHttpHeaders.Add(requestHttpHeaders[i]);
						}
					}
				}
				string[] aryRequestHttpHeaders = (string[])arlHttpHeaders.ToArray(typeof(string));

				// Call BeforeDownloadEvent
				if(this.eBeforeDownloadEvent != null)
				{
					try
					{
						EventVo eventVo = new EventVo();

						eventVo.SetContext(this.hcContext);
						eventVo.SetDownloadFilePath(aryFilePath);
						eventVo.SetDownloadFileName(aryFileName);
						eventVo.SetDownloadCustomValue(aryCustomValue);
						eventVo.SetCustomObject(this.settingVo.GetCustomObject());

						// The handler can change the paths, ask for them to be decrypted, set a
						// custom error, a zip password or extra headers, or supply streams or
						// stream lengths. All of these are read back from eventVo below.
						this.eBeforeDownloadEvent(eventVo);

                        aryFilePath = eventVo.GetDownloadFilePath();

						// Decryption rewrites the array returned by the event in place, so later
						// steps see the plain paths.
						if (eventVo.GetPathDecrypt())
						{
							for (int i = 0, len = aryFilePath.Length; i < len; i++)
							{
								aryFilePath[i] = SELRITIXHandler.GetDecryptString(aryFilePath[i]);
							}
						}
						
						customError = eventVo.GetCustomError();
						string zipFilePassword =  eventVo.GetZipFilePassword();
						if (!VeltetecUtils.GetNullOrEmpty(zipFilePassword))
						{
							this.settingVo.SetZipFilePassword(zipFilePassword);
						}
						Hashtable httpHeaders = eventVo.GetAddHttpHeader();
						if (httpHeaders != null)
						{
							this.settingVo.SetAddHttpHeader(httpHeaders);
						}

						// Stream file size
						long[] streamFileLenAry = eventVo.GetDownloadFileStreamLength();

						// Lengths count only when there is exactly one per requested file. For
						// example, 3 paths and lengths {10, 20, 30} give a total of 60 and switch
						// to stream-length mode, which skips both stream handling and path
						// resolution.
						if (streamFileLenAry != null && intFileCount == streamFileLenAry.Length)
						{
							// File size sum
							for(int i=0;i<intFileCount;i++)
							{
								longFileSizeTotal += streamFileLenAry[i];
							}

							boolStreamLength = true;
						}
						
						// Stream value
						Stream[] streamAry = eventVo.GetDownloadFileStream();
						
						// Streams are used only when no matching length array was given. An empty
						// stream array leaves the request on the normal path-resolution route.
						if(!boolStreamLength && streamAry != null && streamAry.Length != 0)
						{
							boolUseStream = true;

							// How many files do you have?
							if(intFileCount == 1)
							{
								// File size sum
								longFileSizeTotal += streamAry[0].Length;

								// CIV check
								if(boolIsUserCompression && Convert.ToInt32(strUserCompression) < 10)
								{
									// The rate threshold from "k28" defaults to 0 when the
									// parameter is missing.
									double dblCompressionRate = 0;

									string strCompressionRate = (string)this.htParameter["k28"];

									if(!VeltetecUtils.GetNullOrEmpty(strCompressionRate))
									{
										dblCompressionRate = Convert.ToDouble(strCompressionRate);
									}

									byte[] byteArray = new Byte[StaticVariables.iBufferSizeCompressRate];
									int iBufferSize = StaticVariables.iBufferSizeCompressRate;

									// Only the first StaticVariables.iBufferSizeCompressRate bytes
									// of the stream are read as the sample for
									// GetCompressRateValue, together with the stream's full
									// length.
									streamAry[0].Read(byteArray, 0, iBufferSize);

									if(GetCompressRateValue(this.eLoggerEvent, this.hcContext, this.settingVo, strUserCompression, null, byteArray, longFileSizeTotal) >= dblCompressionRate)
									{
										this.hcContext.Response.AddHeader("X-veltetec-civ", "1");
									}
									else
									{
										this.hcContext.Response.AddHeader("X-veltetec-civ", "0");
									}
								}

								// The handler's single stream is closed here after its length and
								// sample are taken, so it cannot be read again later.
								streamAry[0].Close();
							}
							else
							{
								// Proceed with compression
								if(strCompressionYN == "1")
								{
									string[] aryPath = GetParameterValue(htParameter, "k31");

									// With compression requested, the total becomes whatever
									// CompressionFiles returns, replacing the sum of lengths. The
									// names from "k31" are passed as the entry names.
									longFileSizeTotal = CompressionFiles(hcContext, settingVo, htParameter, null, streamAry, aryPath, null);
								}
								else
								{
									for(int i=0;i<intFileCount;i++)
									{
										// File size sum
										longFileSizeTotal += streamAry[i].Length;

										streamAry[i].Close();
									}
								}
							}
						}
					}
					catch(Exception ex)
					{
						// Any exception from the handler or from stream handling stops the request
						// with code 100 and the exception message.
						LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "BeforeDownloadEvent Exception : " + ex.ToString());
						string strEventError = "100|BeforeDownloadEvent Exception : " + ex.Message;
						strEventError = "[FAIL]" + GetEncryptStringCommon(strEventError, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]);

						this.hcContext.Response.Clear();
						this.hcContext.Response.Write(GetResponseString(hcContext, htParameter, ("<SELRITIX>" + strEventError + "</SELRITIX>")));

						return;
					}
				}

				// CustomError
				if(customError != null)
				{
					// A handler-set error is sent as its own "code|message" pair. This happens
					// after the handler has run, but before any path is resolved.
					string strErrorMessage =  customError.GetErrorCode() + "|" + customError.GetErrorMessage();
					
					LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Custom Error : " + strErrorMessage);
			
					this.hcContext.Response.Clear();
					this.hcContext.Response.Write(GetResponseString(hcContext, htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strErrorMessage, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));
					
					return;
				}
				
				string strFilePath = string.Empty;
				string strCompressionChange = string.Empty;

				// Files are resolved from paths only when the handler supplied neither stream
				// lengths nor streams.
				if(!boolStreamLength && !boolUseStream)
				{
					for(int i=0;i<intFileCount;i++)
					{
                        string strFileTempPath = aryFilePath[i];

                        string strDomain = this.hcContext.Request.Url.Scheme + "://" + this.hcContext.Request.Url.Authority;
				
						LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strDomain : " + strDomain);
				
                        string strDownloadRootPath = this.settingVo.GetDownloadRootPath();
				
						LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strFilePath : " + strFileTempPath);

						bool boolIsExistFile = false;
						string strFileTempServerPath = string.Empty;

						// First try: the configured download root joined directly to the path.
						// This runs only when no "k43" authorization is set and the path is
						// non-empty and does not start with "http".
						if (VeltetecUtils.GetNullOrEmpty(strAuthorization) && !strFileTempPath.StartsWith("http") && strFileTempPath != "")
						{
							LogExec(this.eLoggerEvent, this.settingVo, "INFO", "physicalpath Check start");
							
                            strFileTempServerPath = strDownloadRootPath + strFileTempPath;
					
                            LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strFilePath(After) : " + strFileTempServerPath );
					
                            if (File.Exists(strFileTempServerPath))
                            {
                                boolIsExistFile = true;
                                strFileTempPath = strFileTempServerPath;
                                longFileSizeTotal += new FileInfo(strFileTempServerPath).Length;
                            }

                            if (!boolIsExistFile) { LogExec(this.eLoggerEvent, this.settingVo, "INFO", "Not found file of physicalpath on server"); }
                        }

						if(!boolIsExistFile)
                        {
						    int intIndex = -1;

						    if(VeltetecUtils.GetNullOrEmpty(strAuthorization) && strFileTempPath != "")
						    {
							    LogExec(this.eLoggerEvent, this.settingVo, "INFO", "virtualpath Check start");

							    strFileTempServerPath = strFileTempPath.Replace("http://", "");
							    strFileTempServerPath = strFileTempServerPath.Replace("https://", "");

							    intIndex = strFileTempServerPath.IndexOf("/");

							    if(intIndex > -1)
							    {
								    strFileTempServerPath = strFileTempServerPath.Substring(intIndex);
							    }

                                try
                                {
                                    strFileTempServerPath = this.hcContext.Request.MapPath(strDownloadRootPath + strFileTempServerPath);
                                }
                                catch
                                {
                                    // MapPath can throw on paths it refuses to map. The empty
                                    // result then makes this try count as not found.
                                    strFileTempServerPath = "";
                                }

							    LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strFilePath(Final) : " + strFileTempServerPath );
						
							    if(!VeltetecUtils.GetNullOrEmpty(strFileTempServerPath))
							    {
								    if(File.Exists(strFileTempServerPath))
								    {
									    boolIsExistFile = true;
									    strFileTempPath = strFileTempServerPath;
									    longFileSizeTotal += new FileInfo(strFileTempServerPath).Length;
								    }
							    }

							    if(!boolIsExistFile) { LogExec(this.eLoggerEvent, this.settingVo, "INFO", "Not found file of virtualpath on server"); }
						    }

						    if(!boolIsExistFile)
						    {
							    string strExternalDownloadFilePath = "";

							    if ( this.settingVo.GetUseExternalDownload() && strFileTempPath != "" )
							    {
								    LogExec(this.eLoggerEvent, this.settingVo, "INFO", "outsidepath Check start");

								    // A non-URL path is made absolute against the current domain,
								    // and any text before its first "/" is dropped. For example,
								    // "docs/a.txt" becomes strDomain + "/a.txt", and "a.txt"
								    // becomes strDomain + "/a.txt".
								    if ( !strFileTempPath.StartsWith("http") )
								    {
									    intIndex = strFileTempPath.IndexOf("/");
									
									    if ( intIndex > -1 )
									    {
										    strFileTempPath = strDomain + strFileTempPath.Substring(intIndex);
									    }
									    else
									    {
										    strFileTempPath = strDomain + "/" + strFileTempPath;
									    }
								    }

								    if ( strFileTempPath.StartsWith("http") )
								    {
									    // Check allow to download a file from other domain for security reason
									    string strResultUserValidationExternal = AllowExternalDownloadUrlCheck(this.eLoggerEvent, this.settingVo, strFileTempPath, strDomain, strAuthorization);
							
									    // fail to download a file from another domain for security reason
									    if ( !VeltetecUtils.GetNullOrEmpty(strResultUserValidationExternal) )
									    {
										    this.hcContext.Response.Clear();
										    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strResultUserValidationExternal, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));

										    return;
									    }

								        // A non-empty result from CheckExternalWebFile is expected
								        // to hold a path and a size separated by
								        // StaticVariables.strVertical. Those are split out below.
								        strExternalDownloadFilePath = CheckExternalWebFile(eLoggerEvent, strFileTempPath, this.hcContext, this.settingVo, aryRequestHttpHeaders);
								    }

                                    LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strFilePath(After) : " + strFileTempPath );
							    }

							    if(VeltetecUtils.GetNullOrEmpty(strExternalDownloadFilePath))
							    {
								    // fail if the downloaded file does not exist
								    bool boolDownloadZipFileAllow = this.settingVo.GetZipFailFileAllow();

								    // A missing file is tolerated only in a multi-file request
								    // with ZipFailFileAllow set. Its slot is left empty and the
								    // loop moves on. Otherwise the request fails with 017.
								    if(intFileCount > 1 & boolDownloadZipFileAllow)
								    {
									    // If download itself is failed in download compressed file, continue to next file to download
									    strFileTempPath =  "";
								    }
								    else
								    {
									    LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "File to download does not exist - FilePath : " + strFileTempPath);

									    this.hcContext.Response.Clear();
									    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon("017|File to download does not exist", (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));
									    
									    return;
								    }
							    }
							    else
							    {
								    String[] arrExternalDownloadFilePath = strExternalDownloadFilePath.Split(StaticVariables.strVertical);

								    // The path returned by the external check replaces the URL,
								    // and the second piece is added to the total size.
								    strFileTempPath = arrExternalDownloadFilePath[0];
								    longFileSizeTotal += Convert.ToInt64(arrExternalDownloadFilePath[1]);
							    }
						    }
					    }

					    if(boolIsExistFile)
					    {
						    // These three checks run only for files found on the server through
						    // the first or second try, and only without "k43". Files resolved
						    // externally skip them. The first failing check ends the request with
						    // its message.
						    if(VeltetecUtils.GetNullOrEmpty(strAuthorization) && !strFileTempPath.StartsWith("http"))
						    {
							    string strFilePrepareError = CheckFilePath(eLoggerEvent, this.settingVo, strFileTempPath);

							    if(!VeltetecUtils.GetNullOrEmpty(strFilePrepareError))
							    {
								    this.hcContext.Response.Clear();
								    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strFilePrepareError, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));

								    return;
							    }

							    string strCheckFileExtension = CheckDownloadFileExtension(eLoggerEvent, this.settingVo, strFileTempPath);

							    if(!VeltetecUtils.GetNullOrEmpty(strCheckFileExtension))
							    {
								    this.hcContext.Response.Clear();
								    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strCheckFileExtension, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));

								    return;
							    }

							    string strDirectoryPathError = AllowDirectoryPathCheck(eLoggerEvent, this.settingVo, strFileTempPath, "D");

							    if(!VeltetecUtils.GetNullOrEmpty(strDirectoryPathError))
							    {
								    this.hcContext.Response.Clear();
								    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strDirectoryPathError, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));

								    return;
							    }
						    }
					    }

					    // The resolved path, or "" for a tolerated missing file, is written back
					    // so CompressionFiles receives the final locations.
					    aryFilePath[i] = strFileTempPath;

					    // Compile downloadable file paths for fail compression.
					    if(i != 0)
					    {
                            // Paths are joined with a form feed. For example, "a" and "b" give
                            // "a\fb", and a skipped file leaves an empty piece in place.
                            strFilePath += StaticVariables.strFormfeed.ToString();
                        }

						strFilePath += strFileTempPath;
				    }
				
				    if(intFileCount > 1)
				    {
					    if(strCompressionYN == "1")
                        {
						    string[] aryPath = GetParameterValue(htParameter, "k31");

						    // For several files with "k05" equal to "1", the total becomes the
						    // return value of CompressionFiles instead of the summed sizes.
						    longFileSizeTotal = CompressionFiles(hcContext, settingVo, htParameter, aryFilePath, null, aryPath, aryRequestHttpHeaders);
					    }
				    }
				    else if(boolIsUserCompression && Convert.ToInt32(strUserCompression) < 10)
				    {
					    double dblCompressionRate = 0;

					    string strCompressionRate = (string)this.htParameter["k28"];
						
					    if(!VeltetecUtils.GetNullOrEmpty(strCompressionRate))
					    {
						    dblCompressionRate = Convert.ToDouble(strCompressionRate);
					    }

					    // This single-file check uses the resolved path rather than a byte sample.
					    // Its outcome is sent both as the X-veltetec-civ header and as the extra
					    // field appended to the response body.
					    if(GetCompressRateValue(this.eLoggerEvent, this.hcContext, this.settingVo, strUserCompression, strFilePath, null, longFileSizeTotal) >= dblCompressionRate)
					    {
						    this.hcContext.Response.AddHeader("X-veltetec-civ", "1");

                            strCompressionChange = "1";
                        }
					    else
					    {
						    this.hcContext.Response.AddHeader("X-veltetec-civ", "0");

                            strCompressionChange = "0";
                        }
				    }
			    }

				// X-veltetec-cl
				this.hcContext.Response.AddHeader("X-veltetec-cl", longFileSizeTotal.ToString());

				LogExec(this.eLoggerEvent, this.settingVo, "INFO", "File Prepare OK");
		
				// Writing the result to the browser
				this.hcContext.Response.Clear();

				if(!boolStreamLength && !boolUseStream)
				{
                    // The body becomes paths, then strVertical and the total size, optionally
                    // followed by strVertical and the civ outcome. For example: "a\fb" + separator
                    // + "2048".
                    strFilePath += StaticVariables.strVertical.ToString() + longFileSizeTotal.ToString();

                    if(!VeltetecUtils.GetNullOrEmpty(strCompressionChange))
                    {
					    strFilePath += StaticVariables.strVertical.ToString() + strCompressionChange;
				    }

                    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[OK]" + GetEncryptStringCommon(strFilePath, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));
                }
                else
                {
                    // In stream modes the client receives no path list, only the bare "[OK]"
                    // marker.
                    this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, "<SELRITIX>[OK]</SELRITIX>"));
                }
            }
			catch(Exception ex)
			{
				// Both the stack trace and the full exception text are logged. Only the exception
				// message goes back to the client, under code 500.
				LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "Download Prepare Request Error - " + ex.StackTrace + " - " + ex.ToString());

				string strPrepareError = "500|Download Prepare Request Error Exception : " + ex.Message;

				this.hcContext.Response.Clear();
				this.hcContext.Response.Write(GetResponseString(this.hcContext, this.htParameter, ("<SELRITIX>[FAIL]" + GetEncryptStringCommon(strPrepareError, (string)this.htParameter["secureMode"], (string)this.htParameter["secureKey"]) + "</SELRITIX>")));
			}
		}

	}
}
