/*
 * Answers the handler check request. On first use it creates a 5700x5700 24-bit JPEG named
 * EmptyImage.jpg beside the handler, then builds a greeting with the server version followed by
 * three form-feed separated sections. Those sections are the cloud options when cloud use is on,
 * the GetSWorkAuthKey value, and the GetOpenFolderApp value. Each present section is AES-encrypted
 * (128-bit, CBC, PKCS7) with a key taken from the server version, encoded by the cipher helper,
 * and has "+" escaped. The message is then wrapped in tags, optionally encrypted as a whole, and
 * passed through GetResponseString.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;

using System.Security.Cryptography;

namespace Com.Obtarix.KUpload.Common
{
    public class HandlerCheck : CommonUtils
    {
        private HttpContext hcContext;
        LoggerEventDelegate eLoggerEvent;
        SettingVo settingVo;
        private Hashtable htParameter;


        public HandlerCheck(HttpContext pContext, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            hcContext = pContext;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }

        public void Run()
        {

            String emptyImage = hcContext.Request.PhysicalPath;
            // Cuts the handler's own file name off its physical path, so the image lands in the
            // folder that holds the handler.
            emptyImage = emptyImage.Substring(0, emptyImage.LastIndexOf(StaticVariables.cPathChar));
            emptyImage = emptyImage + StaticVariables.cPathChar.ToString() + "EmptyImage.jpg";
            if (!File.Exists(emptyImage))
            {
                // The file is created before drawing, and only when it is missing, so the image is
                // built once and later requests reuse it. FileShare.None keeps other requests from
                // opening it while it is being written.
                FileStream fsEmptyFileStream = new FileStream(emptyImage, FileMode.Create, FileAccess.Write, FileShare.None);
                try
                {
                    Bitmap bmpEmptyImage = new Bitmap(5700, 5700, PixelFormat.Format24bppRgb);
                    bmpEmptyImage.Save(fsEmptyFileStream, ImageFormat.Jpeg);
                    bmpEmptyImage.Dispose();
                }
                catch (Exception ex)
                {
                    // 만들다 실패한 파일을 남기면 다음 요청에서 다시 만들지 않으므로 지운다
                    fsEmptyFileStream.Close();
                    File.Delete(emptyImage);
                    CommonUtils.LogExec(eLoggerEvent, settingVo, "ERROR", "EmptyImage Exception : " + ex.ToString());
                }
                finally
                {
                    // Runs on both paths; closing a FileStream that the catch already closed has
                    // no further effect.
                    fsEmptyFileStream.Close();
                }
            }

            String tHelloMessage = "Hello SELRITIX 2018-" + StaticVariables.strServerVersion;
            tHelloMessage += StaticVariables.strFormfeed;

            if (settingVo.GetCloudUse())
            {
                // Thirteen fields go out in a fixed order: type, auth method, auth header, access
                // key id, secret key, endpoint, bucket and ACL here, then the overwrite flag,
                // content-type flag, session token, project name and domain id below. Nothing
                // names the fields, so their order is what identifies each one.
                String cloudOptions = settingVo.GetCloudType() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudAuthMethod() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudAuthHeader() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudAccessKeyId() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudSecretKey() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudEndPoint() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudBucket() + StaticVariables.strFormfeed +
                                        settingVo.GetCloudS3Acl();

                // Either overwrite getter returning true makes the flag "true".
                if (settingVo.GetCloudDisableOverwirte() || settingVo.GetCloudDisableOverwrite())
                {
                    cloudOptions += StaticVariables.strFormfeed + "true";
                }
                else
                {
                    cloudOptions += StaticVariables.strFormfeed + "false";
                }
                
                if (settingVo.GetCloudUseContentType())
                {
                    cloudOptions += StaticVariables.strFormfeed + "true";
                }
                else
                {
                    cloudOptions += StaticVariables.strFormfeed + "false";
                }

                cloudOptions += StaticVariables.strFormfeed + settingVo.GetCloudSessionToken();
                cloudOptions += StaticVariables.strFormfeed + settingVo.GetCloudProjectName();
                cloudOptions += StaticVariables.strFormfeed + settingVo.GetCloudDomainId();

                try
                {
                    // The key is the first 12 characters of the server version as UTF-8, copied
                    // into a zero-filled array of iCipherKeySize128 bytes. With 12 ASCII
                    // characters, the bytes past the twelfth stay zero.
                    string secKey = StaticVariables.strServerVersion.Substring(0, 12);
                    byte[] tKeybytes = new byte[StaticVariables.iCipherKeySize128];
                    byte[] tKeybytesSrc = Encoding.UTF8.GetBytes(secKey);
                    Array.Copy(tKeybytesSrc, tKeybytes, Math.Min(tKeybytes.Length, tKeybytesSrc.Length));

                    RijndaelManaged tRijndaelManged = new RijndaelManaged();
                    tRijndaelManged.KeySize = 128;
                    tRijndaelManged.BlockSize = 128;
                    tRijndaelManged.Mode = CipherMode.CBC;
                    tRijndaelManged.Padding = PaddingMode.PKCS7;
                    tRijndaelManged.Key = tKeybytes;
                    tRijndaelManged.IV = tKeybytes;

                    ICryptoTransform encryptor = tRijndaelManged.CreateEncryptor();

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            byte[] encDataByte = Encoding.UTF8.GetBytes(cloudOptions);
                            cs.Write(encDataByte, 0, encDataByte.Length);
                            // FlushFinalBlock writes the last padded block. MemoryStream.ToArray
                            // still returns the bytes after the CryptoStream has closed the
                            // MemoryStream.
                            cs.FlushFinalBlock();
                            cs.Close();

                            // The cipher bytes are turned into text by the helper's Encode, and
                            // any NUL characters are removed from that text.
                            cloudOptions = VeltetecCipher.Encode(ms.ToArray()).Replace("\0", "");
                            ms.Close();
                        }
                    }
                }
                catch (Exception) { }

                // "+" is escaped as %2B so it is not read back as a space if the text is later
                // URL-decoded.
                cloudOptions = cloudOptions.Replace("+", "%2B");
                tHelloMessage += cloudOptions;
            }

            // This separator and the next one are written even when a section is skipped, so each
            // section keeps its fixed position.
            tHelloMessage += StaticVariables.strFormfeed;

            // Uses the same key, cipher settings, encoding and "+" escaping as the cloud block.
            if (!VeltetecUtils.GetNullOrEmpty(settingVo.GetSWorkAuthKey()))
            {
                string sworkKey = settingVo.GetSWorkAuthKey();

                try
                {
                    string secKey = StaticVariables.strServerVersion.Substring(0, 12);
                    byte[] tKeybytes = new byte[StaticVariables.iCipherKeySize128];
                    byte[] tKeybytesSrc = Encoding.UTF8.GetBytes(secKey);
                    Array.Copy(tKeybytesSrc, tKeybytes, Math.Min(tKeybytes.Length, tKeybytesSrc.Length));

                    RijndaelManaged tRijndaelManged = new RijndaelManaged();
                    tRijndaelManged.KeySize = 128;
                    tRijndaelManged.BlockSize = 128;
                    tRijndaelManged.Mode = CipherMode.CBC;
                    tRijndaelManged.Padding = PaddingMode.PKCS7;
                    tRijndaelManged.Key = tKeybytes;
                    tRijndaelManged.IV = tKeybytes;

                    ICryptoTransform encryptor = tRijndaelManged.CreateEncryptor();

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            byte[] encDataByte = Encoding.UTF8.GetBytes(sworkKey);
                            cs.Write(encDataByte, 0, encDataByte.Length);
                            cs.FlushFinalBlock();
                            cs.Close();

                            sworkKey = VeltetecCipher.Encode(ms.ToArray()).Replace("\0", "");
                            ms.Close();
                        }
                    }
                }
                catch (Exception) { }

                sworkKey = sworkKey.Replace("+", "%2B");
                tHelloMessage += sworkKey;
            }

            tHelloMessage += StaticVariables.strFormfeed;

            // Same scheme for the GetOpenFolderApp value; no separator follows this last section.
            if (!VeltetecUtils.GetNullOrEmpty(settingVo.GetOpenFolderApp()))
            {
                string folderApp = settingVo.GetOpenFolderApp();

                try
                {
                    string secKey = StaticVariables.strServerVersion.Substring(0, 12);
                    byte[] tKeybytes = new byte[StaticVariables.iCipherKeySize128];
                    byte[] tKeybytesSrc = Encoding.UTF8.GetBytes(secKey);
                    Array.Copy(tKeybytesSrc, tKeybytes, Math.Min(tKeybytes.Length, tKeybytesSrc.Length));

                    RijndaelManaged tRijndaelManged = new RijndaelManaged();
                    tRijndaelManged.KeySize = 128;
                    tRijndaelManged.BlockSize = 128;
                    tRijndaelManged.Mode = CipherMode.CBC;
                    tRijndaelManged.Padding = PaddingMode.PKCS7;
                    tRijndaelManged.Key = tKeybytes;
                    tRijndaelManged.IV = tKeybytes;

                    ICryptoTransform encryptor = tRijndaelManged.CreateEncryptor();

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            byte[] encDataByte = Encoding.UTF8.GetBytes(folderApp);
                            cs.Write(encDataByte, 0, encDataByte.Length);
                            cs.FlushFinalBlock();
                            cs.Close();

                            folderApp = VeltetecCipher.Encode(ms.ToArray()).Replace("\0", "");
                            ms.Close();
                        }
                    }
                }
                catch (Exception) { }

                folderApp = folderApp.Replace("+", "%2B");
                tHelloMessage += folderApp;
            }

            string secureMode = (string)htParameter["k47"];
            // Only "1" in k47 encrypts the whole message with secure mode "1" and an empty key,
            // marked by a "_" right after the opening tag. Any other value, or none, sends the
            // message as plain text inside the tags.
            if (!VeltetecUtils.GetNullOrEmpty(secureMode) && secureMode == "1")
            {
                tHelloMessage = "<SELRITIX>_" + GetEncryptStringCommon(tHelloMessage, "1", "") + "</SELRITIX>";
            }
            else
            {
                tHelloMessage = "<SELRITIX>" + tHelloMessage + "</SELRITIX>";
            }

            CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "Hello SELRITIX 2018");
            CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "K Upload Server Version : " + StaticVariables.strServerVersion);

            hcContext.Response.Clear();
            // The tagged text goes through GetResponseString with the context and parameters
            // before it is written.
            hcContext.Response.Write(CommonUtils.GetResponseString(hcContext, htParameter, tHelloMessage));
        }
    }
}
