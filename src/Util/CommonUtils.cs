/*
 * Provides static helpers for a web upload and download handler. They cover logging, temp-folder
 * resolution, reversible string encoding and AES encryption, upload target paths with
 * duplicate-name numbering, streaming a local file, remote URL or caller stream to the HTTP
 * response, building zip archives and validating names, paths and URLs against settings. Nearly
 * every helper reads its configuration from a SettingVo passed in by the caller, and the request
 * values come from a Hashtable keyed by short codes such as k12 or k16. The static log4net logger
 * is the only state kept between calls. Download progress and HMAC results are shared through
 * HttpContext.Application, or through empty marker files whose names carry the status, handled by
 * DownloadStatusInfoReadWrite. GetTempPath resolves and creates the temp root, but several helpers
 * read pSettingVo.GetTempPath() directly.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;
using System.Collections;
using System.Diagnostics;
using Com.Obtarix.Util;
using Ionic.Zip;
using Ionic.Zlib;

namespace Com.Obtarix.KUpload.Util {
	/// <summary>
	/// Every member is static and most are protected, so derived handler classes call them
	/// directly. The cached logger below is the only field, so no per-instance state exists.
	/// </summary>
	public class CommonUtils {
		/// <summary>
		/// Holds the log4net logger, resolved by reflection on first use so log4net is not a
		/// compile-time dependency. It is typed as object and shared by every request and thread
		/// once set.
		/// </summary>
		private static object oLog4NetLogger;

		/// <summary>
		/// Writes one log entry, but only when the settings enable debug mode. Log type "C" appends
		/// to a daily text file through WriteLogFile, "L" forwards to log4net, and any other type
		/// writes nothing. Every failure inside is swallowed, so logging never interrupts the
		/// caller.
		/// </summary>
		protected static void LogExec(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pLogMode, string pLogText) {
			bool bDebugMode = pSettingVo.GetIsDebugMode();
			string sLogType = pSettingVo.GetLogType();
			string sLogFilePath = pSettingVo.GetLogFilePath();

			// Nothing below runs when debug mode is off, including the logger event handler.
			if (bDebugMode) {
				string sLogAddText = pSettingVo.GetLogAddText();
				// The configured prefix is added before either branch, so file lines, log4net
				// entries and the event handler all see the prefixed text.
				pLogText = sLogAddText + pLogText;
				if (sLogType == "C") {
					string sLogLevel = pSettingVo.GetLogLevel();
					// This timestamp only prefixes the line. WriteLogFile picks the file name from
					// its own separate date.
					string sLogDate = DateTime.Now.ToString ("yyyy:MM:dd-HH:mm:ss");
					WriteLogFile (pLoggerEvent, sLogDate, pLogMode, sLogLevel, pLogText, sLogFilePath);
				} else if (sLogType == "L") {
					bool bWriteFlag = true;
					// The optional handler can rewrite the mode and text and can veto the write
					// through the EventVo write flag. If it throws, the values set before the call
					// stay in effect and bWriteFlag remains true, so the entry is still written.
					if (pLoggerEvent != null) {
						try {
							EventVo oEventVo = new EventVo ();
							oEventVo.SetLogMode (pLogMode);
							oEventVo.SetLogText (pLogText);
							pLoggerEvent (oEventVo);
							pLogMode = oEventVo.GetLogMode ();
							pLogText = oEventVo.GetLogText ();
							bWriteFlag = oEventVo.GetLogWriteFlag ();
						}
						catch (Exception) {
						}
					}
                    if (bWriteFlag)
                    {
                        try
                        {
                            MethodInfo mi;
                            // Resolution happens only while the field is still null. If log4net
                            // cannot be loaded, the field stays null, the GetType call further
                            // down throws, the outer catch swallows it, and the entry is dropped
                            // quietly.
                            if (oLog4NetLogger == null)
                            {
                                // An assembly-qualified name makes Type.GetType return null rather
                                // than throw when the log4net assembly is absent.
                                Type logMngType = Type.GetType("log4net.LogManager, log4net");
                                if (logMngType != null)
                                {
                                    // The GetLogger(Type) overload is chosen, and it is always
                                    // passed typeof(CommonUtils), so every entry from every caller
                                    // goes to one logger name.
                                    MethodInfo getLoggerMethodInfo = logMngType.GetMethod("GetLogger", new Type[] { typeof(System.Type) });
                                    if (getLoggerMethodInfo != null)
                                    {
                                        oLog4NetLogger = getLoggerMethodInfo.Invoke(null, new object[] { typeof(CommonUtils) });
                                    }
                                }
                            }
                            mi = null;
                            // The mode is upper-cased, so "info" and "INFO" behave the same. A
                            // mode outside the five cases leaves mi null; the Invoke below then
                            // throws and the catch drops the entry.
                            switch (pLogMode.ToUpper())
                            {
                                case "FATAL":
                                    mi = oLog4NetLogger.GetType().GetMethod("Fatal", new Type[] { typeof(string) });
                                    break;
                                case "ERROR":
                                    mi = oLog4NetLogger.GetType().GetMethod("Error", new Type[] { typeof(string) });
                                    break;
                                case "WARN":
                                    mi = oLog4NetLogger.GetType().GetMethod("Warn", new Type[] { typeof(string) });
                                    break;
                                case "INFO":
                                    mi = oLog4NetLogger.GetType().GetMethod("Info", new Type[] { typeof(string) });
                                    break;
                                case "DEBUG":
                                    mi = oLog4NetLogger.GetType().GetMethod("Debug", new Type[] { typeof(string) });
                                    break;
                            }
                            // Invokes the matching string overload, such as Info(string), on the
                            // reflected logger instance.
                            mi.Invoke(oLog4NetLogger, new Object[] { pLogText });
                        }
                        catch {
                        }
                    }
				}
			}
		}

        private static void WriteDebug(string pLogDate, string pLogMode, string pLogText) {
            
        }

		/// <summary>
		/// Appends one line to pFilePath/yyyy-MM-dd.log, creating the folder first. It tags the
		/// line with the caller's location, lets the event handler adjust or veto the entry, and
		/// filters by the configured level. Every exception is swallowed.
		/// </summary>
		private static void WriteLogFile (LoggerEventDelegate pLoggerEvent, string pLogDate, string pLogMode, string pLogLevel, string pLogText, string pFilePath) {
			StreamWriter log;

			try {
				// CreateDirectory also creates any missing parent folders, so a deep log path
				// configured in the settings works on first use.
				if (!Directory.Exists(pFilePath)) {
					Directory.CreateDirectory(pFilePath);
				}

				DateTime dt = DateTime.Now;
				// Each calendar day gets its own file, named by the current date rather than by
				// pLogDate.
				string strLogTime = dt.ToString ("yyyy-MM-dd");
				String FilePath = string.Format ("{0}.log", strLogTime);

				// The file is opened in append mode, and created if missing, before the level
				// filter runs. A filtered-out entry therefore still creates an empty daily file.
				log = new StreamWriter (Path.Combine (pFilePath, FilePath), true, Encoding.UTF8); 

				// Passing true captures file and line information. Frame 0 is this method, frame 1
				// is LogExec and frame 2 is the code that called LogExec, which is the location
				// recorded in the line.
				StackTrace sTrace = new StackTrace (true);
				StackFrame[] sFrames = sTrace.GetFrames ();

				string strPathInfo = string.Empty;
				// More than three frames are required before frame 2 is read. Otherwise the
				// location part stays empty. GetFileLineNumber returns 0 when no symbol
				// information is available.
				if (sFrames.Length > 3) {
					MethodBase mb = sFrames [2].GetMethod ();
					int iLine = sFrames [2].GetFileLineNumber ();

					Type reflectedType = mb.ReflectedType;
					string NameSpace = reflectedType.Namespace;
					strPathInfo = NameSpace + " " + reflectedType.Name + " " + mb.Name + " line:" + iLine.ToString () + " ";
				}

				// This handler call differs from the one in LogExec because it also receives the
				// timestamp and the location string, and it may replace both.
				bool bWriteFlag = true;
				if (pLoggerEvent != null) {
					try {
						EventVo oEventVo = new EventVo ();
						oEventVo.SetLogMode (pLogMode);
						oEventVo.SetDatetime (pLogDate);
						oEventVo.SetPathInfo (strPathInfo);
						oEventVo.SetLogText (pLogText);
						pLoggerEvent (oEventVo);
						pLogMode = oEventVo.GetLogMode ();
						pLogDate = oEventVo.GetDatetime ();
						strPathInfo = oEventVo.GetPathInfo ();
						pLogText = oEventVo.GetLogText ();
						bWriteFlag = oEventVo.GetLogWriteFlag ();
					}
					catch (Exception) {
					}
				}

				if (bWriteFlag) {
					// This is the level filter. A level of FATAL writes only FATAL. ERROR writes
					// FATAL and ERROR. WARN writes every mode except INFO and DEBUG. INFO writes
					// everything except DEBUG. DEBUG writes everything. Any other level writes
					// nothing. For example, level ERROR with mode WARN matches no clause, so
					// nothing is written.
					if ((((pLogLevel == "FATAL" && pLogMode == "FATAL") || (pLogLevel == "ERROR" && (pLogMode == "FATAL" | pLogMode == "ERROR")) ||
					     (pLogLevel == "WARN" && (pLogMode != "INFO" && pLogMode != "DEBUG")) || (pLogLevel == "INFO" && pLogMode != "DEBUG") || (pLogLevel == "DEBUG")))) {
						// Builds "date location mode text". A space is appended whenever the text
						// so far is non-empty. With an empty date and location the line is "INFO
						// text". With a date but an empty location, two spaces follow the date.
						string strLogText = pLogDate;
						if (strLogText != "") {
							strLogText += " ";
						}
						strLogText += strPathInfo;
						if (strLogText != "") {
							strLogText += " ";
						}
						strLogText += pLogMode;
						if (strLogText != "") {
							strLogText += " ";
						}
						strLogText += pLogText;

						log.WriteLine (strLogText);
					}
				}

				// The writer is closed on the normal path. Close already disposes a StreamWriter,
				// so the Dispose call adds nothing further.
				log.Close ();
				log.Dispose ();
			}
			catch {
			}
		}

		/// <summary>
		/// Resolves the temp root in four steps: the configured temp path, then
		/// physicalPath/raonktemp, then the mapped virtualPath/raonktemp, then the application's
		/// "./temp". It logs which fallback was used, creates the folder and returns it. The result
		/// is not written back into the settings.
		/// </summary>
		protected static string GetTempPath (LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, HttpContext pContext) {
			string tempPath = pSettingVo.GetTempPath ();
            // First fallback: the configured temp path is null or empty, so a raonktemp folder
            // under the physical upload path is used.
            if (VeltetecUtils.GetNullOrEmpty (tempPath)) {
                string physicalPath = pSettingVo.GetPhysicalPath ();
                if (!VeltetecUtils.GetNullOrEmpty(physicalPath)) {
                    tempPath = Path.Combine(physicalPath, "raonktemp");
                    LogExec(pLoggerEvent, pSettingVo, "INFO", "Make Temp Path 1 - " + tempPath);
                }
			}
			// Mapping goes through HttpContext.Current rather than pContext, so this step needs a
			// live request on the current thread.
			if (VeltetecUtils.GetNullOrEmpty (tempPath)) {
				string virtualPath = pSettingVo.GetVirtualPath ();
                if (!VeltetecUtils.GetNullOrEmpty(virtualPath)) {
                    tempPath = Path.Combine(HttpContext.Current.Server.MapPath(virtualPath), "raonktemp");
                    LogExec(pLoggerEvent, pSettingVo, "INFO", "Make Temp Path 2 - " + tempPath);
                }
			}
			// This last resort always produces a path, so the method never returns an empty
			// string.
			if (VeltetecUtils.GetNullOrEmpty (tempPath)) {
				tempPath = Path.Combine(HttpContext.Current.Server.MapPath("./"), "temp");
                LogExec(pLoggerEvent, pSettingVo, "INFO", "Make Temp Path 3 - " + tempPath);
            }
			// The folder is created before returning, so callers can write into it straight away.
			CreateFolder (tempPath);
			return tempPath;
		}

		protected static void CreateFolder (string directorypath) {
			if (!Directory.Exists (directorypath)) {
				Directory.CreateDirectory (directorypath);
			}
		}

		/// <summary>
		/// Appends one folder level to pTempPath using the configured separator and makes sure it
		/// exists. An empty name returns pTempPath itself. A null name appends only the separator,
		/// because null concatenates as empty. The settings argument is not used.
		/// </summary>
		protected static string GetTempFolder (SettingVo pSettingVo, string pTempPath, string pDirectoryName) {
			string strTempPath = pTempPath;
            char cPathChar = StaticVariables.cPathChar;
            // Only an exactly empty string skips the append, so a whitespace-only name still
            // creates a folder level.
            if (pDirectoryName != "") {
				strTempPath = strTempPath + cPathChar + pDirectoryName;
			}
			CreateFolder (strTempPath);
			return (strTempPath);
		}

		/// <summary>
		/// Produces a transport form of pStr. Modes null, "1" and "3" give Base64 plus inserted
		/// marker characters. Modes "2" and "4" give AES-128 ciphertext prefixed with "_". Any
		/// other mode returns the input with only the "+" escape applied. GetDecryptStringCommon
		/// reverses these steps.
		/// </summary>
		protected static string GetEncryptStringCommon (string pStr, string pEncryptMode, string pSecureKey) {
			string strValue = pStr;

			// A null mode is treated like "1", whereas the decrypt method does nothing for a null
			// mode.
			if (pEncryptMode == null || pEncryptMode == "1" || pEncryptMode == "3") {
				strValue = VeltetecUtils.Base64Encoding(strValue);

				// Encoded values of 10 or more characters receive seven fragments at positions
				// taken from the static tables. The first three positions are reused for the last
				// three inserts, and the inserts happen in this exact order, which the decrypt
				// method unwinds in reverse.
				if (strValue.Length >= 10) {
					int[] aryEdsk1 = StaticVariables.aryEdsk1;
                    String[] aryEdsk2 = StaticVariables.aryEdsk2;
					strValue = strValue.Insert(aryEdsk1[0], aryEdsk2[0]);
					strValue = strValue.Insert(aryEdsk1[1], aryEdsk2[1]);
					strValue = strValue.Insert(aryEdsk1[2], aryEdsk2[2]);
					strValue = strValue.Insert(aryEdsk1[3], aryEdsk2[3]);
					strValue = strValue.Insert(aryEdsk1[0], aryEdsk2[4]);
					strValue = strValue.Insert(aryEdsk1[1], aryEdsk2[5]);
					strValue = strValue.Insert(aryEdsk1[2], aryEdsk2[6]);
				} else if (strValue.Length > 0) {
					// Values of 1 to 9 characters instead get "$" before the last character and
					// "#" at the front. For example, "abcd" becomes "abc$d" and then "#abc$d", two
					// characters longer. An empty value is left unchanged.
					strValue = strValue.Insert(strValue.Length - 1, "$");
					strValue = strValue.Insert(0, "#");
				}
			} else if (pEncryptMode == "2" || pEncryptMode == "4") {
				try {
					// The key text is the first 14 characters of the secure key if one is given,
					// otherwise of the server version string. A source shorter than 14 characters
					// makes Substring throw, which lands in the catch and yields just "_".
					string sKey = StaticVariables.strServerVersion.Substring(0, 14);
					if (!String.IsNullOrEmpty(pSecureKey)) {
						sKey = pSecureKey.Substring(0, 14);
					}

					// The array length has to match the 128-bit key size set below, otherwise
					// assigning Key throws. Array.Copy takes the shorter length. With a 16-byte
					// array, a 14-character ASCII key fills bytes 0 to 13 and leaves the last two
					// bytes zero.
					byte[] keyArr = new byte[StaticVariables.iCipherKeySize128];
					byte[] keyStrArr = Encoding.UTF8.GetBytes(sKey);
					Array.Copy(keyStrArr, keyArr, Math.Min(keyArr.Length, keyStrArr.Length));

					RijndaelManaged rijndael = new RijndaelManaged();
					rijndael.KeySize = 128;
					rijndael.BlockSize = 128;
					rijndael.Mode = CipherMode.CBC;
					rijndael.Padding = PaddingMode.PKCS7;
					rijndael.Key = keyArr;
					// The key bytes also serve as the IV. The decrypt method derives both the same
					// way, which the round trip depends on.
					rijndael.IV = keyArr;

					// Output is written through a CryptoStream into memory, so the whole
					// ciphertext is available as one byte array.
					ICryptoTransform encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);
					using (MemoryStream memory = new MemoryStream())
					using (CryptoStream csEnc = new CryptoStream(memory, encryptor, CryptoStreamMode.Write)) {
						byte[] stringArr = Encoding.UTF8.GetBytes(strValue);
						csEnc.Write(stringArr, 0, stringArr.Length);
						// FlushFinalBlock emits the PKCS7 padding block. Without it the last
						// partial block would be missing and decryption would fail.
						csEnc.FlushFinalBlock();
						csEnc.Close();

						// The ciphertext bytes are turned into text by the cipher helper, and any
						// NUL characters are removed from the result.
						strValue = VeltetecCipher.Encode(memory.ToArray()).Replace("\0", "");
						memory.Close();
					}
				} catch (Exception) {
					strValue = ""; // 암호화하지 못한 평문은 내보내지 않는다
				}
				// The "_" prefix is added even when encryption failed, so a failure returns
				// exactly "_".
				strValue = "_" + strValue;
			}
            // Every "+" is written as "%2B", in all modes. The decrypt method restores it before
            // any other decoding step.
            strValue = strValue.Replace("+", "%2B");
            return (strValue);
		}

		/// <summary>
		/// Reverses GetEncryptStringCommon. It first strips spaces, CR and LF and turns "%2B" back
		/// into "+", then undoes the marker scheme for modes "1"/"3" or AES-decrypts for "2"/"4".
		/// Other modes, including null, return the cleaned string.
		/// </summary>
		protected static string GetDecryptStringCommon (string pStr, string pDecryptMode, string pSecureKey) {
			string strValue = pStr;

            // Spaces and line breaks are removed before decoding, so a value that was wrapped or
            // had "+" turned into a space in transit is still accepted.
            strValue = strValue.Replace(" ", "");
            strValue = strValue.Replace("\r", "");
            strValue = strValue.Replace("\n", "");
            strValue = strValue.Replace("%2B", "+");

            if (pDecryptMode == "1" || pDecryptMode == "3") {
				// The 15-character threshold separates the two encrypt forms. The short form is at
				// most 9 + 2 = 11 characters, while the long form starts from at least 10 encoded
				// characters plus seven inserts.
				if (strValue.Length >= 15) {
					int[] aryEdsk1 = StaticVariables.aryEdsk1;
					// Each removal deletes one character, at the insert positions in reverse
					// order. The last insert comes out first, so the earlier positions still line
					// up.
					strValue = strValue.Remove(aryEdsk1[2], 1);
					strValue = strValue.Remove(aryEdsk1[1], 1);
					strValue = strValue.Remove(aryEdsk1[0], 1);
					strValue = strValue.Remove(aryEdsk1[3], 1);
					strValue = strValue.Remove(aryEdsk1[2], 1);
					strValue = strValue.Remove(aryEdsk1[1], 1);
					strValue = strValue.Remove(aryEdsk1[0], 1);
				}
				else {
					// Removes every "#" and "$" anywhere in the value, not only the two markers
					// the encrypt method added.
					strValue = strValue.Replace("#", "");
					strValue = strValue.Replace("$", "");
				}
				// Base64 decoding runs only after the markers are gone, because the marker
				// characters would otherwise corrupt it.
				strValue = VeltetecUtils.Base64Decoding(strValue);
            }
			else if (pDecryptMode == "2" || pDecryptMode == "4") {
				// Uses the same key derivation, key-as-IV, CBC mode and PKCS7 padding as the
				// encrypt method.
				try {
					string sKey = StaticVariables.strServerVersion.Substring(0, 14);
					if (!String.IsNullOrEmpty(pSecureKey)) {
						sKey = pSecureKey.Substring(0, 14);
					}

					byte[] keyArr = new byte[StaticVariables.iCipherKeySize128];
					byte[] keyStrArr = Encoding.UTF8.GetBytes(sKey);
					Array.Copy(keyStrArr, keyArr, Math.Min(keyArr.Length, keyStrArr.Length));

					RijndaelManaged rijndael = new RijndaelManaged();
					rijndael.KeySize = 128;
					rijndael.BlockSize = 128;
					rijndael.Mode = CipherMode.CBC;
					rijndael.Padding = PaddingMode.PKCS7;
					rijndael.Key = keyArr;
					rijndael.IV = keyArr;

					ICryptoTransform decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);
					using (MemoryStream memory = new MemoryStream())
					using (CryptoStream csEnc = new CryptoStream(memory, decryptor, CryptoStreamMode.Write)) {
						// The cipher helper turns the text form back into ciphertext bytes. Any
						// failure from here to the final block is swallowed, and the cleaned input
						// string is returned unchanged.
						byte[] stringArr = VeltetecCipher.DecodeByte(strValue);
						csEnc.Write(stringArr, 0, stringArr.Length);
						csEnc.FlushFinalBlock();
						csEnc.Close();

						strValue = Encoding.UTF8.GetString(memory.ToArray());
						memory.Close();
					}
				} catch (Exception) {
				}
			}

			// Callers cannot tell a failed decryption apart from a success, except that the result
			// is not the expected plaintext.
			return (strValue);
		}

        /// <summary>
        /// Stores or reads a string in a small file at temp/&lt;guid&gt;/&lt;guid&gt; plus the temp
        /// suffix. "R" returns the Base64-decoded content, or an empty string when the file is
        /// missing. "W" writes the Base64-encoded value. Any other mode does nothing and returns an
        /// empty string.
        /// </summary>
        protected static string FileLocationInfoReadWrite(SettingVo pSettingVo, string pMode, string pGuid, string pNewfilelocation) {
            char cPathChar = StaticVariables.cPathChar;
            string tempPath = pSettingVo.GetTempPath();
            // GetTempFolder creates the guid folder even in read mode, so an "R" call for an
            // unknown guid leaves an empty folder behind.
            string TextFilePath = GetTempFolder(pSettingVo, tempPath, pGuid) + cPathChar + pGuid + StaticVariables.strTempSuffix;

            // A missing file yields an empty string rather than an exception.
            if (pMode == "R") {
                string strTextValue = String.Empty;
                if (File.Exists(TextFilePath)) {
                    strTextValue = VeltetecUtils.Base64Decoding(File.ReadAllText(TextFilePath));
                }
                return strTextValue;
            } else if (pMode == "W") {
                File.WriteAllText(TextFilePath, VeltetecUtils.Base64Encoding(pNewfilelocation));
                return "";
            }
            return "";
        }

        /// <summary>
        /// Works like FileLocationInfoReadWrite but uses the other suffix, so both values can live
        /// in the same guid folder. It also supports "D".
        /// </summary>
        protected static string ShareValueInfoReadWrite(SettingVo pSettingVo, string pMode, string pGuid, string pShareValue) {
            char cPathChar = StaticVariables.cPathChar;
            string tempPath = pSettingVo.GetTempPath();
            string TextFilePath = GetTempFolder(pSettingVo, tempPath, pGuid) + cPathChar + pGuid + StaticVariables.strSVTempSuffix;

            if (pMode == "R") {
                string strTextValue = String.Empty;
                if (File.Exists(TextFilePath)) {
                    strTextValue = VeltetecUtils.Base64Decoding(File.ReadAllText(TextFilePath));
                }
                return strTextValue;
            } else if (pMode == "W") {
                File.WriteAllText(TextFilePath, VeltetecUtils.Base64Encoding(pShareValue));
                return "";
            } else if (pMode == "D") {
                if (File.Exists(TextFilePath)) {
                    File.Delete(TextFilePath);
                }
                return "";
            }
            return "";
        }

		/// <summary>
		/// Builds the absolute target path for an upload and returns it with a flag after the
		/// strVertical separator: "0" means usable, "1" means the name already exists and no
		/// numbering rule applies. An error string is returned instead when the physical path is a
		/// URL or the result falls outside the base folder. The method checks for existing files
		/// but creates no file itself.
		/// </summary>
		protected static string GetFileLocationInfo (LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter, HttpContext pContext, bool pFileNameExec, string pGuid) {
			string tempPath = pSettingVo.GetTempPath ();
			string physicalPath = pSettingVo.GetPhysicalPath ();
			string virtualPath = pSettingVo.GetVirtualPath ();
			char cPathChar = StaticVariables.cPathChar;

			// k14 holds the client's file name. A missing value becomes empty, and the name and
			// extension are split from it.
			string sOriginalFileName = (string) pParameter ["k14"];
			if (sOriginalFileName == null) {
				sOriginalFileName = "";
			}
			string strFileName = VeltetecUtils.GetFileNameOnly (sOriginalFileName);
			string strFileExtensionName = VeltetecUtils.GetFileExtensionEx (sOriginalFileName);

            // The default base is the temp root plus a separator. GetTempFolder with an empty name
            // only makes sure the root exists.
            string tempFolder = GetTempFolder(pSettingVo, tempPath, "") + cPathChar;
            string sBaseFolder = tempFolder;
			// A k17 key that is present, even with an empty value, switches the base to the
			// configured physical path or mapped virtual path. With neither configured, the temp
			// root stays the base.
			string sFileUsePath = (string) pParameter ["k17"];
            if (sFileUsePath != null) {
                if (!VeltetecUtils.GetNullOrEmpty(physicalPath)) {
                    if (physicalPath.IndexOf("http://") == 0 || physicalPath.IndexOf("https://") == 0) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Invalid path value exists in physical path - PhysicalPath : " + physicalPath);
                        return "error|006|Invalid path value exists in physical path" + StaticVariables.strVertical + "0";
                    }
                    tempFolder = physicalPath + cPathChar;
                }
                else if (!VeltetecUtils.GetNullOrEmpty(virtualPath)) {
                    // Unlike GetTempPath, this mapping uses the request passed in.
                    tempFolder = pContext.Request.MapPath(virtualPath) + cPathChar;
                }
                // sBaseFolder is fixed here, before any k17 or k18 sub-folders are added. It is
                // the root that the final containment check compares against.
                sBaseFolder = tempFolder;

                if (!VeltetecUtils.GetNullOrEmpty(sFileUsePath)) {
                    string sFileUsePath2 = string.Empty;
                    // If k17 contains any of : * ? " < > |, the whole sub-path is dropped and
                    // files go straight into the base. Segments such as ".." are not removed here;
                    // the IsPathInsideFolder check at the end rejects results outside the base.
                    if (sFileUsePath.IndexOf(':') < 0 && sFileUsePath.IndexOf('*') < 0 && sFileUsePath.IndexOf('?') < 0 && sFileUsePath.IndexOf('"') < 0 && sFileUsePath.IndexOf('<') < 0 && sFileUsePath.IndexOf('>') < 0 && sFileUsePath.IndexOf('|') < 0) {
                        string sFileUsePath2_dir = string.Empty;
                        // Only "/" separates segments. Empty segments from leading, trailing or
                        // doubled slashes are skipped below.
                        string[] aryFileUsePath = sFileUsePath.Split('/');
                        for (int iFileUsePathIndex = aryFileUsePath.Length, i = 0; i < iFileUsePathIndex; i++) {
                            if (!VeltetecUtils.GetNullOrEmpty(aryFileUsePath[i])) {
                                string sFileUsePath_Node = aryFileUsePath[i].ToLower();
                                // Date tokens are matched case-insensitively and replaced with the
                                // current time. "mm" means month and "mi" means minutes. For
                                // example, "docs/yyyymm/x" becomes docs, then the six-digit
                                // year-month, then x, each followed by the separator.
                                if (sFileUsePath_Node == "yyyy" || sFileUsePath_Node == "mm" || sFileUsePath_Node == "dd" || sFileUsePath_Node == "hh" || sFileUsePath_Node == "mi" || sFileUsePath_Node == "yyyymm" || sFileUsePath_Node == "yyyymmdd" || sFileUsePath_Node == "yyyymmddhh" || sFileUsePath_Node == "yyyymmddhhmi") {
                                    switch (sFileUsePath_Node) {
                                        case "yyyy":
                                            sFileUsePath2_dir += DateTime.Now.ToString("yyyy") + cPathChar;
                                            break;
                                        case "mm":
                                            sFileUsePath2_dir += DateTime.Now.ToString("MM") + cPathChar;
                                            break;
                                        case "dd":
                                            sFileUsePath2_dir += DateTime.Now.ToString("dd") + cPathChar;
                                            break;
                                        case "hh":
                                            sFileUsePath2_dir += DateTime.Now.ToString("HH") + cPathChar;
                                            break;
                                        case "mi":
                                            sFileUsePath2_dir += DateTime.Now.ToString("mm") + cPathChar;
                                            break;
                                        case "yyyymm":
                                            sFileUsePath2_dir += DateTime.Now.ToString("yyyyMM") + cPathChar;
                                            break;
                                        case "yyyymmdd":
                                            sFileUsePath2_dir += DateTime.Now.ToString("yyyyMMdd") + cPathChar;
                                            break;
                                        case "yyyymmddhh":
                                            sFileUsePath2_dir += DateTime.Now.ToString("yyyyMMddHH") + cPathChar;
                                            break;
                                        case "yyyymmddhhmi":
                                            sFileUsePath2_dir += DateTime.Now.ToString("yyyyMMddHHmm") + cPathChar;
                                            break;
                                    }
                                }
                                else {
                                    // Segments that are not date tokens keep their original case
                                    // and are appended as literal folder names.
                                    sFileUsePath2_dir += aryFileUsePath[i] + cPathChar;
                                }
                            }
                        }
                        sFileUsePath2 = sFileUsePath2_dir;
                    }
                    // When k17 was rejected or empty this appends an empty string, leaving the
                    // base unchanged.
                    tempFolder += sFileUsePath2;
                }
            }
            // k18 is an extra sub-path applied after k17. Unlike k17, it goes through no character
            // filter or token expansion.
            string sFileUsePath2Node = (string) pParameter ["k18"];
			if (!VeltetecUtils.GetNullOrEmpty (sFileUsePath2Node)) {
				// A trailing separator is added so later concatenation with a file name forms a
				// proper path.
				if (sFileUsePath2Node.Substring (sFileUsePath2Node.Length - 1) != cPathChar.ToString ()) {
					sFileUsePath2Node += cPathChar;
				}
				// Path.Combine discards tempFolder if k18 is rooted. Such a result is then caught
				// by the containment check.
				tempFolder = Path.Combine (tempFolder, sFileUsePath2Node);
			}

			// Without file-name processing, the original file name becomes one more folder level,
			// and the returned path is that folder.
			if (!pFileNameExec) {
				tempFolder += sOriginalFileName + cPathChar;
			}
			string filePath = tempFolder;
			bool bFileRealUploadNameDuplicate = false;

			// With file-name processing, the final name is chosen here, applying the GUID rule and
			// then the duplicate rules.
			if (pFileNameExec) {
				// The settings value wins even when empty; k15 is consulted only when the setting
				// is null.
				string sFileNameRule = pSettingVo.GetFileNameRule ();
				if (sFileNameRule == null) {
					sFileNameRule = (string) pParameter ["k15"];
				}
				if (!VeltetecUtils.GetNullOrEmpty (sFileNameRule)) {
					// Only the exact value "GUID" replaces the base name with pGuid. The original
					// extension is kept.
					if (sFileNameRule == "GUID") {
						strFileName = pGuid;
					}
				}
				filePath = tempFolder + strFileName + strFileExtensionName;

				// The duplicate handling below runs only when the chosen path already exists on
				// disk.
				if (File.Exists (filePath)) {
					string sFileNameRuleEx = pSettingVo.GetFileNameRuleEx ();
					if (sFileNameRuleEx == null) {
						sFileNameRuleEx = (string) pParameter ["k16"];
					}
					if (!VeltetecUtils.GetNullOrEmpty (sFileNameRuleEx)) {
						string sNumberingSuffix = String.Empty;

						// Rule "i" appends " (1)", " (2)" and so on until the name is free. If
						// report.txt and "report (1).txt" both exist, the result is "report
						// (2).txt".
						if (sFileNameRuleEx == "i") {
							filePath = tempFolder + strFileName + strFileExtensionName;
							int i = 0;
							while (File.Exists (filePath)) {
								i++;

								sNumberingSuffix = " (" + i.ToString () + ")";
								filePath = tempFolder + strFileName + sNumberingSuffix + strFileExtensionName;
							}
						}
						else {
							filePath = tempFolder + strFileName + strFileExtensionName;
							// A rule containing "i" has every "i" replaced by the counter. For
							// example, rule "_i" tries report_1.txt, then report_2.txt.
							if (sFileNameRuleEx.IndexOf ("i") > -1) {
								int i = 0;
								string sCustomNumberingSuffix = String.Empty;
								while (File.Exists (filePath)) {
									i++;

									sCustomNumberingSuffix = sFileNameRuleEx.Replace ("i", i.ToString ());
									filePath = tempFolder + strFileName + sCustomNumberingSuffix + strFileExtensionName;
								}
							}
							else {
								// A rule without "i" is appended again on each try. Rule "_" tries
								// report_.txt, then report__.txt, and so on.
								while (File.Exists (filePath)) {
									sNumberingSuffix += sFileNameRuleEx;
									filePath = tempFolder + strFileName + sNumberingSuffix + strFileExtensionName;
								}
							}
						}
					}
					else {
						// With no rule at all, the existing path is returned unchanged and flagged
						// "1", so the caller decides how to handle the clash.
						bFileRealUploadNameDuplicate = true;
					}
				}
			}

			// This check runs on both the folder result and the file result, and it happens before
			// the duplicate flag is returned.
			if (!IsPathInsideFolder (sBaseFolder, filePath)) {
				LogExec(pLoggerEvent, pSettingVo, "ERROR", "Invalid path value exists in upload path - FilePath : " + filePath);
				return "error|006|Invalid path value exists in upload path" + StaticVariables.strVertical + "0";
			}
			
			// The flag after strVertical tells the caller whether the path refers to a file that
			// already exists.
			if (!bFileRealUploadNameDuplicate) {
				return (filePath + StaticVariables.strVertical + "0");
			}
			else {
				return (filePath + StaticVariables.strVertical + "1");
			}
		}

		/// <summary>
		/// Checks that pPath resolves to somewhere beneath pBaseFolder. Both paths are normalised
		/// with GetFullPath, and the comparison ignores case.
		/// </summary>
		private static bool IsPathInsideFolder (string pBaseFolder, string pPath) {
			string sBase = Path.GetFullPath (pBaseFolder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string sFull = Path.GetFullPath (pPath);
			return sFull.StartsWith (sBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Re-applies the duplicate-name rules to a path that may have been changed after
		/// GetFileLocationInfo ran. It returns the path and flag in the same format as that method.
		/// </summary>
		protected static string BeforeUploadEventPathChange (SettingVo pSettingVo, Hashtable pParameter, string pFilePath, bool pFileNameExec) {
			char cPathChar = StaticVariables.cPathChar;
			string filePath = pFilePath;
			// The path must contain the configured separator. Otherwise LastIndexOf returns -1 and
			// Substring throws.
			string strFilePath = pFilePath.Substring (0, pFilePath.LastIndexOf (cPathChar));
			string strRetPath = pFilePath.Substring (pFilePath.LastIndexOf (cPathChar) + 1);
			string strFileName = VeltetecUtils.GetFileNameOnly (pFilePath);
			string strFileExtensionName = VeltetecUtils.GetFileExtensionEx (pFilePath);
			bool bKSaveFileDuplicate = false;

			// Numbering is considered only when file-name processing is on and the file exists.
			// Otherwise the input path comes back flagged "0".
			if (pFileNameExec && File.Exists(pFilePath)) {
				string sFileNameRuleEx = pSettingVo.GetFileNameRuleEx ();
				if (sFileNameRuleEx == null) {
					sFileNameRuleEx = (string) pParameter ["k16"];
				}
				if (!VeltetecUtils.GetNullOrEmpty (sFileNameRuleEx)) {
					string sNumberingSuffix = "";
					if (sFileNameRuleEx == "i") {
						filePath = strFilePath + cPathChar + strFileName + strFileExtensionName;
						int i = 0;
						while (File.Exists (filePath)) {
							i++;

							sNumberingSuffix = " (" + i.ToString () + ")";
							filePath = strFilePath + cPathChar + strFileName + sNumberingSuffix + strFileExtensionName;
						}
					}
					else {
						filePath = strFilePath + cPathChar + strFileName + strFileExtensionName;
						if (sFileNameRuleEx.IndexOf ("i") > -1) {
							int i = 0;
							string sCustomNumberingSuffix = String.Empty;
							while (File.Exists (filePath)) {
								i++;

								sCustomNumberingSuffix = sFileNameRuleEx.Replace ("i", i.ToString ());
								filePath = strFilePath + cPathChar + strFileName + sCustomNumberingSuffix + strFileExtensionName;
							}
						}
						else {
							while (File.Exists (filePath)) {
								sNumberingSuffix += sFileNameRuleEx;
								filePath = strFilePath + cPathChar + strFileName + sNumberingSuffix + strFileExtensionName;
							}
						}
					}
				}
				else {
					// With no rule, the existing path is returned with flag "1", the same as in
					// GetFileLocationInfo.
					bKSaveFileDuplicate = true;
				}
			}
			
			// The result is built from the folder, the base name, any suffix and the extension, so
			// the folder part of the path is preserved.
			if (!bKSaveFileDuplicate) {
				return (filePath + StaticVariables.strVertical + "0");
			}
			else {
				return (filePath + StaticVariables.strVertical + "1");
			}
		}

		/// <summary>
		/// Encodes a file name for a Content-Disposition header according to the browser. IE,
		/// Trident and Edge get URL encoding, with a length-limited form for IE below 8. Most other
		/// non-Chrome browsers get URL encoding with %20 for spaces. Chrome gets only its non-ASCII
		/// characters percent-encoded.
		/// </summary>
		protected static string GetHeaderFileName (HttpContext hcContext, string fileName) {
			string headerFileName = fileName;
			// A request without a User-Agent makes ToLower throw, and nothing in this method
			// catches it.
			string strUserAgent = hcContext.Request.UserAgent.ToLower ();

			// "edge/" matches the older Edge token. Chromium-based Edge reports "edg/" and so
			// falls through to the checks below.
			if (strUserAgent.IndexOf ("msie") >= 0 || strUserAgent.IndexOf ("trident") >= 0 || strUserAgent.IndexOf ("edge/") >= 0) {
				if (strUserAgent.IndexOf ("msie") > -1) {
					try {
						// Example: "... (compatible; msie 6.0; windows nt ...)" is cut at "msie"
						// giving "msie 6.0; ...", then at the semicolon giving "msie 6.0", then
						// after five characters giving "6.0". A parse failure lands in the catch
						// and falls back to plain URL encoding.
						String sBrowserVersion = strUserAgent.Substring (strUserAgent.IndexOf ("msie"));
						sBrowserVersion = sBrowserVersion.Substring (0, sBrowserVersion.IndexOf (";"));
						sBrowserVersion = sBrowserVersion.Substring (5);
						Double intBrowserVersion = Convert.ToDouble (sBrowserVersion);

						// Only MSIE without a Trident token and below version 8 gets the truncated
						// encoding.
						if (strUserAgent.IndexOf ("msie") >= 0 && strUserAgent.IndexOf ("trident") == -1 && intBrowserVersion < 8) {
							// The extension is split off at the last dot and appended unencoded
							// after the truncated title, so truncation never cuts the extension. A
							// name without a dot makes Substring throw, and the catch then
							// URL-encodes the whole name.
							string sfilenameTitle = fileName.Substring (0, fileName.LastIndexOf ("."));
							string sfilenameExt = fileName.Substring (fileName.LastIndexOf ("."));
							headerFileName = GetIE8orOlderDownloadFileNameByPercentUTF8 (sfilenameTitle);
							if (!String.IsNullOrEmpty (sfilenameExt) && sfilenameExt != "") {
								headerFileName += sfilenameExt;
							}
						}
						else {
							headerFileName = HttpUtility.UrlEncode (fileName);
						}
					} catch {
						headerFileName = HttpUtility.UrlEncode (fileName);
					}
				}
				else {
					headerFileName = HttpUtility.UrlEncode (fileName);
				}
				// HttpUtility.UrlEncode turns spaces into "+". Browsers would show those
				// literally, so they are rewritten as %20.
				headerFileName = headerFileName.Replace ("+", "%20");
			}
            else if (strUserAgent.IndexOf("chrome") < 0 || (strUserAgent.IndexOf("mac os") >= 0 && strUserAgent.IndexOf("safari") >= 0) || strUserAgent.IndexOf("samsungbrowser") >= 0 || strUserAgent.IndexOf("kakaotalk") >= 0 || strUserAgent.IndexOf("naver") >= 0 || strUserAgent.IndexOf("daum") >= 0 || strUserAgent.IndexOf("nate") >= 0) {
                headerFileName = HttpUtility.UrlEncode(fileName);
				headerFileName = headerFileName.Replace ("+", "%20");
			}
			else if (strUserAgent.IndexOf ("chrome") >= 0) {
                System.Text.StringBuilder sb = new System.Text.StringBuilder ();
				for (int i = 0; i < fileName.Length; ++i) {
					char c = fileName [i];
					// Characters above '~' (code 126) are encoded one at a time as UTF-8 percent
					// sequences. For example, "é" becomes "%c3%a9". ASCII characters, including
					// spaces and quotes, pass through unchanged.
					if (c > '~') {
						sb.Append (HttpUtility.UrlEncode (c + "", System.Text.UTF8Encoding.UTF8));
					}
					else {
						sb.Append (c);
					}
				}

				headerFileName = sb.ToString ();
			}

			return (headerFileName);
		}

		/// <summary>
		/// Percent-encodes a name character by character and stops before the total would reach 135
		/// characters. Whole characters are dropped, never parts of an escape sequence.
		/// </summary>
		protected static string GetIE8orOlderDownloadFileNameByPercentUTF8(String filenameTitle) {
			string strPercentEncoding = String.Empty;
			// This is the limit on the encoded length of the title. The extension is appended
			// afterwards by the caller.
			int nameLength = 135;

			try	{
				string codingStr = String.Empty;
				int copyLength = 0;

				for (int i = 0; i < filenameTitle.Length; i++) {
					codingStr = HttpUtility.UrlEncode(filenameTitle.Substring(i, 1), System.Text.UTF8Encoding.UTF8);

					// A space encodes to "+" but is counted as 3, because the caller later
					// rewrites it as "%20".
					if (codingStr == "+") {
						copyLength += 3;
					} else {
						copyLength += codingStr.Length;
					}

					// A character is added only while the running total stays below 135. A
					// three-byte UTF-8 character costs 9, so 14 of them (126) fit and the 15th
					// (135) stops the loop.
					if (copyLength < nameLength) {
						strPercentEncoding += codingStr;
					} else {
						if (strPercentEncoding == null) { strPercentEncoding = ""; }

						break;
					}
				}
			} catch (Exception) {
				// If encoding throws, the full title is URL-encoded without the length limit.
				strPercentEncoding = HttpUtility.UrlEncode(filenameTitle, System.Text.UTF8Encoding.UTF8);
			}

			return strPercentEncoding;
		}

		/// <summary>
		/// Probes a remote URL with a GET and returns "url" + strVertical + size when the status is
		/// 200 OK. Any other status, or any exception, yields an empty string. Request cookies, the
		/// caller's headers and the configured headers are forwarded.
		/// </summary>
		protected static string CheckExternalWebFile (LoggerEventDelegate pLoggerEvent, String pUrlAddress, HttpContext pContext, SettingVo pSettingVo, string[] pHttpHeader) {
			string urlAddress = String.Empty;
            
			LogExec (pLoggerEvent, pSettingVo, "INFO", "sUrlAddress(Before) : " + pUrlAddress);
            HttpWebRequest req = null;
			HttpWebResponse res = null;

			try {
				// WebRequest.Create throws for a malformed URL, and the catch below turns that
				// into an empty result.
				req = (HttpWebRequest) WebRequest.Create (pUrlAddress);

				// When enabled, every cookie of the incoming request is copied onto the outgoing
				// request as one Cookie header built by GetCookieValue.
				if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
					string strCookieValue = GetCookieValue (pContext);
					req.Headers.Add ("Cookie", strCookieValue);
				}

                // Each entry holds a header name and value separated by strBackspace. An entry
                // without the separator makes index 1 throw, which fails the whole probe.
                if (pHttpHeader != null) {
                    for (int iHttpHeaderLength = pHttpHeader.Length, i = 0; i < iHttpHeaderLength; i++) {
                        string[] aryHttpHeader = pHttpHeader [i].Split (StaticVariables.strBackspace);
						req.Headers.Add (aryHttpHeader [0], aryHttpHeader [1]);
					}
				}
				// The configured extra headers are added after the caller's. Adding the same name
				// twice appends a second value rather than replacing the first.
				Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader ();
				if (htAddHttpHeader != null) {
					foreach (String key in htAddHttpHeader.Keys) {
						req.Headers.Add (key, (String)htAddHttpHeader [key]);
					}
				}

				// The User-Agent ends in a fresh GUID, so it differs on every request.
				req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                req.Timeout = 60000;

                // GetResponse throws for 4xx and 5xx statuses, so those cases reach the catch
                // rather than the status test below.
                res = (HttpWebResponse) req.GetResponse ();
				if (res.StatusCode == HttpStatusCode.OK) {
                    // When a chunked response carries no length, ContentLength is -1, so the whole
                    // body is read and counted to learn the size. The response is downloaded
                    // completely just to measure it.
                    if(res.Headers["Transfer-Encoding"] == "chunked" && res.ContentLength <= 0 && String.IsNullOrEmpty(res.Headers["Content-Length"])) {
                        Stream stream = res.GetResponseStream();
                        int bufferLength = StaticVariables.iBufferSize;
                        byte[] buffer = new byte[bufferLength];
                        int bytesRead = 0;
                        long contentLength = 0;
                        while ((bytesRead = stream.Read(buffer, 0, bufferLength)) > 0) {
                            contentLength += bytesRead;
                        }
                        stream.Close();
                        urlAddress = pUrlAddress + StaticVariables.strVertical + contentLength;
                    }
                    else {
                        // Otherwise the declared Content-Length is used as is.
                        urlAddress = pUrlAddress + StaticVariables.strVertical + res.ContentLength;
                    }
                }
				res.Close ();
			} catch  {
			}
			// An empty string means the URL could not be used, and callers should treat it that
			// way.
			return (urlAddress);
		}

		/// <summary>
		/// Streams one file to the response. The source is a URL (when pFilePath starts with
		/// "http"), a local path, or pStream when pFilePath is empty. It handles byte ranges,
		/// attachment or inline disposition, optional AES encryption (k02), an HMAC-SHA256 over the
		/// content (k03), in-memory compression (k04 below 10), throttling (kmax) and progress
		/// status. pStream is closed at the end in every path.
		/// </summary>
		protected static void SendFileToClient (LoggerEventDelegate pLoggerEvent, HttpContext pContext, SettingVo pSettingVo, Hashtable pParameter, string pFilePath, Stream pStream, string pFileOriginalName, bool pOpenFlag, string pFileStreamLength, bool pDownloadFileStreamSkip, string[] pHttpHeader) {
            char cPathChar = StaticVariables.cPathChar;
            string tempPath = pSettingVo.GetTempPath ();
			string sRuntime = pSettingVo.GetRuntimes ();

            long fileLength = 0;
			// The client's Range header is used unless k77 is set, in which case "bytes=" + k77
			// replaces it.
			string sRange = pContext.Request.Headers ["Range"];
			string sfirstaccess = (string)pParameter ["k77"];
			if (!VeltetecUtils.GetNullOrEmpty (sfirstaccess)) {
				sRange = "bytes=" + sfirstaccess;
			}

			string[] aryRange = null;
			long startPosition = 0;
			long endPosition = -1;
			if (!VeltetecUtils.GetNullOrEmpty (sRange)) {
				LogExec (pLoggerEvent, pSettingVo, "INFO", "Range : " + sRange);
				// Splitting on "=" and "-" turns "bytes=100-199" into bytes, 100 and 199, and
				// "bytes=100-" into bytes, 100 and an empty string. A suffix range such as
				// "bytes=-500" leaves the second part empty, and Convert.ToInt64 then throws
				// before the try block.
				aryRange = sRange.Split ('=', '-');
				startPosition = Convert.ToInt64 (aryRange [1]);
				if (startPosition < 0) {
					startPosition = 0;
				}
                LogExec(pLoggerEvent, pSettingVo, "INFO", "startPosition : " + startPosition);
            }

			// These hold the source stream and the remote request/response. The outer finally
			// closes res for URLs and pStream for caller streams.
			Stream fs = null;
			HttpWebRequest req = null;
			HttpWebResponse res = null;
			try {
				// Any non-empty k04 turns encoding handling on. Values below 10 mean in-memory
				// compression; values of 10 or more behave like no encoding for the headers.
				string sEncoding = (string)pParameter ["k04"];
				bool bEncoding = false;
				if (!VeltetecUtils.GetNullOrEmpty (sEncoding)) {
					bEncoding = true;
				}
				bool bExternalFile = false;
				// The "http" prefix test also matches "https", so both go through HttpWebRequest.
				if (pFilePath != null && pFilePath.StartsWith ("http")) {
					bExternalFile = true;
					req = (HttpWebRequest) WebRequest.Create (pFilePath);

					if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
						string strCookieValue = GetCookieValue (pContext);
						req.Headers.Add ("Cookie", strCookieValue);
					}

					if (pHttpHeader != null) {
						for (int iHttpHeaderLength = pHttpHeader.Length, i = 0; i < iHttpHeaderLength; i++) {
							string[] aryHttpHeader = pHttpHeader [i].Split (StaticVariables.strBackspace);
                            req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
						}
					}
					Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader ();
					if (htAddHttpHeader != null) {
						foreach (String key in htAddHttpHeader.Keys) {
							req.Headers.Add (key, (String)htAddHttpHeader [key]);
						}
					}

					req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                    req.Timeout = 60000;

                    // The first request only measures the size, reading a chunked body without a
                    // length to the end. That response is closed and a second request fetches the
                    // data.
                    res = (HttpWebResponse) req.GetResponse ();
					if (res.Headers["Transfer-Encoding"] == "chunked" && res.ContentLength <= 0 && String.IsNullOrEmpty(res.Headers["Content-Length"])) {
						Stream stream = res.GetResponseStream();
						int bufferLength = StaticVariables.iBufferSize;
						byte[] buffer = new byte[bufferLength];
						int bytesRead = 0;
						while ((bytesRead = stream.Read(buffer, 0, bufferLength)) > 0) {
							fileLength += bytesRead;
						}
						stream.Close();
					}
					else {
						fileLength = res.ContentLength;
					}
					res.Close();


					// The second request repeats the cookie and header setup, because a fresh
					// HttpWebRequest has none.
					req = (HttpWebRequest)WebRequest.Create(pFilePath);
					res = null;
					if (pSettingVo.GetExternalFileBasicCookieSetting()) {
						string strCookieValue = GetCookieValue(pContext);
						req.Headers.Add("Cookie", strCookieValue);
					}

					if (pHttpHeader != null) {
						for (int iHttpHeaderLength = pHttpHeader.Length, i = 0; i < iHttpHeaderLength; i++) {
							string[] aryHttpHeader = pHttpHeader[i].Split(StaticVariables.strBackspace);
                            req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
						}
					}
					if (htAddHttpHeader != null) {
						foreach (String key in htAddHttpHeader.Keys) {
							req.Headers.Add (key, (String)htAddHttpHeader [key]);
						}
					}

					// Only the start of the range is forwarded, so the remote server sends from
					// startPosition to its end. The loop below stops after contentLength bytes.
					if (!VeltetecUtils.GetNullOrEmpty(sRange)) {
						req.AddRange(startPosition);
					}

					req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                    req.Timeout = 60000;

                    res = (HttpWebResponse)req.GetResponse();
					fs = res.GetResponseStream();
				}
				else if (!VeltetecUtils.GetNullOrEmpty(pFilePath)) {
					// A local file opened with FileShare.ReadWrite can still be read while another
					// process is writing to it.
					fileLength = new FileInfo (pFilePath).Length;
					fs = new FileStream (pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
                else {
                    // pFileStreamLength supplies the size for streams whose Length cannot be
                    // trusted or read. When it is empty, pStream.Length is used.
                    if (VeltetecUtils.GetNullOrEmpty(pFileStreamLength)) {
                        fileLength = pStream.Length;
                    }
                    else {
                        fileLength = Convert.ToInt64(pFileStreamLength);
                    }
                    fs = pStream;
                }

                HttpResponse oResponse = pContext.Response;
				// The end of the range is read only when the header had exactly three parts and a
				// non-empty end.
				if (!VeltetecUtils.GetNullOrEmpty(sRange) && aryRange.Length == 3 && !string.IsNullOrEmpty (aryRange[2])) {
					endPosition = Convert.ToInt64 (aryRange [2]);
					LogExec (pLoggerEvent, pSettingVo, "INFO", "endPosition Before : " + endPosition);
					// An end that is zero, negative or past the file is clamped. With a 1000-byte
					// file, "bytes=0-5000" gives end 999, while "bytes=200-5000" gives -1, meaning
					// "to the end". "bytes=200-499" keeps 499.
					if (endPosition <= 0 || endPosition >= fileLength) {
						if (startPosition == 0) {
							endPosition = fileLength - 1;
						} else {
							endPosition = -1;
						}
					}
					LogExec (pLoggerEvent, pSettingVo, "INFO", "endPosition After : " + endPosition);
				}

				// pOpenFlag true selects inline display; false selects attachment.
				string sOpenFlag = string.Empty;
				if (pOpenFlag == false) {
					sOpenFlag = "attachment";
				}
				else {
					sOpenFlag = "inline";
				}
                
				string strUserAgent = pContext.Request.UserAgent.ToLower();
				// The browser test is the same as in GetHeaderFileName. pFileOriginalName is
				// inserted as given, so the caller must already have encoded it, for example with
				// GetHeaderFileName.
				if (strUserAgent.IndexOf ("chrome") < 0 || (strUserAgent.IndexOf ("mac os") >= 0 && strUserAgent.IndexOf ("safari") >= 0) || strUserAgent.IndexOf("samsungbrowser") >= 0 || strUserAgent.IndexOf("daum") >= 0) {
					oResponse.AddHeader ("Content-Disposition", sOpenFlag + "; filename*=utf-8''" + pFileOriginalName);
				} else {
					oResponse.AddHeader ("Content-Disposition", sOpenFlag + "; filename=\"" + pFileOriginalName + "\"");
				}
                
				// The MIME type comes from the original file name, not from the stored path.
				string strMimiType = Mime.GetMimeType (pFileOriginalName);
				LogExec (pLoggerEvent, pSettingVo, "INFO", "strMimiType : " + strMimiType);
				oResponse.ContentType = strMimiType;
				LogExec (pLoggerEvent, pSettingVo, "INFO", "startByte : " + startPosition);

                // With end -1 the length runs to the end of the file: 1000 − 200 = 800. With an
                // explicit end it is end − start + 1: 499 − 200 + 1 = 300.
                long contentLength = 0;
				if (endPosition == -1) {
					contentLength = fileLength - startPosition;
					LogExec (pLoggerEvent, pSettingVo, "INFO", "fileLength = " + fileLength + " - startPosition = " + startPosition);
				} else {
					contentLength = endPosition - startPosition + 1;
					LogExec (pLoggerEvent, pSettingVo, "INFO", "endPosition = " + endPosition + " - startPosition = " + startPosition + " + 1");
				}
				LogExec (pLoggerEvent, pSettingVo, "INFO", "contentLength check : " + contentLength);

				string sUseEncryptFile = (string)pParameter ["k02"];
                string sUseHashFile = (string)pParameter["k03"];
                // The key text is the first 11 characters of the secure key parameter or the
                // server version. It feeds both the AES key and IV and the HMAC key.
                string strKey = StaticVariables.strServerVersion.Substring(0, 11);
                if (!string.IsNullOrEmpty((string)pParameter["secureKey"])) {
                    strKey = ((string)pParameter["secureKey"]).Substring(0, 11);
                }

                RijndaelManaged rijndael = null;
                HMACSHA256 hmac = null;
                long origin_content_length = contentLength;
                // k02 "1" selects the 128-bit key size and "2" the 256-bit one. Any other value
                // leaves rijndael null and sends plain data.
                if (!VeltetecUtils.GetNullOrEmpty(sUseEncryptFile)) {
                    if (sUseEncryptFile == "1" || sUseEncryptFile == "2") {
                        int iCipherKeySize = 0;
                        if (sUseEncryptFile == "1") {
                            iCipherKeySize = StaticVariables.iCipherKeySize128;
                        }
                        else if (sUseEncryptFile == "2") {
                            iCipherKeySize = StaticVariables.iCipherKeySize256;
                        }
                        int iCipherBlockSize = StaticVariables.iCipherBlockSize;
                        // The same UTF-8 bytes fill both the key and the IV, zero-padded or
                        // truncated to each length. The client must derive them the same way to
                        // decrypt.
                        byte[] keyArr = new byte[iCipherKeySize];
                        byte[] ivArr = new byte[iCipherBlockSize];
						byte[] keyStrArr = Encoding.UTF8.GetBytes (strKey);
                        Array.Copy(keyStrArr, keyArr, Math.Min(keyArr.Length, keyStrArr.Length));
                        Array.Copy(keyStrArr, ivArr, Math.Min(ivArr.Length, keyStrArr.Length));
                        rijndael = new RijndaelManaged();
                        rijndael.KeySize = iCipherKeySize * 8;
                        rijndael.BlockSize = iCipherBlockSize * 8;
                        rijndael.Mode = CipherMode.CBC;
                        rijndael.Padding = PaddingMode.PKCS7;
                        rijndael.Key = keyArr;
                        rijndael.IV = ivArr;

                        // PKCS7 always adds 1 to a full block. With a 16-byte block, 800 bytes
                        // gain 16 (816) and 300 bytes gain 4 (304), so Content-Length matches the
                        // ciphertext.
                        long iPadding = iCipherBlockSize - contentLength % iCipherBlockSize;
                        origin_content_length = contentLength + iPadding;
                        // The total size and any explicit end are shifted by the same padding, so
                        // Content-Range stays consistent with the encrypted length.
                        fileLength += iPadding;
                        if (endPosition != -1) {
                            endPosition += iPadding;
                        }
                    }
                }

                // k12 identifies this download. It keys the stored HMAC and the progress status.
                string sId = (string)pParameter ["k12"];
                // With k03 "1", an HMAC-SHA256 is computed over the bytes sent. When a resume
                // position is given, the skipped prefix is hashed first, so the final value covers
                // the content from the resume position onwards.
                if (!VeltetecUtils.GetNullOrEmpty(sUseHashFile)) {
                    if (sUseHashFile == "1") {
                        hmac = new HMACSHA256(new ASCIIEncoding().GetBytes(strKey));
                        if (!VeltetecUtils.GetNullOrEmpty(pParameter["k19x"])) {
                            // k19x is the position the client's earlier partial download started
                            // from. Only a later start needs the gap hashed.
                            long resumeposition = long.Parse((string)pParameter["k19x"]);
                            if (startPosition > resumeposition) {
                                // This simplifies to startPosition − resumeposition. With resume 0
                                // and start 500, 500 bytes are hashed before streaming begins.
                                long hashmacSeekLength = (startPosition - 1) - resumeposition + 1;
                                Stream fshs = null;
                                HttpWebRequest reqhs = null;
                                HttpWebResponse reshs = null;
                                try {
                                    if (!VeltetecUtils.GetNullOrEmpty(pFilePath)) {
                                        if (pFilePath.StartsWith("http")) {
                                            reqhs = (HttpWebRequest) WebRequest.Create (pFilePath);

											if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
												string strCookieValue = GetCookieValue (pContext);
												reqhs.Headers.Add ("Cookie", strCookieValue);
											}
											if (pHttpHeader != null) {
												for (int iHttpHeaderLength = pHttpHeader.Length, i = 0; i < iHttpHeaderLength; i++) {
													string[] aryHttpHeader = pHttpHeader[i].Split(StaticVariables.strBackspace);
													reqhs.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
												}
											}
                                            Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader();
                                            if (htAddHttpHeader != null) {
                                                foreach (String key in htAddHttpHeader.Keys) {
                                                    reqhs.Headers.Add (key, (String)htAddHttpHeader [key]);
                                                }
                                            }

                                            reqhs.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                                            reqhs.Timeout = 60000;

                                            reshs = (HttpWebResponse) reqhs.GetResponse ();
											fshs = reshs.GetResponseStream();
                                        }
                                        else {
                                            fshs = new FileStream (pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                        }
                                    }
                                    else {
                                        fshs = pStream;
                                    }

                                    // The hash stream seeks to the resume position only for
                                    // non-URL attachments with the skip flag set. A URL is
                                    // requested without a range, so hashing there starts at byte
                                    // 0.
                                    if (!bExternalFile && !pOpenFlag) {
                                        if (pDownloadFileStreamSkip) {
                                            fshs.Seek(resumeposition, SeekOrigin.Begin);
                                        }
                                    }

                                    int bufferLength = StaticVariables.iBufferSize;
                                    byte[] buffer = new byte[bufferLength];
                                    int bytesRead = 0;
                                    long totalBytesRead = 0;
                                    // The buffer shrinks to the remaining count, so exactly
                                    // hashmacSeekLength bytes are hashed unless the stream ends
                                    // first.
                                    while (true) {
                                        if ((hashmacSeekLength - totalBytesRead) < bufferLength) {
                                            bufferLength = (int)(hashmacSeekLength - totalBytesRead);
                                        }
                                        if (bufferLength == 0) {
                                            break;
                                        }
                                        if ((bytesRead = fshs.Read(buffer, 0, bufferLength)) <= 0) {
                                            break;
                                        }
                                        totalBytesRead += bytesRead;
                                        hmac.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                                    }
                                }
                                catch (Exception ex) {
                                    LogExec(pLoggerEvent, pSettingVo, "ERROR", "Error : " + ex.ToString());
                                    throw new Exception (ex.ToString ());
                                }
                                finally {
                                    // When pFilePath is empty the hash read used pStream itself,
                                    // so it is left open for the main loop.
                                    if (!VeltetecUtils.GetNullOrEmpty(pFilePath)) {
                                        fshs.Close();
                                        if (pFilePath.StartsWith("http")) {
                                            reshs.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Disabling buffering sends each write as it happens, which is what makes the
                // throttling and progress meaningful.
                oResponse.BufferOutput = false;
                // Status 206 and Content-Range are sent only without in-memory compression,
                // because a compressed body cannot match byte offsets in the original file.
                if (!bEncoding || Convert.ToInt32(sEncoding) >= 10) {
					if (!VeltetecUtils.GetNullOrEmpty (sRange)) {
						oResponse.StatusCode = 206;
						if (endPosition == -1) {
							oResponse.AddHeader ("Content-Range", String.Format ("bytes {0}-{1}/{2}", startPosition.ToString (), (fileLength - 1).ToString (), fileLength.ToString ()));
							LogExec (pLoggerEvent, pSettingVo, "INFO", "Content-Range : bytes " + startPosition + "-" + (fileLength - 1) + "/" + fileLength);
						} else {
							oResponse.AddHeader ("Content-Range", String.Format ("bytes {0}-{1}/{2}", startPosition.ToString (), endPosition.ToString (), fileLength.ToString ()));
							LogExec (pLoggerEvent, pSettingVo, "INFO", "Content-Range : bytes " + startPosition + "-" + endPosition + "/" + fileLength);
						}
					}
				}

				// With k05 "1", range support, an ETag built from the name and the last-write
				// time, and Last-Modified are added. For URLs and streams the time part is empty.
				string sUseCaching = (string)pParameter ["k05"];
				if (!VeltetecUtils.GetNullOrEmpty (sUseCaching) && sUseCaching == "1") {
					oResponse.AddHeader ("Accept-Ranges", "bytes");
					string sLastModified = "";
					if (!VeltetecUtils.GetNullOrEmpty (pFilePath) && !pFilePath.StartsWith ("http")) {
						sLastModified = new FileInfo (pFilePath).LastWriteTimeUtc.ToString ();
					}
					string sEtag = pFileOriginalName + " " + sLastModified;
					oResponse.AddHeader ("Etag", "\"" + sEtag + "\"");
					oResponse.AddHeader ("Last-Modified", sLastModified);
				}

                // Local files and caller streams are positioned at the range start only for
                // attachments with the skip flag. A URL source already begins there through
                // AddRange.
                if (!bExternalFile && !pOpenFlag) {
                    if (pDownloadFileStreamSkip) {
                        fs.Seek(startPosition, SeekOrigin.Begin);
                    }
                }

                // The uncompressed path declares its length up front, including the AES padding.
                // The compressed path declares it after compressing.
                if (!bEncoding || Convert.ToInt32(sEncoding) >= 10) {
					oResponse.AddHeader ("Content-Length", origin_content_length.ToString ());
					oResponse.AddHeader ("X-Veltetec-Cl", origin_content_length.ToString ());
					LogExec (pLoggerEvent, pSettingVo, "INFO", "Content-Length : " + origin_content_length);
				}
                
                bool bUploadError = false;
                CryptoStream cs = null;
				MemoryStream ms = null;
				string sUniqueId = (string)pParameter ["k39"];
				string sGetDownloadStatus = pSettingVo.GetDownloadStatusSave ();

                // kmax turns on throttling. Each full buffer is given a time budget, and the
                // thread sleeps for whatever part of that budget the write did not use.
                string sSpeed = (string)pParameter["kmax"];
                double doubleThrottle = 0;
                if (!VeltetecUtils.GetNullOrEmpty(sSpeed)) {
                    // Budget in milliseconds per full buffer = buffer size × 1000 ÷ kmax × 0.5.
                    // With an 8192-byte buffer and kmax 8192, each full buffer is allowed 500 ms.
                    doubleThrottle = StaticVariables.iBufferSize * 1000d / (Convert.ToInt64(sSpeed)) * 0.5;
                }
                DateTime datetimeStart = new DateTime();
                DateTime datetimeEnd = new DateTime();
                double doubleNeedDelay = 0;
                double doubleTempThrottle = 0;
                try {
                    // The CryptoStream wraps the response stream, so encrypted bytes go straight
                    // to the client.
                    if (rijndael != null) {
						cs = new CryptoStream (oResponse.OutputStream, rijndael.CreateEncryptor (), CryptoStreamMode.Write);
					}

					// Compression below 10 collects the whole selected range in memory before
					// anything is sent.
					if (bEncoding && Convert.ToInt32 (sEncoding) < 10)	{
						ms = new MemoryStream ();
					}

					int bufferLength = StaticVariables.iBufferSize;
					byte[] buffer = new byte[bufferLength];
					int bytesRead = 0;
					long totalBytesRead = 0;
					// The loop ends after contentLength bytes or at the end of the source,
					// whichever comes first.
					while (true) {
                        // The last read is shortened so no bytes beyond the requested range are
                        // read.
                        if ((contentLength - totalBytesRead) < bufferLength) {
							bufferLength = (int)(contentLength - totalBytesRead);
                        }

                        if (bufferLength == 0) {
							break;
                        }

                        if ((bytesRead = fs.Read (buffer, 0, bufferLength)) <= 0) {
							break;
                        }
						totalBytesRead += bytesRead;

                        // The HMAC covers the plaintext as read, before compression or encryption.
                        if (hmac != null) {
                            hmac.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                            // The HMAC is finalised only when exactly contentLength bytes have
                            // been read. If the stream ends early, no hash is stored.
                            if (contentLength == totalBytesRead) {
                                hmac.TransformFinalBlock(buffer, 0, 0);
                                byte[] bytehash = hmac.Hash;

                                string strHashMac = String.Empty;
                                // Each byte is rendered as two lowercase hex digits, giving 64
                                // characters for SHA-256.
                                foreach (byte hashMacbyte in bytehash) {
                                    strHashMac += String.Format("{0:x2}", hashMacbyte);
                                }

                                LogExec(pLoggerEvent, pSettingVo, "INFO", "strHashMac : " + strHashMac);
                                string sSecureKey = (string)pParameter["k27"];
                                if (!VeltetecUtils.GetNullOrEmpty(sId)) {
                                    string strHashValueSave = pSettingVo.GetHashValueSave();
                                    // The hash is saved under "<k12>_<k27>". The "session" option
                                    // uses Application state, which every session shares; "file"
                                    // writes a status marker file.
                                    if (strHashValueSave == "session") {
                                        pContext.Application.Set(sId + "_" + sSecureKey, strHashMac);
                                    }
                                    else if (strHashValueSave == "file") {
                                        DownloadStatusInfoReadWrite(pSettingVo, tempPath, "W", sId + "_" + sSecureKey, strHashMac);
                                    }
                                }
                            }
                        }

                        // In compression mode, bytes only accumulate here. Throttling and direct
                        // writes apply to the other mode.
                        if (bEncoding && Convert.ToInt32(sEncoding) < 10) {
							ms.Write (buffer, 0, bytesRead);
						}
						else {
                            // The timer brackets just the write, so time spent waiting on the
                            // client counts toward the budget.
                            if (doubleThrottle > 0) {
                                datetimeStart = DateTime.Now;
                            }
                            if (rijndael == null) {
                                oResponse.OutputStream.Write(buffer, 0, bytesRead);
                            } else {
                                cs.Write(buffer, 0, bytesRead);
                            }
                            if (doubleThrottle > 0) {
                                datetimeEnd = DateTime.Now;

                                // A partial buffer gets a proportional budget. With a 500 ms
                                // budget, half a buffer gets 250 ms.
                                if (bytesRead < StaticVariables.iBufferSize) {
                                    doubleNeedDelay = doubleThrottle * bytesRead / StaticVariables.iBufferSize;
                                }
                                else {
                                    doubleNeedDelay = doubleThrottle;
                                }

                                // Only the unused part of the budget is slept. A write that took
                                // longer than the budget causes no delay.
                                doubleTempThrottle = doubleNeedDelay - ((datetimeEnd - datetimeStart).TotalMilliseconds);
                                if (doubleTempThrottle > 0) {
                                    try {
                                        System.Threading.Thread.Sleep((int)Math.Floor(doubleTempThrottle));
                                    }
                                    catch (Exception) {
                                    }
                                }
                            }
                        }

                        // Progress is recorded only for the html5 runtime, with an id, no HMAC,
                        // attachment mode and k39 not "0". The value is "total|sent" and is
                        // written after each buffer.
                        if (sRuntime == "html5") {
                            if (!VeltetecUtils.GetNullOrEmpty(sId)) {
                                if (hmac == null) {
                                    if (!pOpenFlag) {
                                        if (VeltetecUtils.GetNullOrEmpty(sUniqueId) || sUniqueId != "0") {
                                            if (sGetDownloadStatus == "session") {
                                                pContext.Application.Set(sId, fileLength.ToString() + "|" + totalBytesRead);
                                            }
                                            else if (sGetDownloadStatus == "file") {
                                                DownloadStatusInfoReadWrite(pSettingVo, tempPath, "W", sId, fileLength.ToString() + "|" + totalBytesRead);
                                            }
                                        }
                                    }
                                }
                            }
                        }
					}

					// After the loop, the collected bytes are compressed with deflate ("1"), gzip
					// ("2") or a single-entry zip ("3").
					if (bEncoding && Convert.ToInt32 (sEncoding) < 10)	{
						byte[] baCompress = null;
						if (sEncoding == "1") {
							baCompress = CompressByteArrayDeflate (pLoggerEvent, pSettingVo, ms.ToArray ());
						}
						else if (sEncoding == "2") {
							baCompress = CompressByteArrayGZip (pLoggerEvent, pSettingVo, ms.ToArray ());
						}
						else if (sEncoding == "3") {
							baCompress = CompressByteArrayZip (pLoggerEvent, pSettingVo, ms.ToArray ());
						}
                        // A code below 10 other than 1–3 leaves baCompress null. Reading Length
                        // then throws, and the catch records the cancelled status.
                        int finalBaCompressLength = baCompress.Length;

						contentLength = finalBaCompressLength;
						if (!VeltetecUtils.GetNullOrEmpty (sUseEncryptFile)) {
							if (sUseEncryptFile == "1" || sUseEncryptFile == "2") {
                                int iCipherBlockSize = StaticVariables.iCipherBlockSize;
                                // The padding formula is the same as above, applied to the
                                // compressed size, so the declared length matches the encrypted
                                // output.
                                long iPadding = iCipherBlockSize - finalBaCompressLength % iCipherBlockSize;
								contentLength = finalBaCompressLength + iPadding;
							}
						}
						oResponse.AddHeader ("Content-Length", contentLength.ToString ());
						oResponse.AddHeader ("X-Veltetec-Cl", contentLength.ToString ());
						LogExec (pLoggerEvent, pSettingVo, "INFO", "Content-Length : " + contentLength);
						if (rijndael == null) {
							oResponse.OutputStream.Write (baCompress, 0, finalBaCompressLength);
						}
						else {
							cs.Write (baCompress, 0, finalBaCompressLength);
						}
						baCompress = null;
					}

					// This writes the final padded block. Without it the client would receive
					// truncated ciphertext.
					if (rijndael != null) {
						cs.FlushFinalBlock ();
					}
				}
                catch {
                    // A write failure, such as the client disconnecting, is swallowed. The status
                    // becomes "C|total" and the method returns normally.
                    bUploadError = true;
                    if (sRuntime == "html5" && !VeltetecUtils.GetNullOrEmpty(sId) && hmac == null) {
                        if (!pOpenFlag) {
                            if (VeltetecUtils.GetNullOrEmpty(sUniqueId) || sUniqueId != "0") {
                                if (sGetDownloadStatus == "session") {
                                    pContext.Application.Set(sId, "C" + "|" + fileLength.ToString());
                                }
                                else if (sGetDownloadStatus == "file") {
                                    DownloadStatusInfoReadWrite(pSettingVo, tempPath, "W", sId, "C" + "|" + fileLength.ToString());
                                }
                            }
                        }
                    }
                }
                finally {
                    // The response output stream and the source are closed here even after a
                    // failure. For caller streams this closes pStream, which the outer finally
                    // closes again.
                    if (bEncoding && Convert.ToInt32(sEncoding) < 10) {
                        ms.Close();
                    }
                    if (rijndael != null) {
                        cs.Close();
                    }
					oResponse.OutputStream.Close ();
					fs.Close ();
				}

                // "E|total" is recorded only when no exception occurred, under the same conditions
                // as the progress updates.
                if (sRuntime == "html5" && !VeltetecUtils.GetNullOrEmpty(sId) && hmac == null) {
                    if (!pOpenFlag && !bUploadError) {
                        if (VeltetecUtils.GetNullOrEmpty(sUniqueId) || sUniqueId != "0") {
                            if (sGetDownloadStatus == "session") {
                                pContext.Application.Set(sId, "E" + "|" + fileLength.ToString());
                            }
                            else if (sGetDownloadStatus == "file") {
                                DownloadStatusInfoReadWrite(pSettingVo, tempPath, "W", sId, "E" + "|" + fileLength.ToString());
                            }
                        }
                    }
                }
			} finally {
                // This releases the second remote response for URLs, or closes the caller's
                // stream, whether or not sending succeeded.
                if (!VeltetecUtils.GetNullOrEmpty(pFilePath)) {
                    if (pFilePath.StartsWith ("http")) {
                        res.Close();
                    }
                }
                else {
                    pStream.Close();
                }
			}
		}

        /// <summary>
        /// Guesses a text file's encoding. It checks for a byte-order mark in the first four bytes,
        /// and without one reopens the source and tests whether the whole content decodes as strict
        /// UTF-8. Any failure returns Encoding.Default.
        /// </summary>
        protected static Encoding GetTextFileEncoding(HttpContext pContext, SettingVo pSettingVo, string pFilePath, string[] pHttpHeader) {
			Encoding oEncode = Encoding.Default;

            try {
				Stream fs = null;
                
                HttpWebRequest req = null;
                HttpWebResponse res = null;
                
                // Four bytes cover the longest BOM checked, the UTF-32 mark. A shorter file leaves
                // the unread bytes zero.
                byte[] fileByte = new byte[4];
                if (pFilePath.StartsWith("http")) {
                    req = (HttpWebRequest)WebRequest.Create (pFilePath);

					if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
						string strCookieValue = GetCookieValue (pContext);
						req.Headers.Add ("Cookie", strCookieValue);
					}
                    if (pHttpHeader != null) {
                        for (int iHttpHeaderLength = pHttpHeader.Length, i = 0; i < iHttpHeaderLength; i++) {
                            string[] aryHttpHeader = pHttpHeader[i].Split(StaticVariables.strBackspace);
                            req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
                        }
                    }
                    Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader();
                    if (htAddHttpHeader != null) {
                        foreach (String key in htAddHttpHeader.Keys) {
                            req.Headers.Add (key, (String)htAddHttpHeader [key]);
						}
					}

					req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                    req.Timeout = 60000;

                    res = (HttpWebResponse) req.GetResponse ();
					fs = res.GetResponseStream();
				}
                else {
					fs = new FileStream (pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}

				// A single Read may return fewer than four bytes, even mid-file for a network
				// stream.
				fs.Read (fileByte, 0, fileByte.Length);
				// EF BB BF is the UTF-8 BOM. Code pages 1201 and 1200 are UTF-16 big and little
				// endian, and 12001 and 12000 are UTF-32 big and little endian.
				if ((fileByte[0] & 0xFF) == 0xEF && (fileByte[1] & 0xFF) == 0xBB && (fileByte[2] & 0xFF) == 0xBF) {
					oEncode = Encoding.UTF8;
				} else if ((fileByte[0] & 0xFF) == 0xFE && (fileByte[1] & 0xFF) == 0xFF) {
					oEncode = Encoding.GetEncoding(1201);
				} else if ((fileByte[0] & 0xFF) == 0xFF && (fileByte[1] & 0xFF) == 0xFE) {
					oEncode = Encoding.GetEncoding(1200);
				} else if ((fileByte[0] & 0xFF) == 0x00 && (fileByte[1] & 0xFF) == 0x00 && (fileByte[2] & 0xFF) == 0xFE && (fileByte[3] & 0xFF) == 0xFF) {
					oEncode = Encoding.GetEncoding(12001);
				} else if ((fileByte[0] & 0xFF) == 0xFF && (fileByte[1] & 0xFF) == 0xFE && (fileByte[2] & 0xFF) == 0x00 && (fileByte[3] & 0xFF) == 0x00) {
					oEncode = Encoding.GetEncoding(12000);
				} else {
                    // With no BOM the source is reopened from the start, because a network stream
                    // cannot seek back over the four bytes already read.
                    fs.Close();
                    if (pFilePath.StartsWith("http")) {
                        res.Close();
                    }
                    if (pFilePath.StartsWith("http")) {
                        req = (HttpWebRequest) WebRequest.Create (pFilePath);

						if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
							string strCookieValue = GetCookieValue (pContext);
							req.Headers.Add ("Cookie", strCookieValue);
						}
                        if (pHttpHeader != null) {
                            for (int iHttpHeaderLength = pHttpHeader.Length, i = 0; i < iHttpHeaderLength; i++) {
                                string[] aryHttpHeader = pHttpHeader[i].Split(StaticVariables.strBackspace);
                                req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
                            }
                        }
                        Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader();
                        if (htAddHttpHeader != null) {
                            foreach (String key in htAddHttpHeader.Keys) {
                                req.Headers.Add (key, (String)htAddHttpHeader [key]);
                            }
                        }

						req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                        req.Timeout = 60000;

                        res = (HttpWebResponse) req.GetResponse ();
						fs = res.GetResponseStream();
                    }
                    else {
                        fs = new FileStream (pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }

                    // Content that fails strict UTF-8 decoding is assumed to use the system
                    // default code page.
                    if (!GetIsUtf8(fs)) {
                        oEncode = Encoding.Default;
                    }
                    else {
                        oEncode = Encoding.UTF8;
                    }
                }

                if (fs != null) {
                    fs.Close();
                }

                if (pFilePath.StartsWith("http")) {
                    if (res != null) {
                        res.Close();
                    }
                }
			} catch {
            }
			// Encoding.Default depends on the server's system locale, so the fallback can differ
			// between machines.
			return oEncode;
		}

        /// <summary>
        /// Returns true when the entire stream decodes as UTF-8. An empty stream counts as UTF-8.
        /// The reader closes pStream in both outcomes.
        /// </summary>
        protected static bool GetIsUtf8(Stream pStream) {
            bool bIsUtf8 = true;
            // The second constructor argument makes the decoder throw on invalid bytes instead of
            // substituting characters, which is what lets the catch detect non-UTF-8 content.
            StreamReader sr = new StreamReader(pStream, new UTF8Encoding(false, true));
            try
            {
                sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception)
            {
                sr.Close();
                bIsUtf8 = false;
            }
            return bIsUtf8;
        }

        /// <summary>
        /// Normalises a parameter that may hold one string or a string array into an array. It
        /// returns null when the table or the key is missing. A value of any other type makes the
        /// cast throw.
        /// </summary>
        protected static String[] GetParameterValue (Hashtable pParameter, String pKeyName) {
            if (pParameter != null && pParameter [pKeyName] != null) {
                if (pParameter [pKeyName].GetType () == typeof(string)) {
                    return new string[]{ (string)pParameter [pKeyName] };
                } else {
                    return (string[])pParameter [pKeyName];
                }
            }
            else {
                return null;
            }
        }

		/// <summary>
		/// Builds a zip of the given files at temp/&lt;k12&gt;/&lt;k12&gt;.zip and returns its size
		/// in bytes. Duplicate entry names are renamed first, and pFileOriginalName is modified in
		/// place so the caller sees the final names.
		/// </summary>
		protected static long CompressionFiles (HttpContext pContext,
			SettingVo pSettingVo,
            Hashtable pParameter,
            string[] pFilePath,
            Stream[] pFileStream,
            string[] pFileOriginalName,
            string[] pHttpHeader) {
			char cPathChar = StaticVariables.cPathChar;
			string sGuid = (string) pParameter ["k12"];
			// This reads the configured temp path directly, so it relies on that setting being
			// filled rather than on GetTempPath's fallbacks.
			string tempPath = pSettingVo.GetTempPath () + cPathChar + sGuid;

			if (!Directory.Exists (tempPath)) {
				Directory.CreateDirectory (tempPath);
			}

			// A zip left from an earlier run with the same k12 is replaced when Save writes the
			// file.
			tempPath = tempPath + cPathChar + sGuid + ".zip";

			int fileLength = 0;
            // The count comes from pFileStream when given, otherwise from pFilePath.
            // pFileOriginalName must have at least that many entries.
            if (pFileStream == null) {
                fileLength = pFilePath.Length;
            }
            else {
                fileLength = pFileStream.Length;
            }

            string sFileNameRuleEx = (string) pParameter ["k16"];
            // The loop runs from the last index down to the first, and each name is compared
            // against a fresh copy of the current names with its own slot cleared. The earliest
            // occurrence keeps its name and later ones are renamed. For ["a.txt","a.txt"] with
            // rule "i", index 1 becomes "a (1).txt" and index 0 stays.
            for (int i = fileLength - 1; i >= 0; i--) {
                string strRandomString = "";
                string[] aryFileName = new string[fileLength];
                // The copy is taken inside the loop, so names already renamed at higher indexes
                // are part of the comparison.
                pFileOriginalName.CopyTo(aryFileName, 0);
                aryFileName[i] = null;
                string curPath = pFileOriginalName[i];

				// Only a name that appears again elsewhere is renamed.
				if (Array.IndexOf (aryFileName, curPath) > -1) {
					if (VeltetecUtils.GetNullOrEmpty(sFileNameRuleEx)) {
						// With no rule, a random key is put before the file name, and after the
						// last backslash when the name contains folders, so the folder part is
						// kept.
						strRandomString = VeltetecUtils.GenerateUniqueKey (false, true);
                        if (curPath.IndexOf('\\') > -1) {
                            pFileOriginalName[i] = curPath.Substring(0, curPath.LastIndexOf('\\') + 1) + strRandomString + "_" + curPath.Substring(curPath.LastIndexOf('\\') + 1);
                        } else {
                            pFileOriginalName[i] = strRandomString + "_" + curPath;
                        }
                    } else {
						string sName = VeltetecUtils.GetFileNameOnly (curPath);
						string sExtName = VeltetecUtils.GetFileExtensionEx (curPath);
						// The rule handling matches GetFileLocationInfo, but it is checked against
						// the other names in the list rather than against files on disk.
						if (sFileNameRuleEx.Equals ("i")) {
							int j = 0;
							while (Array.IndexOf (aryFileName, curPath) > -1) {
								j++;

								strRandomString = " (" + j.ToString () + ")";
								curPath = sName + strRandomString + sExtName;
							}
                            pFileOriginalName[i] = curPath;
                        }
						else {
							if (sFileNameRuleEx.IndexOf ("i") > -1) {
								int j = 0;
								string sCustomNumberingSuffix = String.Empty;
								while (Array.IndexOf (aryFileName, curPath) > -1) {
									j++;

									sCustomNumberingSuffix = sFileNameRuleEx.Replace ("i", j.ToString ());
									curPath = sName + sCustomNumberingSuffix + sExtName;
								}
                                pFileOriginalName[i] = curPath;
                            }
							else {
								while (Array.IndexOf (aryFileName, curPath) > -1) {
									strRandomString += sFileNameRuleEx;
									curPath = sName + strRandomString + sExtName;
								}
								pFileOriginalName[i] = curPath;
							}
						}
					}
				}
			}

			// Entry contents are read from their streams when Save runs, not when the entries are
			// added.
			bool bUseHighCompressionRatio = pSettingVo.GetUseHighCompressionRatio ();
			using (ZipFile zip = new ZipFile ()) {
				zip.AlternateEncodingUsage = ZipOption.AsNecessary;
				// Names that need it are stored in code page 949 rather than the default.
				zip.AlternateEncoding = Encoding.GetEncoding (949);
				// The default is no compression, which stores the files as they are; the setting
				// switches to best compression.
				CompressionLevel compressionLevel = CompressionLevel.None;
                if (bUseHighCompressionRatio)
                {
                    compressionLevel = CompressionLevel.BestCompression;
                }
				zip.CompressionLevel = compressionLevel;
				// Zip64 extensions are used only when sizes or counts exceed the classic zip
				// limits.
				zip.UseZip64WhenSaving = Zip64Option.AsNecessary;

				//암호화 처리
				string sZipPassword = pSettingVo.GetZipFilePassword ();
				// k50 overrides the configured password. Any non-empty password encrypts every
				// entry with WinZip AES-256.
				string sZipFilePassword = (string)pParameter ["k50"];
				if (!VeltetecUtils.GetNullOrEmpty (sZipFilePassword)) {
					sZipPassword = sZipFilePassword;
				}
				if (!VeltetecUtils.GetNullOrEmpty (sZipPassword)) {
					zip.Password = sZipPassword;
					zip.Encryption = EncryptionAlgorithm.WinZipAes256;
				}

				for (int i = 0; i < fileLength; i++) {
                    // An empty path marks a file that no longer exists. It becomes a zero-length
                    // entry whose name ends in " (Deleted)", so the archive still lists it.
                    if (pFileStream == null && pFilePath[i] == "") {
                        Stream stream = new MemoryStream(new byte[0]);
						stream.SetLength (0);
						zip.AddEntry (pFileOriginalName [i] + " (Deleted)", stream).FileName = pFileOriginalName [i] + " (Deleted)";
                    }
                    else {
                        if (pFileStream == null) {
                            // A remote file's response stream is handed to the zip as is and is
                            // read only during Save.
                            if (pFilePath[i].ToLower().StartsWith("http")) {
                                HttpWebRequest req = null;
								req = (HttpWebRequest) WebRequest.Create (pFilePath [i]);

								if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
									string strCookieValue = GetCookieValue (pContext);
									req.Headers.Add ("Cookie", strCookieValue);
								}
                                if (pHttpHeader != null) {
                                    for (int iHttpHeaderLength = pHttpHeader.Length, j = 0; j < iHttpHeaderLength; j++) {
                                        string[] aryHttpHeader = pHttpHeader[j].Split(StaticVariables.strBackspace);
                                        req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
                                    }
                                }
                                Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader();
                                if (htAddHttpHeader != null) {
                                    foreach (String key in htAddHttpHeader.Keys) {
                                        req.Headers.Add (key, (String)htAddHttpHeader [key]);
									}
								}

								req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                                req.Timeout = 60000;

                                Stream res = ((HttpWebResponse)req.GetResponse ()).GetResponseStream();
                                zip.AddEntry(pFileOriginalName[i], res).FileName = pFileOriginalName[i];
                            }
                            else {
                                // Local files are opened with FileShare.ReadWrite, so files still
                                // being written can be included.
                                zip.AddEntry(pFileOriginalName[i], new FileStream(pFilePath[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).FileName = pFileOriginalName[i];
							}
						}
                        else {
                            // Caller streams are added as they are. They are read from their
                            // current position and closed by the loop in the finally below.
                            zip.AddEntry(pFileOriginalName[i], pFileStream[i]).FileName = pFileOriginalName[i];
                        }
                    }
				}
				zip.Comment = "This zip was created from K Upload.";
				// Save reads every entry stream and writes the archive to tempPath. The finally
				// closes those streams whether or not Save succeeds.
				try {
					zip.Save (tempPath);
				} finally {
					// 항목에 넘긴 파일, 응답, 이벤트 스트림은 ZipFile 이 닫지 않는다
					foreach (ZipEntry entry in zip.Entries) {
						entry.InputStream.Close ();
					}
				}
			}

			// The size is read back from disk after the ZipFile has been disposed, so it reflects
			// the complete archive.
			FileInfo z = new FileInfo (tempPath);
			return z.Length;
		}

        /// <summary>
        /// Streams a zip of the given files straight into the response. Nothing is written to disk,
        /// and the response has no Content-Length. It renames duplicates like CompressionFiles,
        /// announces the total uncompressed size, and records html5 progress and a final "E" or "C"
        /// status.
        /// </summary>
        protected static void SendZipFileToClient(HttpContext pContext,
			SettingVo pSettingVo,
            Hashtable pParameter,
            string[] pFilePath,
            Stream[] pFileStream,
            string[] pFileOriginalName,
            string pZipFileName,
            string[] pFileStreamLength,
            string[] pHttpHeader) {
			string sRuntime = pSettingVo.GetRuntimes ();

			string sId = (string)pParameter ["k12"];
			string tempPath = pSettingVo.GetTempPath ();

            int fileLength = 0;
            if (pFileStream == null) {
                fileLength = pFilePath.Length;
            }
            else {
                fileLength = pFileStream.Length;
            }

            string sFileNameRuleEx = (string) pParameter ["k16"];
            // The duplicate renaming is the same as in CompressionFiles, and it also rewrites
            // pFileOriginalName in place.
            for (int i = fileLength - 1; i >= 0; i--) {
                String strRandomString = "";
                string[] aryFileName = new string[fileLength];
                pFileOriginalName.CopyTo(aryFileName, 0);
                aryFileName[i] = null;
                string curPath = pFileOriginalName[i];

				if (Array.IndexOf (aryFileName, curPath) > -1) {
					if (VeltetecUtils.GetNullOrEmpty(sFileNameRuleEx)) {
						strRandomString = VeltetecUtils.GenerateUniqueKey (false, true);
                        if (curPath.IndexOf('\\') > -1) {
                            pFileOriginalName[i] = curPath.Substring(0, curPath.LastIndexOf('\\') + 1) + strRandomString + "_" + curPath.Substring(curPath.LastIndexOf('\\') + 1);
                        } else {
                            pFileOriginalName[i] = strRandomString + "_" + curPath;
                        }
                    } else {
						string sName = VeltetecUtils.GetFileNameOnly (curPath);
						string sExtName = VeltetecUtils.GetFileExtensionEx (curPath);
						if (sFileNameRuleEx.Equals ("i")) {
							int j = 0;
							while (Array.IndexOf (aryFileName, curPath) > -1) {
								j++;

								strRandomString = " (" + j.ToString () + ")";
								curPath = sName + strRandomString + sExtName;
							}
                            pFileOriginalName[i] = curPath;
                        } else {
							if (sFileNameRuleEx.IndexOf ("i") > -1) {
								int j = 0;
								string sCustomNumberingSuffix = String.Empty;
								while (Array.IndexOf (aryFileName, curPath) > -1) {
									j++;

									sCustomNumberingSuffix = sFileNameRuleEx.Replace ("i", j.ToString ());
									curPath = sName + sCustomNumberingSuffix + sExtName;
								}
                                pFileOriginalName[i] = curPath;
                            } else {
								while (Array.IndexOf (aryFileName, curPath) > -1) {
									strRandomString += sFileNameRuleEx;
									curPath = sName + strRandomString + sExtName;
								}
								pFileOriginalName[i] = curPath;
							}
						}
					}
				}
			}

			HttpResponse oResponse = pContext.Response;
			// Clear discards any output buffered so far, so nothing written earlier ends up before
			// the zip bytes.
			oResponse.Clear ();
			oResponse.BufferOutput = false;
			string strUserAgent = pContext.Request.UserAgent.ToLower();
			// pZipFileName is inserted unencoded, so the caller must pass an already encoded name.
			if (strUserAgent.IndexOf ("chrome") < 0 || (strUserAgent.IndexOf ("mac os") >= 0 && strUserAgent.IndexOf ("safari") >= 0) || strUserAgent.IndexOf("samsungbrowser") >= 0 || strUserAgent.IndexOf("daum") >= 0) {
				oResponse.AddHeader ("Content-Disposition", "attachment; filename*=utf-8''" + pZipFileName);
			} else {
				oResponse.AddHeader ("Content-Disposition", "attachment; filename=\"" + pZipFileName + "\"");
			}
			oResponse.ContentType = "application/octet-stream";

			// All sources are opened before any zip output starts, and the finally below closes
			// them together. Entries for deleted files keep a null slot.
			Stream[] arrFs = new Stream[fileLength];
			HttpWebRequest req = null;
			HttpWebResponse res = null;
			long totalSize = 0;
			for (int i = 0; i < fileLength; i++) {
                // Empty paths are skipped here and become " (Deleted)" entries later.
                if(pFileStream == null && pFilePath[i] == ""){
                }
                else {
                    if (!VeltetecUtils.GetNullOrEmpty(pFilePath)) {
                        if (pFilePath[i].StartsWith("http")) {
                            req = (HttpWebRequest) WebRequest.Create (pFilePath [i]);

							if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
								string strCookieValue = GetCookieValue (pContext);
								req.Headers.Add ("Cookie", strCookieValue);
							}
                            if (pHttpHeader != null) {
                                for (int iHttpHeaderLength = pHttpHeader.Length, j = 0; j < iHttpHeaderLength; j++) {
                                    string[] aryHttpHeader = pHttpHeader[j].Split(StaticVariables.strBackspace);
                                    req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
                                }
                            }
                            Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader();
                            if (htAddHttpHeader != null) {
                                foreach (String key in htAddHttpHeader.Keys) {
                                    req.Headers.Add (key, (String)htAddHttpHeader [key]);
                                }
                            }

							req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                            req.Timeout = 60000;

                            res = (HttpWebResponse) req.GetResponse ();
                            // The first request only measures the size, like in SendFileToClient.
                            // A chunked body without a length is downloaded completely to count
                            // it.
                            if (res.Headers["Transfer-Encoding"] == "chunked" && res.ContentLength <= 0 && String.IsNullOrEmpty(res.Headers["Content-Length"])) {
                                Stream stream = res.GetResponseStream();
                                int bufferLength = StaticVariables.iBufferSize;
                                byte[] buffer = new byte[bufferLength];
                                int bytesRead = 0;
                                long contentLength = 0;
                                while ((bytesRead = stream.Read(buffer, 0, bufferLength)) > 0) {
                                    contentLength += bytesRead;
                                }
                                stream.Close();
                                totalSize += contentLength;
                            }
                            else {
                                totalSize += res.ContentLength;
                            }
                            
							res.Close();

							// The second request provides the stream that is actually zipped.
							req = (HttpWebRequest)WebRequest.Create (pFilePath [i]);
                            res = null;
							if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
								string strCookieValue = GetCookieValue (pContext);
								req.Headers.Add ("Cookie", strCookieValue);
							}
                            if (pHttpHeader != null) {
                                for (int iHttpHeaderLength = pHttpHeader.Length, j = 0; j < iHttpHeaderLength; j++) {
                                    string[] aryHttpHeader = pHttpHeader[j].Split(StaticVariables.strBackspace);
                                    req.Headers.Add(aryHttpHeader[0], aryHttpHeader[1]);
                                }
                            }
                            if (htAddHttpHeader != null) {
                                foreach (String key in htAddHttpHeader.Keys) {
                                    req.Headers.Add (key, (String)htAddHttpHeader [key]);
                                }
                            }
                            
							req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                            req.Timeout = 60000;

                            res = (HttpWebResponse) req.GetResponse ();
                            arrFs[i] = res.GetResponseStream();
                        }
                        else {
                            // Local sizes come from the file system, and the stream is opened for
                            // shared reading.
                            totalSize += new FileInfo(pFilePath[i]).Length;
                            arrFs[i] = new FileStream (pFilePath[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        }
                    }
                    else {
                        // pFileStreamLength must line up index for index with pFileStream. An
                        // empty entry falls back to the stream's Length.
                        if (VeltetecUtils.GetNullOrEmpty(pFileStreamLength[i])) {
                            totalSize += pFileStream[i].Length;
                        }
                        else {
                            totalSize += Convert.ToInt64(pFileStreamLength[i]);
                        }
                        arrFs[i] = pFileStream[i];
                    }
				}
			}

			// This custom header carries the uncompressed total. The client compares it with the
			// "total|sent" progress values, which count uncompressed bytes.
			oResponse.AddHeader ("X-Veltetec-Cl", totalSize.ToString ());

			string sUniqueId = (string)pParameter ["k39"];
			string sGetDownloadStatus = pSettingVo.GetDownloadStatusSave ();
			bool bUseHighCompressionRatio = pSettingVo.GetUseHighCompressionRatio ();
			try {
				// ZipOutputStream writes entries straight into the response stream, and disposing
				// it writes the zip's central directory.
				using (ZipOutputStream z = new ZipOutputStream (oResponse.OutputStream)) {
					CompressionLevel compressionLevel = CompressionLevel.None;
                    if (bUseHighCompressionRatio) {
                        compressionLevel = CompressionLevel.BestCompression;
                    }
					z.CompressionLevel = compressionLevel;
					z.AlternateEncodingUsage = ZipOption.AsNecessary;
					z.AlternateEncoding = Encoding.GetEncoding (949);
					z.Comment = "This zip was created from K Upload.";
					z.EnableZip64 = Zip64Option.AsNecessary;

					//암호화 처리
					string sZipPassword = pSettingVo.GetZipFilePassword ();
					string sZipFilePassword = (string)pParameter ["k50"];
					if (!VeltetecUtils.GetNullOrEmpty (sZipFilePassword)) {
						sZipPassword = sZipFilePassword;
					}
					if (!VeltetecUtils.GetNullOrEmpty (sZipPassword)) {
						z.Password = sZipPassword;
						z.Encryption = EncryptionAlgorithm.WinZipAes256;
					}

					long nowTotalSize = 0;
					for (int i = 0; i < fileLength; i++) {
                        if (pFileStream == null && pFilePath[i] == "") {
                            // A deleted file becomes an empty entry with " (Deleted)" added to its
                            // name.
                            z.PutNextEntry(pFileOriginalName[i] + " (Deleted)");
                        }
                        else {
                            // Backslashes become forward slashes, the separator the zip format
                            // uses, so folder structure carries over into the archive.
                            if (pFileOriginalName[i].IndexOf('\\') > -1) {
                                z.PutNextEntry(pFileOriginalName[i].Replace('\\', '/'));
                            }
                            else {
                                z.PutNextEntry(pFileOriginalName[i]);
                            }
							byte[] buffer = new byte[StaticVariables.iBufferSize];
							int len;
							// Copying stops as soon as the client disconnects. The remaining
							// entries are still started but receive no data.
							while (oResponse.IsClientConnected && (len = arrFs[i].Read(buffer, 0, buffer.Length)) > 0) {
								z.Write (buffer, 0, len);
								nowTotalSize += len;

								if (sRuntime == "html5") {
									if (!VeltetecUtils.GetNullOrEmpty (sId)) {
										if (VeltetecUtils.GetNullOrEmpty (sUniqueId) || sUniqueId != "0") {
											if (sGetDownloadStatus == "session") {
												// Progress is written after every buffer as
												// "total|sent", using uncompressed byte counts.
												pContext.Application.Set (sId, totalSize.ToString () + "|" + nowTotalSize);
											} else if (sGetDownloadStatus == "file") {
												DownloadStatusInfoReadWrite (pSettingVo, tempPath, "W", sId, totalSize.ToString () + "|" + nowTotalSize);
											}
										}
									}
								}
							}
						}
					}
				}
			} finally {
				// Whatever happens, the finally flushes the response, closes every opened source
				// and records the final status.
				oResponse.Flush ();
				foreach (Stream stream in arrFs) {
					if (stream != null) {
						stream.Close ();
					}
				}
				if (sRuntime == "html5") {
					if (!VeltetecUtils.GetNullOrEmpty (sId)) {
						if (VeltetecUtils.GetNullOrEmpty (sUniqueId) || sUniqueId != "0") {
							// A client still connected at the end is recorded as "E|total"; a
							// disconnected one as "C|total".
							if (oResponse.IsClientConnected) {
								if (sGetDownloadStatus == "session") {
									pContext.Application.Set (sId, "E" + "|" + totalSize.ToString ());
								} else if (sGetDownloadStatus == "file") {
									DownloadStatusInfoReadWrite (pSettingVo, tempPath, "W", sId, "E" + "|" + totalSize.ToString ());
								}
							} else {
								if (sGetDownloadStatus == "session") {
									pContext.Application.Set (sId, "C" + "|" + totalSize.ToString ());
								} else if (sGetDownloadStatus == "file") {
									DownloadStatusInfoReadWrite (pSettingVo, tempPath, "W", sId, "C" + "|" + totalSize.ToString ());
								}
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Inflates a raw deflate byte array. A failure is logged and returns null instead of
        /// throwing.
        /// </summary>
        protected static byte[] DecompressByteArrayDeflate(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, byte[] pInput) {
            using (MemoryStream stream = new MemoryStream()) {
				stream.Write (pInput, 0, pInput.Length);
				// The buffer is rewound after writing so the decompressor reads from the start.
				stream.Seek(0, System.IO.SeekOrigin.Begin);
            	using (Ionic.Zlib.DeflateStream deflateStream = new Ionic.Zlib.DeflateStream(stream, Ionic.Zlib.CompressionMode.Decompress)) {
                	using (MemoryStream output = new MemoryStream()) {
                    	byte[] baUncompress = null;
                    	try {
	                        byte[] buffer = new byte[StaticVariables.iBufferSize];
	                        int bufferLength = buffer.Length;
	                        int bytesRead = -1;
	                        // The loop reads until Read returns 0, because a decompressing
	                        // stream's length is not known in advance.
	                        bytesRead = deflateStream.Read(buffer, 0, bufferLength);
	                        while (bytesRead > 0) {
	                            output.Write(buffer, 0, bytesRead);
	                            bytesRead = deflateStream.Read(buffer, 0, bufferLength);
	                        }
	                        baUncompress = output.ToArray();
	                    }
	                    catch (Exception ex) {
	                        // The message is logged through LogExec, so it appears only in debug
	                        // mode.
	                        LogExec (pLoggerEvent, pSettingVo, "ERROR", "Attempting to unzip file that is not zipped (deflate) - " + ex.ToString ());
	                    }
	                    finally {
	                        output.Close();
	                        deflateStream.Close();
	                    }

	                    // The returned value is null when decompression failed part way, never a
	                    // partial array.
	                    return baUncompress;
	                }
	            }
            }
        }

		/// <summary>
		/// Decompresses gzip data from pInput, starting at its beginning. pInput is closed
		/// afterwards, so the caller cannot reuse it.
		/// </summary>
		protected static byte[] DecompressByteArrayGZip(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, MemoryStream pInput) {
            pInput.Seek(0, System.IO.SeekOrigin.Begin);
            using (Ionic.Zlib.GZipStream zs = new Ionic.Zlib.GZipStream(pInput, Ionic.Zlib.CompressionMode.Decompress)) {
                using (MemoryStream output = new MemoryStream()) {
                    byte[] baUncompress = null;
                    try {
                        byte[] buffer = new byte[StaticVariables.iBufferSize];
                        int bufferLength = buffer.Length;
                        int bytesRead = -1;
                        bytesRead = zs.Read(buffer, 0, bufferLength);
                        while (bytesRead > 0) {
                            output.Write(buffer, 0, bytesRead);
                            bytesRead = zs.Read(buffer, 0, bufferLength);
                        }
                        baUncompress = output.ToArray();
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Attempting to unzip file that is not zipped (gzip) - " + ex.ToString());
                    }
                    finally {
                        output.Close();
                        zs.Close();
						// The input stream is closed in the finally even on success.
						pInput.Close ();
                    }

                    return baUncompress;
                }
            }
        }

        /// <summary>
        /// Returns the content of the first entry of a zip held in pInput. Other entries are
        /// ignored.
        /// </summary>
        protected static byte[] DecompressByteArrayZip(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, MemoryStream pInput) {
			pInput.Seek(0, System.IO.SeekOrigin.Begin);
            using (Ionic.Zip.ZipInputStream zs = new Ionic.Zip.ZipInputStream(pInput))
            {
                using (MemoryStream output = new MemoryStream())
                {
                    // GetNextEntry positions the stream at the first entry. It runs outside the
                    // try, so a stream that is not a zip throws to the caller rather than being
                    // logged.
                    zs.GetNextEntry();
                    byte[] baUncompress = null;
                    try {
                        byte[] buffer = new byte[StaticVariables.iBufferSize];
                        int bufferLength = buffer.Length;
                        int bytesRead = -1;
                        bytesRead = zs.Read(buffer, 0, bufferLength);
                        while (bytesRead > 0) {
                            output.Write(buffer, 0, bytesRead);
                            bytesRead = zs.Read(buffer, 0, bufferLength);
                        }
                        baUncompress = output.ToArray();
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Attempting to unzip file that is not zipped (zip) - " + ex.ToString());
                    }
                    finally {
                        output.Close();
                        zs.Close();
						pInput.Close ();
                    }

                    return baUncompress;
                }
            }
        }

        /// <summary>
        /// Compresses a byte array with raw deflate at best compression and returns the compressed
        /// bytes.
        /// </summary>
        protected static byte[] CompressByteArrayDeflate(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, byte[] pInput) {
            using (MemoryStream stream = new MemoryStream()) {
                using (Ionic.Zlib.DeflateStream deflateStream = new Ionic.Zlib.DeflateStream(stream, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.BestCompression)) {
                    try {
                        deflateStream.Write(pInput, 0, pInput.Length);
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Attempting to zip file that is not zipped (deflate) - " + ex.ToString());
                    }
                    finally {
                        // The deflate stream must be closed before the output is read, because
                        // closing writes the final compressed block.
                        deflateStream.Flush();
                        deflateStream.Close();
                        stream.Close();
                    }

                    // MemoryStream.ToArray still works after Close, which is why the result is
                    // read from the already closed stream.
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Same as the deflate method but with the gzip header and trailer.
        /// </summary>
        protected static byte[] CompressByteArrayGZip(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, byte[] pInput) {
            using (MemoryStream stream = new MemoryStream()) {
                using (Ionic.Zlib.GZipStream zs = new Ionic.Zlib.GZipStream(stream, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.BestCompression)) {
                    try {
                        zs.Write(pInput, 0, pInput.Length);
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Attempting to zip file that is not zipped (gzip) - " + ex.ToString());
                    }
                    finally {
                        zs.Flush();
                        zs.Close();
                        stream.Close();
                    }

                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Wraps the bytes as the single entry of a zip archive and returns the archive bytes.
        /// </summary>
        protected static byte[] CompressByteArrayZip(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, byte[] pInput) {
            using (MemoryStream stream = new MemoryStream()) {
                using (Ionic.Zip.ZipOutputStream zs = new Ionic.Zip.ZipOutputStream(stream)) {
                    zs.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                    // The entry name is a random key. DecompressByteArrayZip reads the first entry
                    // whatever its name.
                    string ZeroName = VeltetecUtils.GenerateUniqueKey(false, true);
                    zs.PutNextEntry(ZeroName);
                    try {
                        zs.Write(pInput, 0, pInput.Length);
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Attempting to unzip file that is not zipped (zip) - " + ex.ToString());
                    }
                    finally {
                        zs.Flush();
                        zs.Close();
                        stream.Close();
                    }

                    return stream.ToArray();
                }
            }
        }

		/// <summary>
		/// Estimates the percentage saved by compressing a file: 0 for already-compressed archive
		/// types, 100 for files smaller than the sample size, and otherwise a measurement on one
		/// sample. The result is (sample − compressed) ÷ sample × 100, rounded.
		/// </summary>
		protected static double GetCompressRateValue(LoggerEventDelegate pLoggerEvent, HttpContext pContext, SettingVo pSettingVo, string pCompressMode, string pFilePath, byte[] pFileByte, long lFileSize) {
            int iLimitSize = StaticVariables.iBufferSizeCompressRate;

			if (!VeltetecUtils.GetNullOrEmpty (pFilePath)) {
				string sFileExtension = VeltetecUtils.GetFileExtension (pFilePath);
				// Archive and image extensions return 0 immediately, without reading the file.
				if (sFileExtension == "zip" || sFileExtension == "egg" || sFileExtension == "gz" || sFileExtension == "jar" || sFileExtension == "rar" || sFileExtension == "tar" || sFileExtension == "tgz" || sFileExtension == "z7z" || sFileExtension == "bz2" || sFileExtension == "iso") {
					return 0;
				}
			}

			// A file smaller than the sample size returns 100 without compressing anything.
			if (lFileSize < iLimitSize) {
				return 100;
			}

            Stream fs = null;
            long fileLength = 0;
            HttpWebRequest req = null;
            HttpWebResponse res = null;
            int compressBytes = 0;
            try {
                // With no byte array, the sample comes from the URL or local file. A URL is
                // requested twice: once for the size, once for the data.
                if (pFileByte == null) {
                    if (pFilePath.StartsWith("http")) {
                        req = (HttpWebRequest) WebRequest.Create (pFilePath);

						if (pSettingVo.GetExternalFileBasicCookieSetting ()) {
							string strCookieValue = GetCookieValue (pContext);
							req.Headers.Add ("Cookie", strCookieValue);
						}
						Hashtable htAddHttpHeader = pSettingVo.GetAddHttpHeader();
						if (htAddHttpHeader != null) {
							foreach (String key in htAddHttpHeader.Keys) {
								req.Headers.Add (key, (String)htAddHttpHeader [key]);
							}
						}

						req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                        req.Timeout = 60000;

                        res = (HttpWebResponse) req.GetResponse ();
                        // A chunked response without a length is downloaded completely to learn
                        // its size, as elsewhere in this class.
                        if (res.Headers["Transfer-Encoding"] == "chunked" && res.ContentLength <= 0 && String.IsNullOrEmpty(res.Headers["Content-Length"])) {
                            Stream stream = res.GetResponseStream();
                            int bufferLength = StaticVariables.iBufferSize;
                            byte[] buffer = new byte[bufferLength];
                            int bytesRead = 0;
                            while ((bytesRead = stream.Read(buffer, 0, bufferLength)) > 0) {
                                fileLength += bytesRead;
                            }
                            stream.Close();
                        }
                        else {
                            fileLength = res.ContentLength;
                        }
						res.Close();


						// The second request supplies the stream the sample is read from.
						req = (HttpWebRequest)WebRequest.Create(pFilePath);
						res = null;
						if (pSettingVo.GetExternalFileBasicCookieSetting()) {
							string strCookieValue = GetCookieValue(pContext);
							req.Headers.Add("Cookie", strCookieValue);
						}
						if (htAddHttpHeader != null) {
							foreach (String key in htAddHttpHeader.Keys) {
								req.Headers.Add (key, (String)htAddHttpHeader [key]);
							}
						}

						req.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
						req.Timeout = 60000;

						res = (HttpWebResponse)req.GetResponse();
						fs = res.GetResponseStream();
					}
					else {
						fs = new FileStream (pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						fileLength = fs.Length;
					}
				}

                try {
                    byte[] baCompress = null;
                    if (pFileByte == null) {
                        byte[] buffer = new byte[iLimitSize];
                        int bufferLength = iLimitSize;
                        if (fs.CanSeek) {
                            // The sample is taken from the middle of the file. With a 5000-byte
                            // file and a 1000-byte sample, it starts at (5000 − 1000) ÷ 2 = 2000.
                            // Network streams cannot seek, so they are sampled from the start.
                            fs.Seek((fileLength - iLimitSize) / 2, SeekOrigin.Begin);
                        }
                        // A short read leaves the rest of the buffer zero, and those zeros are
                        // compressed along with the data.
                        fs.Read(buffer, 0, bufferLength);
                        if (pCompressMode == "1") {
                            baCompress = CompressByteArrayDeflate(pLoggerEvent, pSettingVo, buffer);
                        }
                        else if (pCompressMode == "2") {
                            baCompress = CompressByteArrayGZip(pLoggerEvent, pSettingVo, buffer);
                        }
                        else if (pCompressMode == "3") {
                            baCompress = CompressByteArrayZip(pLoggerEvent, pSettingVo, buffer);
                        }
                    }
                    else {
                        if (pCompressMode == "1") {
                            baCompress = CompressByteArrayDeflate(pLoggerEvent, pSettingVo, pFileByte);
                        }
                        else if (pCompressMode == "2") {
                            baCompress = CompressByteArrayGZip(pLoggerEvent, pSettingVo, pFileByte);
                        }
                        else if (pCompressMode == "3") {
                            baCompress = CompressByteArrayZip(pLoggerEvent, pSettingVo, pFileByte);
                        }
                    }
                    // If compression throws, compressBytes stays 0 and the formula returns 100.
                    compressBytes = baCompress.Length;
                    baCompress = null;
                }
                catch (Exception) {
                }
                finally {
                    if (pFileByte == null) {
                        fs.Close();
                    }
                }
			}
            finally {
                if (pFileByte == null) {
                    if (pFilePath.StartsWith("http")) {
                        res.Close();
                    }
                }
                else {
                    pFileByte = null;
                }
            }

			// Example: a 1000-byte sample compressing to 250 bytes gives (1000 − 250) ÷ 1000 × 100
			// = 75.
			return Math.Round(((iLimitSize - compressBytes) / (iLimitSize * 1.0)) * 100);
		}

        /// <summary>
        /// Returns the forwarded-for header if present, otherwise REMOTE_ADDR, otherwise
        /// UserHostAddress. A forwarded list with several addresses is returned as one string.
        /// </summary>
        protected static string GetClientIpAddress(HttpContext pContext) {
            string sUserIpaddr = pContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (VeltetecUtils.GetNullOrEmpty(sUserIpaddr)) {
                sUserIpaddr = pContext.Request.ServerVariables["REMOTE_ADDR"];
            }
            if (VeltetecUtils.GetNullOrEmpty(sUserIpaddr)) {
                sUserIpaddr = pContext.Request.UserHostAddress;
            }
			return (sUserIpaddr);
		}

        /// <summary>
        /// Walks a chain of proxy and forwarding variables and takes the first value that is
        /// neither empty nor "unknown", ignoring case. It ends with REMOTE_ADDR.
        /// </summary>
        protected static string GetClientIpAddressEx(HttpContext pContext)
        {
			string strIPAddress = pContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            // Each step runs only while the current value is empty or "unknown", so the first
            // usable value is kept.
            if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
            {
				strIPAddress = pContext.Request.ServerVariables["Proxy-Client-IP"];
            }
			if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
			{
				strIPAddress = pContext.Request.ServerVariables["WL-Proxy-Client-IP"];
			}
			if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
			{
				strIPAddress = pContext.Request.ServerVariables["HTTP_CLIENT_IP"];
			}
			if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
			{
				strIPAddress = pContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
			}
			if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
			{
				strIPAddress = pContext.Request.ServerVariables["X-Real-IP"];
			}
			if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
			{
				strIPAddress = pContext.Request.ServerVariables["X-RealIP"];
			}
			if (VeltetecUtils.GetNullOrEmpty(strIPAddress) || strIPAddress.ToUpper().Equals("UNKNOWN"))
			{
				strIPAddress = pContext.Request.ServerVariables["REMOTE_ADDR"];
			}

			// If every source is empty or "unknown", the last value read is returned as is.
			return strIPAddress;
		}

        /// <summary>
        /// Picks the machine's IPv4 address on an interface that is up and has a gateway. It
        /// returns the first DNS-eligible, DHCP-assigned address at once; otherwise it returns the
        /// best fallback found, or an empty string.
        /// </summary>
        protected static string GetLocalIpAddress() {
            System.Net.NetworkInformation.UnicastIPAddressInformation mostSuitableIp = null;

            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var network in networkInterfaces) {
                if (network.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) {
                    continue;
                }

                var properties = network.GetIPProperties();
                // Interfaces without a gateway, such as isolated virtual adapters, are skipped.
                if (properties.GatewayAddresses.Count == 0) {
                    continue;
                }

                foreach (var address in properties.UnicastAddresses) {
                    if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) {
                        continue;
                    }

                    if (System.Net.IPAddress.IsLoopback(address.Address)) {
                        continue;
                    }

                    // A non-DNS-eligible address is kept only as the weakest fallback, and only if
                    // nothing was stored yet.
                    if (!address.IsDnsEligible) {
                        if (mostSuitableIp == null)
                            mostSuitableIp = address;
                        continue;
                    }

                    // The best IP is the IP got from DHCP server
                    if (address.PrefixOrigin != System.Net.NetworkInformation.PrefixOrigin.Dhcp) {
                        // A DNS-eligible address that did not come from DHCP replaces a stored
                        // non-eligible one, but the first eligible address found is kept.
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible) {
                            mostSuitableIp = address;
                        }
                        continue;
                    }

                    // The first DHCP-assigned, DNS-eligible IPv4 address ends the search.
                    return address.Address.ToString();
                }
            }

            // The empty string is what callers get when the machine has no suitable IPv4 address.
            return mostSuitableIp != null
                ? mostSuitableIp.Address.ToString()
                : "";
        }

		/// <summary>
		/// Keeps a download status as the name of an empty .tmp file in temp/&lt;pGuid&gt;, with
		/// "|" stored as "^". "R" returns the current status, "W" records a new one, and "D"
		/// removes the folder.
		/// </summary>
		protected static string DownloadStatusInfoReadWrite(SettingVo pSettingVo, string pTempPath, string pMode, string pGuid, string pStatus) {
			char cPathChar = StaticVariables.cPathChar;
			// GetTempFolder creates the folder, so even a read for an unknown guid leaves an empty
			// folder behind.
			string StatusFolderPath = GetTempFolder (pSettingVo, pTempPath, pGuid) + cPathChar;

			DirectoryInfo dir = new DirectoryInfo (StatusFolderPath);
			// A write removes at most one old file, so up to two status files can exist at once.
			// Only the first two listed are considered.
			FileInfo[] fi = dir.GetFiles ("*.tmp");

			if (pMode == "R") {
				// A single file's name is returned with "^" turned back into "|". With no file the
				// result is an empty string.
				if (fi.Length == 1) {
					return fi [0].Name.Replace (".tmp", "").Replace("^", "|");
				}
				else if (fi.Length > 1) {
					string beforeFileInfoName = fi[0].Name.Replace (".tmp", "");
					string afterFileInfoName = fi[1].Name.Replace (".tmp", "");
					// A status starting with "C" or "E" (cancelled or ended) takes precedence over
					// a progress value.
					if (beforeFileInfoName.Substring (0, 1) == "C" || beforeFileInfoName.Substring (0, 1) == "E") {
						return beforeFileInfoName.Replace("^", "|");
					}
					else if (afterFileInfoName.Substring (0, 1) == "C" || afterFileInfoName.Substring (0, 1) == "E") {
						return afterFileInfoName.Replace("^", "|");
					}
					else {
						// Otherwise the larger number after "^" wins. For "1000^200" and
						// "1000^400", the result is "1000|400".
						long beforeFileInfoLength = Convert.ToInt64(beforeFileInfoName.Substring(beforeFileInfoName.IndexOf("^") + 1));
						long afterFileInfoLength = Convert.ToInt64(afterFileInfoName.Substring(afterFileInfoName.IndexOf("^") + 1));
						if (beforeFileInfoLength > afterFileInfoLength) {
							return beforeFileInfoName.Replace("^", "|");
						}
						else {
							return afterFileInfoName.Replace("^", "|");
						}
					}
				}
                return "";
			}
			else if (pMode == "W") {
				// Before writing, the less relevant of two existing files is deleted using the
				// same ranking as the read, so the newest information survives.
				if (fi.Length > 1) {
					string beforeFileInfoName = fi[0].Name.Replace (".tmp", "");
					string afterFileInfoName = fi[1].Name.Replace (".tmp", "");
					if (beforeFileInfoName.Substring (0, 1) == "C" || beforeFileInfoName.Substring (0, 1) == "E") {
						fi[1].Delete();
					} else if (afterFileInfoName.Substring (0, 1) == "C" || afterFileInfoName.Substring (0, 1) == "E") {
						fi[0].Delete();
					} else {
						long beforeFileInfoLength = Convert.ToInt64(beforeFileInfoName.Substring(beforeFileInfoName.IndexOf("^") + 1));
						long afterFileInfoLength = Convert.ToInt64(afterFileInfoName.Substring(afterFileInfoName.IndexOf("^") + 1));
						if (beforeFileInfoLength > afterFileInfoLength) {
							fi[1].Delete();
						}
						else {
							fi[0].Delete();
						}
					}
				}

				// FileMode.Create makes an empty file whose name is the status. Writing the same
				// status twice leaves one file.
				using (FileStream fs = new FileStream (StatusFolderPath + pStatus.Replace("|", "^") + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None)) {
					fs.SetLength (0);
					fs.Close ();
				}

                return "";
			}

            // "D" deletes the whole status folder, including any other files in it.
            if (pMode == "D") {
                ForceDeleteDirectory(StatusFolderPath);

                return "";
            }

            return "";
		}

        /// <summary>
        /// Clears the attributes, such as read-only, on the folder and its direct children, then
        /// deletes the folder recursively.
        /// </summary>
        protected static void ForceDeleteDirectory(string pPath) {
            DirectoryInfo di = new DirectoryInfo(pPath);
            di.Attributes = FileAttributes.Normal;

            // Only the folder's direct entries are reset; files in deeper subfolders keep their
            // attributes.
            foreach (var file in di.GetFileSystemInfos()) {
                file.Attributes = FileAttributes.Normal;
            }

            di.Delete(true);
        }

		/// <summary>
		/// Computes a file's hash as lowercase hex. Mode "1" gives MD5, mode "2" gives HMAC-SHA256.
		/// It returns an empty string when the file is missing and for other modes.
		/// </summary>
		protected static string HashValueExtract(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pFilePath, string pHashMode, string pHashKey) {
			String strHashValue = String.Empty;
			if (File.Exists(pFilePath)) {
                FileStream fs = File.Open (pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                switch (pHashMode) {
                // BitConverter produces uppercase hex with dashes. The dashes are removed and the
                // result lower-cased, so MD5 gives 32 lowercase characters.
                case "1":
                    try {
                        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                        strHashValue = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", String.Empty);
                        strHashValue = strHashValue.ToLower();
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Error : " + ex.ToString());
                    }
                    finally {
                        fs.Close();
                    }
                    break;
                case "2":
                    // The default key is the first 11 characters of the server version. A
                    // non-empty pHashKey replaces it, cut to 16 characters if longer.
                    string strKey = StaticVariables.strServerVersion.Substring (0, 11);
					if (pHashKey != "") {
						if (pHashKey.Length > 16) {
							strKey = pHashKey.Substring (0, 16);
						}
						else {
							strKey = pHashKey;
						}
					}
                    
                    HMACSHA256 hmac = new HMACSHA256(new ASCIIEncoding().GetBytes(strKey));
                    int bufferLength = StaticVariables.iBufferSize;
                    byte[] buffer = new byte[bufferLength];
                    int bytesRead = 0;
                    try {
                        // The file is hashed block by block, so large files are not loaded into
                        // memory.
                        while ((bytesRead = fs.Read(buffer, 0, bufferLength)) > 0) {
                            hmac.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                        }
                        hmac.TransformFinalBlock(buffer, 0, 0);
                    }
                    catch (Exception ex) {
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "Error : " + ex.ToString());
                    }
                    finally {
                        fs.Close();
                    }

                    // The output format matches SendFileToClient's stored HMAC, so the two values
                    // can be compared directly.
                    foreach (byte bytehash in hmac.Hash) {
                        strHashValue += String.Format("{0:x2}", bytehash);
                    }
                    break;
                }
			}
            else {
                LogExec(pLoggerEvent, pSettingVo, "ERROR", "Error : Not found file on server - FilePath : " + pFilePath);
            }

			return strHashValue;
		}

        /// <summary>
        /// Returns the response text unchanged for same-host requests. When the referrer's host
        /// differs from the request's, the text is wrapped between the two postMessage text
        /// constants.
        /// </summary>
        protected static String GetResponseString(HttpContext pContext, Hashtable pParameter, string pResponseString) {
			string strResponseString = String.Empty;
			string sReferer = "";
			// The Referer header is used first; when it is missing, the first Origin value is
			// used.
			Uri sReUrl = pContext.Request.UrlReferrer;
			string[] origin = pContext.Request.Headers.GetValues("Origin");
			if (sReUrl == null) {
				if (origin != null) {
					sReferer = origin[0].ToString();
				}
			} else {
				sReferer = sReUrl.ToString();
			}

			// No wrapping happens when k22 is empty or when the request has neither Referer nor
			// Origin. A null parameter table skips the k22 test.
			if ((pParameter != null && VeltetecUtils.GetNullOrEmpty ((string)pParameter ["k22"])) || (sReUrl == null && origin == null)) {
				strResponseString = pResponseString;
			} else {
				sReferer = sReferer.Replace ("http://", "");
				sReferer = sReferer.Replace ("https://", "");
				int index = sReferer.IndexOf ("/");
				if (index > -1) {
					sReferer = sReferer.Substring (0, index);
				}
				string strUrl = pContext.Request.Url.Authority;
				if (sReferer != strUrl) {
					// strResponseString is empty here, so the result is the first constant, the
					// response and the second constant.
					strResponseString = strResponseString + StaticVariables.strPostMessageText1 + pResponseString + StaticVariables.strPostMessageText2;
				} else {
					strResponseString = pResponseString;
				}
			}

			return (strResponseString);
		}

        /// <summary>
        /// Returns "027|..." when the configured regex matches the path, otherwise an empty string.
        /// The path is logged on a match.
        /// </summary>
        protected static String CheckFilePath(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pFilePath) {
            string strFailedMessage = string.Empty;
            if (pSettingVo.GetCheckFilePathRegex().IsMatch(pFilePath)) {
                strFailedMessage = "027|The file path contains a null byte attack string";
                LogExec(pLoggerEvent, pSettingVo, "ERROR", "The file path contains a null byte attack string - FilePath : " + pFilePath);
            }

			return (strFailedMessage);
		}

        /// <summary>
        /// Validates an upload name. It rejects names containing a blacklisted word (023), then
        /// checks the extension against an allow or deny list (024). An empty string means the name
        /// passed.
        /// </summary>
        protected static String CheckUploadFileName(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pFileName) {
            string strFailedMessage = string.Empty;
            string[] aryFileBlackWordListRec = pSettingVo.GetFileBlackWordList();
            if (aryFileBlackWordListRec != null) {
                LogExec(pLoggerEvent, pSettingVo, "INFO", "FileBlackWord Check Start");
                for (int i = 0, iFileBlackWordListLength = aryFileBlackWordListRec.Length; i < iFileBlackWordListLength; i++) {
                    // The word search is ordinal and case-sensitive, and the first hit stops the
                    // scan.
                    if (pFileName.IndexOf(aryFileBlackWordListRec[i]) > -1) {
                        strFailedMessage = "023|There does not allow the string included in file name";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "There does not allow the string included in file name - FileName : " + pFileName);
                        break;
                    }
                }
            }

			if (!VeltetecUtils.GetNullOrEmpty (strFailedMessage)) {
				return (strFailedMessage);
			}

            string[] aryFileExtenstionListUpload = pSettingVo.GetFileExtensionListUpload();
            if (aryFileExtenstionListUpload != null) {
                LogExec(pLoggerEvent, pSettingVo, "INFO", "FileExtension Check Start");
                string fileExtensionRec = VeltetecUtils.GetFileExtension(pFileName);
                // Characters matched by the configured regex are removed from the extension before
                // comparing.
                fileExtensionRec = pSettingVo.GetCheckFileExtensionRegex().Replace(fileExtensionRec, "");

                int iAllowOrLimitUpload = pSettingVo.GetAllowOrLimitUpload();
                int arrLength = aryFileExtenstionListUpload.Length;
                for (int i = 0; i < arrLength; i++) {
                    // The list entries are lower-cased in place, which changes the array held by
                    // the settings for later calls too.
                    aryFileExtenstionListUpload[i] = aryFileExtenstionListUpload[i].ToLower();
                }
                // Mode 0 is a deny list: an extension found in it is rejected.
                if (iAllowOrLimitUpload == 0) {
                    if (arrLength > 0 && (Array.IndexOf(aryFileExtenstionListUpload, fileExtensionRec.ToLower()) > -1)) {
						strFailedMessage = "024|" + fileExtensionRec + "is not allowed file extension";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", fileExtensionRec + "is not allowed file extension - FileName : " + pFileName);
                    }
                }
                else if (iAllowOrLimitUpload == 1) {
                    // Mode 1 is an allow list: an extension missing from it is rejected. In both
                    // modes an empty list restricts nothing.
                    if (arrLength > 0 && (Array.IndexOf(aryFileExtenstionListUpload, fileExtensionRec.ToLower()) < 0)) {
						strFailedMessage = "024|" + fileExtensionRec + "is not allowed file extension";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", fileExtensionRec + "is not allowed file extension - FileName : " + pFileName);
                    }
                }
            }

			return (strFailedMessage);
		}

        /// <summary>
        /// Checks that pFilePath lies inside one of the allowed upload ("U") or download ("D")
        /// folders and returns code 025 or 026 when it does not. A null list, or any other flag,
        /// allows everything.
        /// </summary>
        protected static String AllowDirectoryPathCheck(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pFilePath, string pUploadDownloadFlag) {
            string strFailedMessage = string.Empty;

			string[] aryAllowDirectoryPathList = null;
			if (pUploadDownloadFlag == "U") {
				aryAllowDirectoryPathList = pSettingVo.GetAllowUploadDirectoryPath();
			}
			else if (pUploadDownloadFlag == "D") {
				aryAllowDirectoryPathList = pSettingVo.GetAllowDownloadDirectoryPath();
			}
            if (aryAllowDirectoryPathList != null) {
                bool bExist = false;
                for (int i = 0, iAllowDirectoryPathListLength = aryAllowDirectoryPathList.Length; i < iAllowDirectoryPathListLength; i++) {
					char cPathChar = Path.DirectorySeparatorChar;
                    // Both paths are made absolute, and the allowed one loses its trailing
                    // separators so the boundary test below works.
                    string sAllowPath = new FileInfo(aryAllowDirectoryPathList[i]).FullName.TrimEnd(cPathChar);
                    string sFilePath = new FileInfo(pFilePath).FullName;
                    // A match needs equality or the allowed path followed by a separator. With
                    // allowed D:\data, D:\data\x passes and D:\database\x fails. The comparison is
                    // case-sensitive.
                    if (sFilePath == sAllowPath || sFilePath.StartsWith(sAllowPath + cPathChar)) {
                        bExist = true;
                        break;
                    }
                }
                // Failure codes differ by direction: 025 for upload, 026 for download.
                if (!bExist) {
					if (pUploadDownloadFlag == "U") {
                        strFailedMessage = "025|This is not an uploadable path.";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "This is not an uploadable path. - FilePath : " + pFilePath);
                    }
					else if (pUploadDownloadFlag == "D") {
						strFailedMessage = "026|It is not a downloadable / openable path.";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", "It is not a downloadable / openable path. - FilePath : " + pFilePath);
                    }
                }
            }

			return (strFailedMessage);
		}

        /// <summary>
        /// Same allow/deny logic as the upload check, but with no regex clean-up and no
        /// lower-casing, so the extension must match the list's case exactly.
        /// </summary>
        protected static String CheckDownloadFileExtension(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pFilePath) {
            string strFailedMessage = string.Empty;
            string[] aryFileExtenstionListDownload = pSettingVo.GetFileExtensionListDownload();
            if (aryFileExtenstionListDownload != null) {
                LogExec(pLoggerEvent, pSettingVo, "INFO", "FileExtension Check Start");
                string fileExtensionRec = VeltetecUtils.GetFileExtension(pFilePath);

                int iAllowOrLimitDownload = pSettingVo.GetAllowOrLimitDownload();
                int arrLength = aryFileExtenstionListDownload.Length;
                if (iAllowOrLimitDownload == 0) {
                    // Mode 0 rejects listed extensions, mode 1 rejects unlisted ones, and an empty
                    // list rejects nothing.
                    if (arrLength > 0 && (Array.IndexOf(aryFileExtenstionListDownload, fileExtensionRec) > -1)) {
						strFailedMessage = "024|" + fileExtensionRec + "is not allowed file extension";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", fileExtensionRec + "is not allowed file extension - FilePath : " + pFilePath);
                    }
                }
                else if (iAllowOrLimitDownload == 1) {
                    if (arrLength > 0 && (Array.IndexOf(aryFileExtenstionListDownload, fileExtensionRec) < 0)) {
						strFailedMessage = "024|" + fileExtensionRec + "is not allowed file extension";
                        LogExec(pLoggerEvent, pSettingVo, "ERROR", fileExtensionRec + "is not allowed file extension - FilePath : " + pFilePath);
                    }
                }
            }
            return strFailedMessage;
        }

        /// <summary>
        /// Checks that pUrl begins with an allowed prefix and returns "028|..." when it does not.
        /// pDomain is always put first in the list when a configured list exists, or when there is
        /// none and pDirectDownload is empty.
        /// </summary>
        protected static String AllowExternalDownloadUrlCheck(LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, string pUrl, string pDomain, string pDirectDownload) {
            string strFailedMessage = "";
            string[] aryAllowExternalDownloadUrlList = pSettingVo.GetAllowExternalDownloadUrl();
            // With no configured list and a non-empty pDirectDownload, the list stays null and
            // every URL is accepted.
            if (VeltetecUtils.GetNullOrEmpty(pDirectDownload) && aryAllowExternalDownloadUrlList == null) {
                aryAllowExternalDownloadUrlList = new string[1] { pDomain };
            }
            else if (aryAllowExternalDownloadUrlList != null) {
                string[] aryConfigUrlList = aryAllowExternalDownloadUrlList;
                int iConfigUrlListLength = aryConfigUrlList.Length;
                aryAllowExternalDownloadUrlList = new string[iConfigUrlListLength + 1];
                aryAllowExternalDownloadUrlList[0] = pDomain;
                for (int i = 0; i < iConfigUrlListLength; i++) {
                    aryAllowExternalDownloadUrlList[i + 1] = aryConfigUrlList[i];
                }
            }

            // An empty string is returned whenever any prefix matches or no list applies.
            if (aryAllowExternalDownloadUrlList != null) {
                bool bExist = false;
                for (int i = 0, iAllowExternalDownloadUrlListLength = aryAllowExternalDownloadUrlList.Length; i < iAllowExternalDownloadUrlListLength; i++) {
                    // Both sides are lower-cased, so scheme and host comparisons ignore case. An
                    // allowed entry ending in "/" accepts any continuation after it.
                    string sUrl = aryAllowExternalDownloadUrlList[i].ToLower();
                    string sRequestUrl = pUrl.ToLower();
                    // 허용 주소 뒤가 경로, 쿼리, 조각으로 이어질 때만 같은 호스트로 본다 (a.com 이 a.com.b.net 을 허용하지 않도록)
                    if (sRequestUrl.StartsWith(sUrl) && (sUrl.EndsWith("/") || sRequestUrl.Length == sUrl.Length || "/?#".IndexOf(sRequestUrl[sUrl.Length]) > -1)) {
                    	bExist = true;
                        break;
                    }
                }
                if (!bExist) {
                    // The rejected URL is logged in full.
                    strFailedMessage = "028|It is not a downloadable / openable url.";
                    LogExec(pLoggerEvent, pSettingVo, "ERROR", "It is not a downloadable / openable url. - Url : " + pUrl);
                }
            }

			return (strFailedMessage);
		}

		/// <summary>
		/// Joins every cookie of the incoming request as "name=value;" with no spaces, for
		/// forwarding in a single Cookie header. A request without cookies yields an empty string.
		/// </summary>
		protected static String GetCookieValue(HttpContext pContext) {
			string strCookieValue = "";
			int cookiesCount = pContext.Request.Cookies.Count;
			for (int i = 0; i < cookiesCount; i++) {
				strCookieValue += pContext.Request.Cookies[i].Name + "=" + pContext.Request.Cookies[i].Value + ";";
			}

			return (strCookieValue);
		}
    }
}
