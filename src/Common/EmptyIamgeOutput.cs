/*
 * Sends an image named EmptyImage.jpg, taken from the same physical directory as the requested
 * path, to the HTTP response as an inline JPEG. The constructor only stores the context and
 * logger, and Run does all the work: it builds the file path, sets the response headers and copies
 * the file in fixed-size chunks straight to the output stream. If the file does not exist, Run
 * writes nothing at all.
 */
using System;
using System.Web;
using System.IO;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload.Common
{
    //SSD/233 - EmptyImage.jpg 파일을 출력하는 EmptyIamgeOutput 클래스 작성
    public class EmptyIamgeOutput : CommonUtils
    {
        private HttpContext hcContext;        
        private LoggerEventDelegate eLoggerEvent;

        /// <summary>
        /// EmptyIamgeOutput 생성자
        /// </summary>
        /// <param name="pContext">HttpContext</param>        
        /// <param name="pLoggerEvent">LoggerEventDelegate</param>        
        public EmptyIamgeOutput(HttpContext pContext, LoggerEventDelegate pLoggerEvent)
        {
            this.hcContext = pContext;            
            this.eLoggerEvent = pLoggerEvent;
        }

        /// <summary>
        /// 빈 이미지를 보여주기 위해 사용하는 메서드 입니다. 
        /// EmptyImage.jpg를 보여줍니다.
        /// </summary>
        public void Run()
        {
            //EmptyImage.jpg
            string strRealPath = hcContext.Request.PhysicalPath;
            // Keeps the directory part of the physical request path by cutting at the last
            // separator, so a request mapped to dir<sep>handler gives dir, and the next line gives
            // dir<sep>EmptyImage.jpg.
            strRealPath = strRealPath.Substring(0, strRealPath.LastIndexOf(StaticVariables.cPathChar));
            strRealPath += StaticVariables.cPathChar + "EmptyImage.jpg";
            if (File.Exists(strRealPath))
            {//물리적 경로 일 경우                
                HttpResponse oResponse = hcContext.Response;
                // The download name is a generated unique key plus ".jpg", not the real file name.
                oResponse.AddHeader("Content-Disposition", "inline; filename=\"" + VeltetecUtils.GenerateUniqueKey(false, true) + ".jpg\"");
                oResponse.ContentType = "image/jpeg";
                // With buffering off, each chunk is sent as it is written instead of being held
                // until the end of the request.
                oResponse.BufferOutput = false;

                int iBuffer = StaticVariables.iBufferSize;
                byte[] aBuffer = new byte[iBuffer];
                // FileShare.ReadWrite lets the image be opened even while another process holds it
                // open for writing.
                using (FileStream oFs = new FileStream(strRealPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        int iReadByte = 0;
                        // Read returns 0 at end of file, and only iReadByte bytes are written, so
                        // the last partial chunk is not padded. Any exception here ends the copy
                        // with nothing reported.
                        while ((iReadByte = oFs.Read(aBuffer, 0, iBuffer)) > 0)
                        {
                            oResponse.OutputStream.Write(aBuffer, 0, iReadByte);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
