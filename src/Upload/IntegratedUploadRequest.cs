/*
 * Handles one file upload from start to finish, ending each outcome with a single tagged envelope
 * holding [OK] or [FAIL] plus text passed through GetEncryptStringCommon with the request's
 * secureMode and secureKey. Run first checks an optional expiry value and the client agent. It
 * then resolves the target path, lets the before-upload callback move or veto it, and validates
 * path, name and directory. Next it streams the first posted file to disk, optionally
 * Base64-decoding, decrypting and decompressing it, and compares an HMAC-SHA256 of the written
 * bytes with the client's digest. Finally it builds the client-facing path, lets the after-upload
 * callback adjust the reply, and writes the result.
 */
using System;
using System.Web;
using System.IO;
using System.Text;
using System.Collections;
using System.Security.Cryptography;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload.Upload {
	/// <summary>
	/// Keeps everything Run needs in fields set once by the constructor; nothing is reset after Run
	/// completes.
	/// </summary>
	public class IntegratedUploadRequest : CommonUtils {
		HttpContext hcContext;
		/// <summary>
		/// Optional callbacks; a null value makes Run skip the matching step.
		/// </summary>
		BeforeUploadEventDelegate eBeforeUploadEvent;
		AfterUploadEventDelegate eAfterUploadEvent;

		LoggerEventDelegate eLoggerEvent;

		SettingVo settingVo;
		/// <summary>
		/// Parsed request values keyed by short codes; every lookup casts to string, so a missing
		/// key yields null.
		/// </summary>
		Hashtable htParameter;

		/// <summary>
		/// Only stores its arguments; all checks and file I/O wait for Run.
		/// </summary>
		public IntegratedUploadRequest( HttpContext pContext, BeforeUploadEventDelegate pBeforeUploadEvent, AfterUploadEventDelegate pAfterUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter ) {
			this.hcContext = pContext;
			this.eBeforeUploadEvent = pBeforeUploadEvent;
			this.eAfterUploadEvent = pAfterUploadEvent;
			this.eLoggerEvent = pLoggerEvent;
			this.settingVo = pSettingVo;
			this.htParameter = pParameter;
		}

		/// <summary>
		/// Each failure branch clears the response, writes one [FAIL] envelope and returns, so
		/// later steps can assume that earlier checks passed.
		/// </summary>
		public void Run() {
			try {
				// krv, when present, is an expiry time in the same 14-digit UTC yyyyMMddHHmmss
				// form as strNowDate below; when absent, the request passes only if forced
				// validation is off.
				string strRequestValidation = ( string ) htParameter[ "krv" ];
				if ( !VeltetecUtils.GetNullOrEmpty( strRequestValidation ) ) {
					string strUserAgent = hcContext.Request.UserAgent;
					// In the agent runtime, only clients whose uppercased user agent begins with
					// the fixed marker are accepted; IndexOf must be exactly 0, so a marker
					// appearing later in the string still fails with code 400.
					if ( settingVo.GetRuntimes() == "agent" ) {
						if ( VeltetecUtils.GetNullOrEmpty( strUserAgent ) || strUserAgent.ToUpper().IndexOf( "RAONKDEXT5" ) != 0 ) {
							LogExec( eLoggerEvent, settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation );

							string strResError = "[FAIL]" + GetEncryptStringCommon( "400|Upload request validation failed", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
							hcContext.Response.Clear();
							hcContext.Response.Write( "<SELRITIX>" + strResError + "</SELRITIX>" );
							return;
						}
					}

					// Because the format runs from year down to second, comparing the two strings
					// as longs orders them in time. A krv one second below the current value is
					// rejected with 401, while an equal one passes. long.Parse throws on non-digit
					// input, and the outer catch reports that.
					String strNowDate = DateTime.UtcNow.ToString( "yyyyMMddHHmmss" );
					if ( long.Parse( strRequestValidation ) < long.Parse( strNowDate ) ) {
						LogExec( eLoggerEvent, settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate );

						string strResError = "[FAIL]" + GetEncryptStringCommon( "401|Upload request validation failed", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>" + strResError + "</SELRITIX>" );
						return;
					}
				}
				else if ( settingVo.GetUseForceRequestValidation() ) {
					LogExec( eLoggerEvent, settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation );
					string strResError = "[FAIL]" + GetEncryptStringCommon( "402|Upload request validation failed", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
					hcContext.Response.Clear();
					hcContext.Response.Write( "<SELRITIX>" + strResError + "</SELRITIX>" );
					return;
				}

				char chrServerPathSeparate = StaticVariables.cPathChar;
				string strShareValue = String.Empty;
				String strGuid = ( string ) htParameter[ "k12" ];
				string strOriginalFileName = ( string ) htParameter[ "k14" ];
				string strFileIndex = ( string ) htParameter[ "k20" ];
				string strCustomValue = ( string ) htParameter[ "k21" ];
				if ( strCustomValue == null ) {
					strCustomValue = "";
				}
				string strResult = "";

				// The returned string is 'location|flag', split on StaticVariables.strVertical.
				// Flag '1' marks that a file already exists at the location, and a location
				// beginning with 'error' carries 'error|code|message' instead of a path.
				string strResInfo = GetFileLocationInfo( eLoggerEvent, settingVo, htParameter, hcContext, true, strGuid );

				string strExistFile = strResInfo.Split( StaticVariables.strVertical )[ 1 ];
				String strNewFileLocation = strResInfo.Split( StaticVariables.strVertical )[ 0 ];

				if ( VeltetecUtils.GetNullOrEmpty( strNewFileLocation ) ) {
					LogExec( eLoggerEvent, settingVo, "ERROR", "The file location is null or empty - NewFileLocation : " + strNewFileLocation );
					hcContext.Response.Clear();
					hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( "005|The file location is null or empty", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
					return;
				}
				else if ( strNewFileLocation.IndexOf( "error" ) == 0 ) {
					// Element 1 is the code and element 2 the message; they are re-joined as
					// 'code|message', the same shape every other failure reply uses.
					string[] strArrError = strNewFileLocation.Split( '|' );
					LogExec( eLoggerEvent, settingVo, "ERROR", strArrError[ 2 ] );
					hcContext.Response.Clear();
					hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( strArrError[ 1 ] + "|" + strArrError[ 2 ], ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
					return;
				}

				LogExec( eLoggerEvent, settingVo, "INFO", "strNewFileLocation : " + strNewFileLocation );

				// CustError stays null and bolExecSkipFlag stays false when there is no
				// before-upload callback.
				CustomError CustError = null;
				bool bolExecSkipFlag = false;
				if ( eBeforeUploadEvent != null ) {
					// The original location is kept so that a change made by the callback can be
					// detected after it returns.
					String strTempNewFileLocation = strNewFileLocation;
					try {
						EventVo eventVo = new EventVo();
						eventVo.SetContext( hcContext );
						eventVo.SetNewFileLocation( strNewFileLocation );
						eventVo.SetCustomValue( strCustomValue );
						eventVo.SetFileIndex( strFileIndex );
						eventVo.SetCustomObject( settingVo.GetCustomObject() );
						eventVo.SetOriginalFileName( strOriginalFileName );
						eventVo.SetGuid( strGuid );

						// The callback may rewrite the location, set a custom error to veto the
						// upload, set the skip flag to keep an existing file, and hand a share
						// value on to the after-upload callback; an exception from it becomes
						// error 100.
						eBeforeUploadEvent( eventVo );

						strNewFileLocation = eventVo.GetNewFileLocation();
						CustError = eventVo.GetCustomError();
						bolExecSkipFlag = eventVo.GetSkipFlag();
						strShareValue = eventVo.GetShareValue();
					}
					catch ( Exception ex ) {
						LogExec( eLoggerEvent, settingVo, "ERROR", "BeforeUploadEvent Exception : " + ex.ToString() );
						string strResBeforeError = "100|BeforeUploadEvent Exception : " + ex.Message;
						strResBeforeError = "[FAIL]" + GetEncryptStringCommon( strResBeforeError, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>" + strResBeforeError + "</SELRITIX>" );
						return;
					}

					// When the callback moved the target, an existing file at the old place is
					// deleted first. BeforeUploadEventPathChange then returns the same
					// 'location|flag' pair, so the exist flag is recomputed for the new location.
					if ( strTempNewFileLocation != strNewFileLocation ) {
						if ( strExistFile == "1" ) {
							File.Delete( strTempNewFileLocation );
						}

						strNewFileLocation = BeforeUploadEventPathChange( settingVo, htParameter, strNewFileLocation, true );

						strExistFile = strNewFileLocation.Split( StaticVariables.strVertical )[ 1 ];
						strNewFileLocation = strNewFileLocation.Split( StaticVariables.strVertical )[ 0 ];
					}
				}

				// The three checks run only on the final location chosen after the callback. Each
				// returns an empty string on success, or a ready 'code|message' text that is sent
				// as it is.
				if ( CustError == null ) {
					string strCheckFilePath = CheckFilePath( eLoggerEvent, settingVo, strNewFileLocation );
					if ( !VeltetecUtils.GetNullOrEmpty( strCheckFilePath ) ) {
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( strCheckFilePath, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
						return;
					}

					string strFileName = Path.GetFileName( strNewFileLocation );
					string strCheckFileName = CheckUploadFileName( eLoggerEvent, settingVo, strFileName );
					if ( !VeltetecUtils.GetNullOrEmpty( strCheckFileName ) ) {
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( strCheckFileName, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
						return;
					}

					string strCheckDirectory = AllowDirectoryPathCheck( eLoggerEvent, settingVo, strNewFileLocation, "U" );
					if ( !VeltetecUtils.GetNullOrEmpty( strCheckDirectory ) ) {
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( strCheckDirectory, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
						return;
					}
				}
				else {
					strResult = CustError.GetErrorCode() + "|" + CustError.GetErrorMessage();
					LogExec( eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strResult );
					strResult = "[FAIL]" + GetEncryptStringCommon( strResult, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
					hcContext.Response.Clear();
					hcContext.Response.Write( "<SELRITIX>" + strResult + "</SELRITIX>" );
					return;
				}

				// The flag pair selects one of three outcomes. With no existing file, a new one is
				// written; an existing file without skip is deleted and rewritten; an existing
				// file with skip is left untouched and only the reply steps below run.
				if ( strExistFile == "1" && !bolExecSkipFlag ) {
					File.Delete( strNewFileLocation );
				}

				if ( strExistFile != "1" || !bolExecSkipFlag ) {
					// The folder is everything before the last server path separator. After
					// CreateFolder, Exists is checked again because only that check shows whether
					// creation worked; if it did not, the reply is 008.
					string strFolderLocation = strNewFileLocation.Substring( 0, strNewFileLocation.LastIndexOf( chrServerPathSeparate ) );
					if ( !Directory.Exists( strFolderLocation ) ) {
						CreateFolder( strFolderLocation );
					}

					if ( !Directory.Exists( strFolderLocation ) ) {
						LogExec( eLoggerEvent, settingVo, "ERROR", "Not found directory on server - NewFolderLocation : " + strFolderLocation );
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( "008|Not found directory on server", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
						return;
					}

					// Any non-empty k04 marks the body as compressed; whether it is actually
					// decompressed is decided later by its numeric value.
					string strCompressType = ( string ) htParameter[ "k04" ];
					bool bolCompress = false;
					if ( !VeltetecUtils.GetNullOrEmpty( strCompressType ) ) {
						bolCompress = true;
					}

					LogExec( eLoggerEvent, settingVo, "INFO", "strFilePath : " + strNewFileLocation );

					CustError = null;
					bool bolEncoded = false;
					// A non-empty encoded header means the posted file body is Base64 text rather
					// than raw bytes.
					if ( !VeltetecUtils.GetNullOrEmpty( hcContext.Request.Headers[ "SELRITIX-Encoded" ] ) ) {
						LogExec( eLoggerEvent, settingVo, "INFO", "Header : SELRITIX-Encoded - " + hcContext.Request.Headers[ "SELRITIX-Encoded" ] );
						bolEncoded = true;
					}

					string strType = ( string ) htParameter[ "k02" ];
					string strDigestType = ( string ) htParameter[ "k03" ];

					// The key text is the first 11 characters of the server version, or of
					// secureKey when one is given; it feeds both the cipher and the HMAC.
					string strKey = StaticVariables.strServerVersion.Substring( 0, 11 );
					if ( !string.IsNullOrEmpty( ( string ) htParameter[ "secureKey" ] ) ) {
						strKey = ( ( string ) htParameter[ "secureKey" ] ).Substring( 0, 11 );
					}

					RijndaelManaged rijmDecryption = null;
					ICryptoTransform decryptor = null;
					HMACSHA256 hmac = null;
					// k02 selects decryption: '1' uses the 128 key-size constant and '2' the 256
					// one, while any other value leaves rijmDecryption null so the body is stored
					// as received.
					if ( !VeltetecUtils.GetNullOrEmpty( strType ) ) {
						if ( strType == "1" || strType == "2" ) {
							int iCipherKeySize = 0;
							if ( strType == "1" ) {
								iCipherKeySize = StaticVariables.iCipherKeySize128;
							}
							else if ( strType == "2" ) {
								iCipherKeySize = StaticVariables.iCipherKeySize256;
							}
							int iCipherBlockSize = StaticVariables.iCipherBlockSize;

							// The size constants are byte counts, which is why KeySize and
							// BlockSize multiply them by 8. The UTF-8 key bytes are copied to the
							// front of both the key and the IV, truncated to fit.
							byte[] pbEncryKey = new byte[ iCipherKeySize ];
							byte[] pbEncryIV = new byte[ iCipherBlockSize ];

							byte[] bKey = Encoding.UTF8.GetBytes( strKey );

							Array.Copy( bKey, pbEncryKey, Math.Min( pbEncryKey.Length, bKey.Length ) );
							Array.Copy( bKey, pbEncryIV, Math.Min( pbEncryIV.Length, bKey.Length ) );

							rijmDecryption = new RijndaelManaged();
							rijmDecryption.KeySize = iCipherKeySize * 8;
							rijmDecryption.BlockSize = iCipherBlockSize * 8;
							// With CBC and PKCS7 the decryptor holds back the last block until
							// TransformFinalBlock, which strips the padding.
							rijmDecryption.Mode = CipherMode.CBC;
							rijmDecryption.Padding = PaddingMode.PKCS7;
							rijmDecryption.Key = pbEncryKey;
							rijmDecryption.IV = pbEncryIV;
							decryptor = rijmDecryption.CreateDecryptor( rijmDecryption.Key, rijmDecryption.IV );
						}
					}

					// HMAC-SHA256 is used only when k03 is exactly '1'; its key is the same
					// 11-character text encoded as ASCII.
					if ( !VeltetecUtils.GetNullOrEmpty( strDigestType ) && strDigestType == "1" ) {
						Encoding enc = new ASCIIEncoding();
						byte[] keyBytes = enc.GetBytes( strKey );
						hmac = new HMACSHA256( keyBytes );
					}

					string strHashMac = String.Empty;
					Stream streamInput = null;
					// Encoded bodies larger than StaticVariables.iMaxBufferCheckSize are
					// Base64-decoded as they are read through a CryptoStream, so they are never
					// held whole in memory. Smaller ones are read completely, decoded at once and
					// wrapped in a MemoryStream.
					if ( bolEncoded ) {
						Stream streamFile = hcContext.Request.Files[ 0 ].InputStream;
						long lFileSize = streamFile.Length;
						if ( lFileSize > StaticVariables.iMaxBufferCheckSize ) {
							streamInput = new CryptoStream( streamFile, new FromBase64Transform(), CryptoStreamMode.Read );
						}
						else {
							byte[] pbFile = new byte[ lFileSize ];
							// The whole body is read into pbFile in one call, turned into text and
							// decoded. The posted stream is closed here, since only the decoded
							// copy is read afterwards.
							streamFile.Read( pbFile, 0, Convert.ToInt32( streamFile.Length ) );
							string strBase64 = Encoding.UTF8.GetString( pbFile );
							pbFile = null;
							byte[] pbDecode = Convert.FromBase64String( strBase64 );
							streamFile.Close();
							streamInput = new MemoryStream( pbDecode );
						}
					}
					else {
						streamInput = hcContext.Request.Files[ 0 ].InputStream;
					}

					string strSaveError = "";
					try {
						try {
							// Only numeric compression codes below 10 are decompressed. A
							// non-numeric k04 makes Convert.ToInt32 throw, which the outer catch
							// below turns into a 500 reply.
							bool bolDecompress = bolCompress && Convert.ToInt32( strCompressType ) < 10;

							// When decompressing, all plain bytes are first collected in
							// msCompress because the decompressors need the complete data; nothing
							// is written to the file until the loop ends.
							MemoryStream msCompress = null;
							if ( bolDecompress ) {
								msCompress = new MemoryStream();
							}

							FileStream fsNewFile = null;
							int bufferSize = StaticVariables.iBufferSize;
							byte[] byteBuffer = new byte[ bufferSize ];
							// The output buffer is one cipher block larger than the input buffer
							// because TransformBlock can emit a block held back from the previous
							// call together with the current data.
							byte[] byteDecryptBuffer = new byte[ bufferSize + StaticVariables.iCipherBlockSize ];
							int length = 0;
							int iDecryptTransLength = 0;
							try {
								try {
									fsNewFile = new FileStream( strNewFileLocation, FileMode.Create );
									// Each chunk is handled raw or decrypted, then either buffered
									// for decompression or written straight to the file. When
									// written, the HMAC is updated over exactly the bytes written.
									while ( ( length = streamInput.Read( byteBuffer, 0, bufferSize ) ) > 0 ) {
										if ( rijmDecryption == null ) {
											if ( bolDecompress ) {
												msCompress.Write( byteBuffer, 0, length );
											}
											else {
												fsNewFile.Write( byteBuffer, 0, length );
												if ( hmac != null ) {
													hmac.TransformBlock( byteBuffer, 0, length, byteBuffer, 0 );
												}
											}
										}
										else {
											iDecryptTransLength = decryptor.TransformBlock( byteBuffer, 0, length, byteDecryptBuffer, 0 );
											if ( bolDecompress ) {
												msCompress.Write( byteDecryptBuffer, 0, iDecryptTransLength );
											}
											else {
												fsNewFile.Write( byteDecryptBuffer, 0, iDecryptTransLength );
												if ( hmac != null ) {
													hmac.TransformBlock( byteDecryptBuffer, 0, iDecryptTransLength, byteDecryptBuffer, 0 );
												}
											}
										}
									}

									// The loop ends only when Read returns 0, so length is 0 here
									// and TransformFinalBlock adds no input. It just releases the
									// held-back block without its padding, and that block is
									// written and hashed like every other chunk.
									if ( rijmDecryption != null ) {
										byte[] pbFinal = decryptor.TransformFinalBlock( byteBuffer, 0, length );
										int iFinalLength = pbFinal.Length;
										if ( bolDecompress ) {
											msCompress.Write( pbFinal, 0, iFinalLength );
										}
										else {
											fsNewFile.Write( pbFinal, 0, iFinalLength );
											if ( hmac != null ) {
												hmac.TransformBlock( pbFinal, 0, iFinalLength, pbFinal, 0 );
												// A zero-length TransformFinalBlock closes the HMAC
												// so that hmac.Hash can be read later.
												hmac.TransformFinalBlock( pbFinal, 0, 0 );
											}
										}
									}
									else if ( hmac != null ) {
										if ( !bolDecompress ) {
											hmac.TransformFinalBlock( byteBuffer, 0, 0 );
										}
									}

									// k04 '1' selects Deflate over a byte array, '2' GZip and '3'
									// Zip over the buffered stream. The result is written in one
									// call, so the digest covers the final file content rather
									// than the compressed form.
									if ( bolDecompress ) {
										byte[] pbDecompress = null;
										if ( strCompressType == "1" ) {
											pbDecompress = DecompressByteArrayDeflate( eLoggerEvent, settingVo, msCompress.ToArray() );
										}
										else if ( strCompressType == "2" ) {
											pbDecompress = DecompressByteArrayGZip( eLoggerEvent, settingVo, msCompress );
										}
										else if ( strCompressType == "3" ) {
											pbDecompress = DecompressByteArrayZip( eLoggerEvent, settingVo, msCompress );
										}

										int iDecompressLength = pbDecompress.Length;
										fsNewFile.Write( pbDecompress, 0, iDecompressLength );
										if ( hmac != null ) {
											hmac.TransformBlock( pbDecompress, 0, iDecompressLength, pbDecompress, 0 );
											hmac.TransformFinalBlock( pbDecompress, 0, 0 );
										}
									}
								}
								catch ( Exception exSave ) {
									LogExec( eLoggerEvent, settingVo, "ERROR", "Error : " + exSave.ToString() );
									strSaveError = "[FAIL]" + GetEncryptStringCommon( "500|" + exSave.ToString(), ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
								}
							}
							finally {
								if ( fsNewFile != null ) {
									fsNewFile.Close();
								}
								if ( bolDecompress && msCompress != null ) {
									msCompress.Close();
								}
							}
						}
						catch ( Exception exUpload ) {
							LogExec( eLoggerEvent, settingVo, "ERROR", "Error : " + exUpload.ToString() );
							strSaveError = "[FAIL]" + GetEncryptStringCommon( "500|" + exUpload.ToString(), ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
						}
					}
					finally {
						streamInput.Close();
					}

					// Each hash byte becomes two lowercase hex digits; for example, 0x0A gives
					// '0a'. A 32-byte digest therefore yields a 64-character string that must
					// match k25 exactly, case included.
					if ( string.IsNullOrEmpty( strSaveError ) ) {
						if ( hmac != null ) {
							foreach ( byte bHash in hmac.Hash ) {
								strHashMac += string.Format( "{0:x2}", bHash );
							}
						}

						if ( hmac != null ) {
							string strFormDataIntegrity = ( string ) htParameter[ "k25" ];
							LogExec( eLoggerEvent, settingVo, "INFO", "strFormDataIntegrity : " + strFormDataIntegrity );
							LogExec( eLoggerEvent, settingVo, "INFO", "strHashMac : " + strHashMac );

							// On a mismatch the just-written file is deleted before the 014 reply,
							// so the mismatched data does not remain at the target path.
							if ( strHashMac != strFormDataIntegrity ) {
								File.Delete( strNewFileLocation );
								LogExec( eLoggerEvent, settingVo, "ERROR", "Error : After the completion of file data transfer and file data before transmitting do not match" );
								strSaveError = "[FAIL]" + GetEncryptStringCommon( "014|After the completion of file data transfer and file data before transmitting do not match", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
								hcContext.Response.Clear();
								hcContext.Response.Write( "<SELRITIX>" + strSaveError + "</SELRITIX>" );
								return;
							}
						}

						LogExec( eLoggerEvent, settingVo, "INFO", "File Save OK" );
					}
					else {
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>" + strSaveError + "</SELRITIX>" );
						return;
					}
				}

				string strPhysicalPath = settingVo.GetPhysicalPath();
				string strVirtualPath = settingVo.GetVirtualPath();

				// This check also covers the skip path, where no write happened and the existing
				// file must still be present.
				if ( string.IsNullOrEmpty( strNewFileLocation ) || !File.Exists( strNewFileLocation ) ) {
					LogExec( eLoggerEvent, settingVo, "ERROR", "Uploaded file does not exist - strNewFileLocation : " + strNewFileLocation );
					hcContext.Response.Clear();
					hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( "015|Uploaded file does not exist", ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
					return;
				}

				LogExec( eLoggerEvent, settingVo, "INFO", "End Start" );
				LogExec( eLoggerEvent, settingVo, "INFO", "strNewFileLocation : " + strNewFileLocation );

				CustError = null;
				string strResponseFileServerPath = String.Empty;
				// A physical-path setting returns the full server path as it is. Otherwise a
				// virtual path turns it into a URL path: with a backslash separator and '/files'
				// mapped to D:\site\files, the file D:\site\files\a\b.txt gives '/files' plus
				// '\a\b.txt', converted to '/files/a/b.txt'. With neither setting, the path stays
				// empty.
				if ( !VeltetecUtils.GetNullOrEmpty( strPhysicalPath ) ) {
					LogExec( eLoggerEvent, settingVo, "INFO", "PhysicalPath Upload" );
					strResponseFileServerPath = strNewFileLocation;
					LogExec( eLoggerEvent, settingVo, "INFO", "responseFileServerPath : " + strResponseFileServerPath );
				}
				else if ( !VeltetecUtils.GetNullOrEmpty( strVirtualPath ) ) {
					LogExec( eLoggerEvent, settingVo, "INFO", "VirtualPath Upload" );
					string strMapPath = System.Web.Hosting.HostingEnvironment.MapPath( strVirtualPath );
					strResponseFileServerPath = ( strVirtualPath.EndsWith( "/" ) ? strVirtualPath.Substring( 0, strVirtualPath.Length - 1 ) : strVirtualPath ) + strNewFileLocation.Replace( strMapPath, "" );
					strResponseFileServerPath = strResponseFileServerPath.Replace( chrServerPathSeparate, '/' );
					LogExec( eLoggerEvent, settingVo, "INFO", "responseFileServerPath : " + strResponseFileServerPath );
				}

				string strResponseCustomValue = String.Empty;
				string strHashType = ( string ) htParameter[ "k06" ];
				string strHashValue = String.Empty;
				// A hash type other than empty or '0' puts a hash into the reply. The client's k25
				// digest is reused when sent; otherwise HashValueExtract computes it from the
				// saved file with secureKey or an empty key.
				if ( !VeltetecUtils.GetNullOrEmpty( strHashType ) && strHashType != "0" ) {
					strHashValue = ( string ) htParameter[ "k25" ];
					if ( VeltetecUtils.GetNullOrEmpty( strHashValue ) ) {
						string strSecureKey = "";
						if ( !VeltetecUtils.GetNullOrEmpty( ( string ) htParameter[ "secureKey" ] ) ) {
							strSecureKey = ( string ) htParameter[ "secureKey" ];
						}
						strHashValue = HashValueExtract( eLoggerEvent, settingVo, strNewFileLocation, strHashType, strSecureKey );
					}
				}

				// The after-upload callback sees the final location, the computed response path,
				// the hash and the share value from the before-upload step. It may replace the
				// response path, add a response custom value, request path encryption or set a
				// custom error.
				if ( eAfterUploadEvent != null ) {
					try {
						EventVo eventVo = new EventVo();
						eventVo.SetContext( hcContext );
						eventVo.SetNewFileLocation( strNewFileLocation );
						eventVo.SetResponseFileServerPath( strResponseFileServerPath );
						eventVo.SetCustomValue( strCustomValue );
						eventVo.SetFileIndex( strFileIndex );
						eventVo.SetCustomObject( settingVo.GetCustomObject() );
						eventVo.SetOriginalFileName( strOriginalFileName );
						eventVo.SetGuid( strGuid );
						eventVo.SetHashValue( strHashValue );
						eventVo.SetShareValue( strShareValue );

						eAfterUploadEvent( eventVo );

						strResponseFileServerPath = eventVo.GetResponseFileServerPath();
						// With path encryption, the file name after whichever of the last '/' or
						// '\' comes later stays readable. For 'x/y\z.txt' the backslash is later,
						// giving 'z.txt', and the reply becomes the encrypted full path, '/', that
						// name and a trailing '|'. With no separator, the name part is empty.
						if ( eventVo.GetPathEncrypt() ) {
							string strEncryptFileName = String.Empty;
							int iSlashIndex = strResponseFileServerPath.LastIndexOf( "/" );
							int iBackslashIndex = strResponseFileServerPath.LastIndexOf( "\\" );
							if ( iSlashIndex != -1 && iSlashIndex > iBackslashIndex ) {
								strEncryptFileName = strResponseFileServerPath.Substring( iSlashIndex + 1 );
							}
							else if ( iBackslashIndex != -1 && iBackslashIndex > iSlashIndex ) {
								strEncryptFileName = strResponseFileServerPath.Substring( iBackslashIndex + 1 );
							}
							strResponseFileServerPath = SELRITIXHandler.GetEncryptString( strResponseFileServerPath ) + "/" + strEncryptFileName + "|";
						}
						strResponseCustomValue = eventVo.GetResponseCustomValue();
						CustError = eventVo.GetCustomError();
					}
					catch ( Exception ex ) {
						LogExec( eLoggerEvent, settingVo, "ERROR", "AfterUploadEvent Exception : " + ex.ToString() );
						string strResAfterError = "100|AfterUploadEvent Exception : " + ex.Message;
						strResAfterError = "[FAIL]" + GetEncryptStringCommon( strResAfterError, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
						hcContext.Response.Clear();
						hcContext.Response.Write( "<SELRITIX>" + strResAfterError + "</SELRITIX>" );
						return;
					}
				}

				// A custom error from the after-upload callback produces a [FAIL] reply, even
				// though the file has already been saved.
				if ( CustError != null ) {
					strResult = CustError.GetErrorCode() + "|" + CustError.GetErrorMessage();
					strResult = "[FAIL]" + GetEncryptStringCommon( strResult, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
					LogExec( eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strResult );
				}
				else {
					// The success text is 'originalName:responsePath', a form-feed character, then
					// the custom value. With an active hash type it is prefixed by 'hash::', for
					// example 'abc::a.txt:/files/a.txt' followed by the form feed and the value.
					strResult = strOriginalFileName + ":" + strResponseFileServerPath + StaticVariables.strFormfeed.ToString() + strResponseCustomValue;
					if ( !VeltetecUtils.GetNullOrEmpty( strHashType ) && strHashType != "0" ) {
						strResult = strHashValue + "::" + strResult;
					}
					strResult = "[OK]" + GetEncryptStringCommon( strResult, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] );
					LogExec( eLoggerEvent, settingVo, "INFO", "File upload OK" );
				}

				// Clear drops any buffered output so that the envelope is what gets sent.
				hcContext.Response.Clear();
				hcContext.Response.Write( "<SELRITIX>" + strResult + "</SELRITIX>" );
			}
			catch ( Exception ex ) {
				LogExec( eLoggerEvent, settingVo, "ERROR", "Integrated Upload Request Error - " + ex.StackTrace + " - " + ex.ToString() );
				hcContext.Response.Clear();
				hcContext.Response.Write( "<SELRITIX>[FAIL]" + GetEncryptStringCommon( "500|Integrated Upload Request Error Exception : " + ex.Message, ( string ) htParameter[ "secureMode" ], ( string ) htParameter[ "secureKey" ] ) + "</SELRITIX>" );
			}
		}
	}
}
