/*
 * Checks whether a file's bytes agree with the extension it claims by comparing fixed byte
 * patterns read at set offsets. checkFileExtension is the only public entry. It takes the
 * extension from the path, lower-cased, or from the caller, folds alias spellings onto one enum
 * name, and passes the path to one checker per format or format group. Each checker reads part of
 * the file through FileToByteArray, which reopens the file on every call, then cuts slices with
 * ArrSliceFormTo and tests them with is_match. Several checkers also scan the whole file in
 * overlapping chunks for a marker. Results are 1 for a match, 0 for a mismatch and -1 for no
 * check, but text extensions pass with -1 and fail with 0.
 */
using System;
using System.IO;

namespace Com.Obtarix.KUpload.Util
{
    ///
    ///  해당 클래스는 파일의 확장자를 확인하는 보안 클래스입니다.
    /// 
    public class FileExtensionDetector
    {
        /// <summary>
        /// 3145728 is 3 × 1024 × 1024 bytes, the chunk size for whole-file scans in is_docx,
        /// is_xlsx, is_ppt, is_pptx, is_hwp and is_hwpx. Each chunk is a fresh array of up to this
        /// size from BinaryReader.ReadBytes, so this bounds the memory one scan step takes. The
        /// field is never written after initialization, so the class keeps no state between calls.
        /// </summary>
        private int _BUFFSIZE = 3145728; //Buffer size must be less than 2048 Mbyte.
        /// <summary>
        /// Nothing needs setting up, because every check opens the file again by path.
        /// </summary>
        public FileExtensionDetector()
        {

        }

        /// <summary>
        /// Members take the default values 0, 1, 2 and so on in declaration order, and
        /// is_textFormat depends on this: it starts probing at 10, the value of doc, so the ten
        /// text-format names before it are never used as probes. Adding or moving a member above
        /// doc shifts that boundary. Members are compared through ToString(), so each name doubles
        /// as the extension string it stands for, and names that can't begin with a digit carry a
        /// leading 'z'.
        /// </summary>
        private enum FileExts
        {
            //Text formats
            asp, 
            aspx, 
            jsp, 
            txt, 
            htm, 
            /// <summary>
            /// checkFileExtension folds "html" to "htm" before dispatch, so this name only ever
            /// reaches a checker as "htm".
            /// </summary>
            html, 
            java, 
            cs, 
            php, 
            xml,
            //Microsoft Office formats
            doc, 
            docx, 
            xls, 
            xlsx, 
            ppt, 
            pptx, 
            hwp,
            hwpx, 
            //Image formats
            bmp, 
            jpg, 
            /// <summary>
            /// checkFileExtension removes the letter e from "jpeg", so it is checked as "jpg" and
            /// is_imageFormat never sees this name.
            /// </summary>
            jpeg, 
            png, 
            tif,
            /// <summary>
            /// Cut to its first three characters by checkFileExtension, so it is tested with the
            /// "tif" patterns.
            /// </summary>
            tiff,
            gif, 
            dwg, 
            wmf,
            emf, 
            psd,
            //Zip formats
            jar, 
            rar,
            tar, 
            tgz, 
            gz, 
            /// <summary>
            /// An incoming "7z" becomes this name only after checkFileExtension prefixes 'z'.
            /// is_zipFormat compares against this prefixed form.
            /// </summary>
            z7z, 
            bz2, 
            zip, 
            egg,
            //Move / Media formats
            mp4, 
            swf, 
            flv, 
            avi, 
            wmv, 
            wma, 
            asf,
            mp3, 
            mov, 
            mid, 
            mpg, 
            /// <summary>
            /// Checked as "mpg" once checkFileExtension removes the letter e.
            /// </summary>
            mpeg, 
            ra, 
            ram,
            iso, 
            /// <summary>
            /// "3gg", "3gp" and "3g2" map to these three names through the 'z' prefix added in
            /// checkFileExtension. is_moveAndMediaFormat then tests them with the same mp4 rule.
            /// </summary>
            z3gg, 
            z3gp, 
            z3g2,
            m4v, 
            rmi, 
            cda, 
            wav, 
            qcp, 
            ogg,
            oga, 
            ogv, 
            ogx,
            /// <summary>
            /// Folded to "mid" by keeping its first three characters, so .midi and .mid files face
            /// the same test.
            /// </summary>
            midi, 
            isz, 
            flac, 
            aiff, mkv, 
            mka, 
            mds, 
            mpc,
            vob, 
            acc, 
            ape, 
            mmf, 
            dmg, 
            img,
            //Other formats
            pdf, 
            mdb, 
            rtf, 
            msg, 
            /// <summary>
            /// is_otherFormat has an empty branch for this name, so a .pst file always gets -1,
            /// whatever its content.
            /// </summary>
            pst, 
            cab, 
            chm, 
            /// <summary>
            /// Folded to "chm" in checkFileExtension and tested with the chm pattern.
            /// </summary>
            chmi,
            eml,
            hlp, 
            lnk, 
            ttf, 
            mdf,
            ico, 
            cur, 
            xmp, 
            /// <summary>
            /// is_textFormat skips this member when it probes a text file. Its reason is given
            /// there.
            /// </summary>
            com, 
            exe, 
            dll, 
            ocx,
            lib, 
            msi, 
            obj, 
            ps, 
            eps
            		     
        }
        
        ///
        /// 배열의 일부를 잘라 새 배열로 반환한다.
        /// 
        private byte[] ArrSliceFormTo(byte[] arrSource, int offset, int length)
        {

            // Array.Copy throws ArgumentException when offset plus length runs past the end of
            // arrSource, so every caller first makes sure the array it slices is long enough. For
            // example, is_doc reads 1024 bytes and takes 8 from offset 512, which ends at byte
            // 519. The result is always a new array of exactly length bytes.
            byte[] strResultArr = new byte[length];
            Array.Copy(arrSource, offset, strResultArr, 0, length);
            return strResultArr;
        }
        ///
        /// 두 배열의 앞부분이 같은지 체크 한다.
        /// 
        /// 1  : 같음  
        /// 0  : 다름  
        /// 
        private int is_match(byte[] arrFirst, byte[] arrSecond)
        {
            // Returns 1 when every byte of arrSecond equals the byte at the same index in
            // arrFirst. Callers pass file bytes first and the pattern second. arrFirst may be
            // longer, and its extra bytes are ignored, which makes the 8-byte slices in is_doc and
            // is_xls prefix tests against their 4-, 5- and 6-byte patterns. If arrFirst is shorter
            // and matches up to its end, indexing past it throws IndexOutOfRangeException.
            int match = 1;

            // An empty file slice never matches. A non-empty arrFirst with an empty arrSecond
            // gives 1, because the loop runs zero times.
            if (arrFirst.Length == 0)
            {
                return 0;
            }

            // The loop is bounded by the pattern length, not by arrFirst, which is why arrFirst
            // must hold at least as many bytes as arrSecond.
            for (int i = 0, j = arrSecond.Length; i < j; i++)
            {
                if (arrFirst[i] != arrSecond[i])
                {
                    match = 0;
                    break;
                }
            }
            return match;
        }

        ///
        /// 해당 기능의 대입이 복합 문서 파일인지 체크 한다.
        /// 
        /// 1  : 복합 문서 파일  
        /// 0  : 복합 문서 파일이 아님  
        /// 
        private int is_compoundDocument(byte[] arrFileCont)
        {
            // Compares the first eight bytes with this header pattern. arrFileCont must hold at
            // least eight bytes or ArrSliceFormTo throws. The callers pass either a 1024-byte head
            // or, in is_otherFormat, a 15-byte head.
            byte[] arrFirst = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
            byte[] arrSecond = ArrSliceFormTo(arrFileCont, 0, arrFirst.Length);

            return is_match(arrSecond, arrFirst);
        }

        private int is_zipDocument(byte[] arrFileCont)
        {
            // A five-byte pattern at offset 0. is_docx, is_xlsx, is_pptx and is_hwpx use it to
            // decide whether to scan for their marker, and is_textFormat uses it to reject a text
            // file.
            byte[] arrFirst = { 0x50, 0x4B, 0x03, 0x04, 0x14 };
            byte[] arrSecond = ArrSliceFormTo(arrFileCont, 0, arrFirst.Length);

            return is_match(arrSecond, arrFirst);
        }

        /// 
        /// 파일이 확장자
        /// 
        /// 입력 된 문자열
        /// 
        private string GetFileExtension(string strSourceFile, bool bLower)
        {
            // Takes the text after the last dot anywhere in the string. For example,
            // "a/report.final.DOCX" with bLower true gives "docx", while "README" and "file." both
            // give "". A null strSourceFile throws NullReferenceException at the Length test, so
            // checkFileExtension can only be called with a null path when an extension is also
            // supplied.
            string strResult = "";

            if (strSourceFile.Length > 0)
            {
                int nIndex = strSourceFile.LastIndexOf(".");

                if (nIndex > -1)
                {
                    strResult = strSourceFile.Substring(nIndex + 1);
                }
            }

            if (bLower)
            {
                strResult = strResult.ToLower();
            }

            return strResult;
        }

        /// 
        /// 파일 확장자 검사
        /// 
        /// 파일 경로
        /// 
        /// 대입 파일 형식 
        /// 
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// -1 : 시그니처 검사 대상 아님  
        /// 
        public int checkFileExtension(string sFilePath, string sFileExtName)
        {
            // Every branch below assigns result, so the -1 here is never returned as it stands.
            int result = -1;

            string sFileExt = null;
            // Only an extension taken from the path is lower-cased. A caller-supplied sFileExtName
            // is used exactly as given, so "PDF" or "Doc" match no name below, fall through to
            // is_otherFormat and get -1. is_textFormat passes enum names here, and these are
            // already lower-case.
            if (string.IsNullOrEmpty(sFileExtName))
            {
                sFileExt = GetFileExtension(sFilePath, true);
            }
            else
            {
                sFileExt = sFileExtName;
            }

            // Keeping the first three characters maps "tiff" to "tif", "chmi" to "chm", "html" to
            // "htm" and "midi" to "mid", the names the dispatch below and the checkers test.
            if (FileExts.tiff.ToString() == sFileExt || FileExts.chmi.ToString() == sFileExt || FileExts.html.ToString() == sFileExt || FileExts.midi.ToString() == sFileExt)
            {
                sFileExt = sFileExt.Substring(0, 3);
            }
            else if (FileExts.jpeg.ToString() == sFileExt || FileExts.mpeg.ToString() == sFileExt)
            {
                // Replace drops every 'e', turning "jpeg" into "jpg" and "mpeg" into "mpg". It
                // runs only on those two exact strings, so no other extension loses letters.
                sFileExt = sFileExt.Replace("e", "");
            }
            else if ("7z" == sFileExt)
            {
                // "7z" becomes "z7z" so that it equals FileExts.z7z.ToString(). An enum name
                // passed by is_textFormat is already in this form and skips this branch.
                sFileExt = "z" + sFileExt;
            }
            else if ("3gg" == sFileExt || "3gp" == sFileExt || "3g2" == sFileExt)
            {
                // As with "7z", the 'z' prefix lines these three up with z3gg, z3gp and z3g2,
                // which is_moveAndMediaFormat tests.
                sFileExt = "z" + sFileExt;
            }

            // The first name that matches picks the checker. Each office format has its own
            // method, and the other formats go to one checker per group. Any name not listed,
            // including "" and extensions outside the enum, reaches is_otherFormat, which returns
            // -1 when it has no branch for the name.
            if (FileExts.doc.ToString() == sFileExt)
            {
                result = is_doc(sFilePath, sFileExt);
            }
            else if (FileExts.docx.ToString() == sFileExt)
            {
                result = is_docx(sFilePath, sFileExt);
            }
            else if (FileExts.xls.ToString() == sFileExt)
            {
                result = is_xls(sFilePath, sFileExt);
            }
            else if (FileExts.xlsx.ToString() == sFileExt)
            {
                result = is_xlsx(sFilePath, sFileExt);
            }
            else if (FileExts.ppt.ToString() == sFileExt)
            {
                result = is_ppt(sFilePath, sFileExt);
            }
            else if (FileExts.pptx.ToString() == sFileExt)
            {
                result = is_pptx(sFilePath, sFileExt);
            }
            else if (FileExts.hwp.ToString() == sFileExt)
            {
                result = is_hwp(sFilePath, sFileExt);
            }
            else if (FileExts.hwpx.ToString() == sFileExt)
            {
                result = is_hwpx(sFilePath, sFileExt);
            }
            else if (FileExts.bmp.ToString() == sFileExt || FileExts.jpg.ToString() == sFileExt || FileExts.png.ToString() == sFileExt || FileExts.tif.ToString() == sFileExt || FileExts.gif.ToString() == sFileExt || FileExts.dwg.ToString() == sFileExt || FileExts.wmf.ToString() == sFileExt || FileExts.emf.ToString() == sFileExt || FileExts.psd.ToString() == sFileExt)
            {
                // Only the short forms reach is_imageFormat here, because "jpeg" and "tiff" were
                // folded above.
                result = is_imageFormat(sFilePath, sFileExt);
            }
            else if (FileExts.asp.ToString() == sFileExt || FileExts.aspx.ToString() == sFileExt || FileExts.jsp.ToString() == sFileExt || FileExts.txt.ToString() == sFileExt || FileExts.htm.ToString() == sFileExt || FileExts.java.ToString() == sFileExt || FileExts.cs.ToString() == sFileExt || FileExts.php.ToString() == sFileExt || FileExts.xml.ToString() == sFileExt)
            {
                // For text extensions the meaning of the result flips. is_textFormat never returns
                // 1. It returns -1 when the file carries no known binary signature and 0 when it
                // looks like some other format.
                result = is_textFormat(sFilePath, sFileExt);
            }
            else if (FileExts.jar.ToString() == sFileExt || FileExts.rar.ToString() == sFileExt || FileExts.tgz.ToString() == sFileExt || FileExts.gz.ToString() == sFileExt || FileExts.z7z.ToString() == sFileExt || FileExts.bz2.ToString() == sFileExt || FileExts.zip.ToString() == sFileExt || FileExts.egg.ToString() == sFileExt)
            {
                // "tgz" goes to the same gzip test as "gz". "tar" is left out of this list and is
                // handled by its own method below.
                result = is_zipFormat(sFilePath, sFileExt);
            }
            else if (FileExts.tar.ToString() == sFileExt)
            {
                // is_zipFormatTar tests only one format, so it takes no extension argument.
                result = is_zipFormatTar(sFilePath);
            }
            else if (FileExts.mp4.ToString() == sFileExt || FileExts.swf.ToString() == sFileExt || FileExts.flv.ToString() == sFileExt || FileExts.avi.ToString() == sFileExt || FileExts.wmv.ToString() == sFileExt || FileExts.wma.ToString() == sFileExt || FileExts.asf.ToString() == sFileExt || FileExts.mp3.ToString() == sFileExt || FileExts.mov.ToString() == sFileExt || FileExts.mid.ToString() == sFileExt || FileExts.mpg.ToString() == sFileExt || FileExts.ra.ToString() == sFileExt || FileExts.ram.ToString() == sFileExt || FileExts.iso.ToString() == sFileExt || FileExts.z3gg.ToString() == sFileExt || FileExts.z3gp.ToString() == sFileExt || FileExts.z3g2.ToString() == sFileExt || FileExts.m4v.ToString() == sFileExt || FileExts.rmi.ToString() == sFileExt || FileExts.cda.ToString() == sFileExt || FileExts.wav.ToString() == sFileExt || FileExts.qcp.ToString() == sFileExt || FileExts.ogg.ToString() == sFileExt || FileExts.oga.ToString() == sFileExt || FileExts.ogv.ToString() == sFileExt || FileExts.ogx.ToString() == sFileExt || FileExts.isz.ToString() == sFileExt || FileExts.flac.ToString() == sFileExt || FileExts.aiff.ToString() == sFileExt || FileExts.mkv.ToString() == sFileExt || FileExts.mka.ToString() == sFileExt || FileExts.mds.ToString() == sFileExt || FileExts.mpc.ToString() == sFileExt || FileExts.vob.ToString() == sFileExt || FileExts.acc.ToString() == sFileExt || FileExts.ape.ToString() == sFileExt || FileExts.mmf.ToString() == sFileExt || FileExts.dmg.ToString() == sFileExt || FileExts.img.ToString() == sFileExt)
            {
                result = is_moveAndMediaFormat(sFilePath, sFileExt);
            }
            else
            {
                // This also catches every extension unknown to the enum. is_otherFormat returns -1
                // for those without reading past the first 15 bytes.
                result = is_otherFormat(sFilePath, sFileExt);
            }

            return result;
        }

        /// 
        ///  읽기
        /// 
        /// 읽을 파일의 경로
        /// 
        /// 읽을 내용의 오프셋
        /// 
        /// 읽을 내용의 길이
        /// 
        /// 길이만큼 반드시 읽어야 하는지 여부
        /// 
        /// 바이트 배열
        /// 
        private byte[] FileToByteArray(string path, long offset, int length, bool bMustRead)
        {
            // The file is opened afresh on every call and closed by the using block before
            // returning, so a checker that reads at several offsets opens the file several times.
            byte[] rByte = null;
            
            try
            {
                // Any exception from opening, seeking or reading is swallowed by the catch below
                // and turns into a null result. This covers a missing file, a null or empty path,
                // denied access and a negative offset, so callers can't tell "unreadable" apart
                // from "too short".
                using (BinaryReader br = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read)))
                {
                    // Seeking past the end is allowed, and ReadBytes then returns an empty array
                    // rather than throwing.
                    br.BaseStream.Seek(offset, SeekOrigin.Begin);

                    // ReadBytes returns fewer than length bytes when the file ends early. This is
                    // how the chunked scans, which pass bMustRead false, find their last chunk.
                    rByte = br.ReadBytes(length);

                    // With bMustRead true, any short read becomes null. The fixed-offset checks
                    // therefore treat null as "file too short or unreadable" and keep their
                    // default result.
                    if (length != rByte.Length) {
                        if (bMustRead) {
                            rByte = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return rByte;
        }

        /// 
        /// 문서 파일이 확장자 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// 
        private int is_doc(string sFilePath, string sFileExt)
        {
            // The file needs a full 1024-byte head, so a shorter .doc returns 0. The compound
            // header gates only the first pattern. arrFirst2 to arrFirst7 are tried at offset 512
            // whether or not the header matched. Every pattern is tested against the start of the
            // same 8-byte slice at 512 to 519, so the shorter patterns are prefix tests.
            int result = 0;

            byte[] arrFirst1 = { 0xEC, 0xA5, 0xC1, 0x00 };
            byte[] arrFirst2 = { 0xDB, 0xA5, 0x2D, 0x00 };
            byte[] arrFirst3 = { 0x7F, 0xFE, 0x34, 0x0A };
            byte[] arrFirst4 = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xFF };
            byte[] arrFirst5 = { 0x31, 0xbe, 0x00, 0x00, 0x00, 0xab, 0x00, 0x00 };
            byte[] arrFirst6 = { 0x0D, 0x44, 0x4F, 0x43 };
            byte[] arrFirst7 = { 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0x00 };  //doc, wps, ...

            // bMustRead true makes a file under 1024 bytes return null, and the null test comes
            // first so that the Length test below never dereferences null.
            byte[] arrSecond = FileToByteArray(sFilePath, 0, 1024, true);
            if (arrSecond == null)
            {
                return result;
            }
            if (arrSecond.Length < 1024)
            {
                return result;
            }


            byte[] arrTemp;
            if (is_compoundDocument(arrSecond) == 1)
            {
                // 512 plus 8 stays inside the 1024-byte head, so this slice can't throw.
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst1);
            }
            // result is only ever 0 or 1, so this early return and the result == 0 tests that
            // follow together stop at the first pattern that matches.
            if (result == 1)
            {
                return result;
            }

            if (result == 0)
            {
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst2);
            }
            if (result == 0)
            {
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst3);
            }
            if (result == 0)
            {
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst4);
            }
            if (result == 0)
            {
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst5);
            }
            if (result == 0)
            {
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst6);
            }
            if (result == 0)
            {
                arrTemp = ArrSliceFormTo(arrSecond, 512, 8);
                result = is_match(arrTemp, arrFirst7);
            }

            return result;
        }

        ///
        /// DOCX 파일의 형식의 확장자 검사 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// 
        private int is_docx(string sFilePath, string sFileExt)
        {
            // The file needs at least 1024 bytes. A file starting with the zip header is scanned
            // from offset 0 for the five-byte marker. A file without that header passes only if it
            // starts with the compound header instead, and then it returns 1 with no further test.
            int result = 0;

            byte[] arrFirst = { 0x77, 0x6F, 0x72, 0x64, 0x2F };  //word/...

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }


            if (is_zipDocument(arr) == 1)
            {
                // The scan starts again at offset 0, so the head already read is read a second
                // time as part of the first chunk.
                long nOffset = 0;
                int nBuffSize = _BUFFSIZE;

                while (true)
                {
                    arr = null;

                    nBuffSize = _BUFFSIZE;
                    // bMustRead false keeps a short final chunk instead of nulling it, and the
                    // length of that chunk drives the exit test below. A null here means the file
                    // could not be read, and the loop stops with the result it has so far.
                    arr = FileToByteArray(sFilePath, nOffset, nBuffSize, false);
                    if (arr == null)
                        break;

                    nBuffSize = arr.Length;

                    // Positions up to nBuffSize minus the marker length, exclusive, are tried. The
                    // first two bytes are checked before the full compare, so most positions cost
                    // two byte tests and no slice.
                    for (int i = 0; i < nBuffSize - arrFirst.Length; i++)
                    {
                        if (arr[i] == arrFirst[0] && arr[i + 1] == arrFirst[1])
                        {
                            result = is_match(ArrSliceFormTo(arr, i, arrFirst.Length), arrFirst);
                            if (result == 1)
                                break;
                        }
                    }

                    // With no match, the next read returns exactly arrFirst.Length bytes once the
                    // scan reaches the end, and the equality test ends the loop.
                    if (result == 1 || nBuffSize == arrFirst.Length)
                    {
                        break;
                    }

                    // Chunks overlap by the marker length so that a marker crossing a chunk
                    // boundary lies wholly in the next chunk. With 3145728-byte chunks and this
                    // 5-byte marker, the second read starts at 3145723. For a file of L bytes up
                    // to 3145728 with no match, the second read starts at L − 5, returns 5 bytes
                    // and ends the loop.
                    nOffset += nBuffSize - arrFirst.Length;
                }
            }
            else
            {              
                    // A non-zip .docx is accepted on the compound header alone.
                    result = is_compoundDocument(arr);               
            }

            return result;
        }

        ///
        /// xls 파일의 형식의 확장자 검사 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// 
        private int is_xls(string sFilePath, string sFileExt)
        {
            // Only a file with the compound header can pass. Any other file, or one under 1024
            // bytes, returns 0. Eight patterns are tried against the 8 bytes at offset 512, each
            // as a prefix test, and then a 16-byte pattern at offset 1152 is tried as a last
            // chance.
            int result = 0;

            byte[] arrFirst1 = { 0x09, 0x08, 0x10, 0x00, 0x00, 0x06, 0x05, 0x00 };
            byte[] arrFirst2 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x10 };
            byte[] arrFirst3 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x1F };
            byte[] arrFirst4 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x22 };
            byte[] arrFirst5 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x23 };
            byte[] arrFirst6 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x28 };
            byte[] arrFirst7 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x29 };
            byte[] arrFirst8 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x20, 0x00, 0x00, 0x00 };


            byte[] arrTemp;

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }


            if (is_compoundDocument(arr) == 1)
            {
                // Each arrTemp is the same slice, bytes 512 to 519. Patterns of 5 bytes compare
                // only its first five.
                arrTemp = ArrSliceFormTo(arr, 512, 8);
                result = is_match(arrTemp, arrFirst1);

                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst2);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst3);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst4);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst5);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst6);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst7);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst8);
                }
                if (result == 0)
                {
                    byte[] arrFirst9 = { 0x57, 0x00, 0x6F, 0x00, 0x72, 0x00, 0x6B, 0x00, 0x62, 0x00, 0x6F, 0x00, 0x6F, 0x00, 0x6B, 0x00 };

                    // Offset 1152 lies past the 1024-byte head, so it needs its own read. With
                    // bMustRead true, a file shorter than 1168 bytes (1152 + 16) gives null here
                    // and the result stays 0.
                    arr = FileToByteArray(sFilePath, 1152, arrFirst9.Length, true);
                    if (arr != null)
                    {
                        if (arr.Length >= arrFirst9.Length)
                        {
                            result = is_match(arr, arrFirst9);
                        }
                    }
                }
            }

            return result;
        }

        ///
        /// XLSX 파일의 형식의 확장자 검사 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// 
        private int is_xlsx(string sFilePath, string sFileExt)
        {
            // The same flow as is_docx, with a 3-byte marker. A zip-headed file is scanned in
            // chunks that overlap by 3 bytes, and any other file passes only on the compound
            // header.
            int result = 0;

            byte[] arrFirst = { 0x78, 0x6C, 0x2F }; //xl/...

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }


            if (is_zipDocument(arr) == 1)
            {
                long nOffset = 0;
                int nBuffSize = _BUFFSIZE;

                while (true)
                {
                    arr = null;

                    nBuffSize = _BUFFSIZE;
                    arr = FileToByteArray(sFilePath, nOffset, nBuffSize, false);
                    if (arr == null)
                        break;

                    nBuffSize = arr.Length;

                    // Only the first two of the marker's three bytes are pre-checked, and is_match
                    // then compares all three.
                    for (int i = 0; i < nBuffSize - arrFirst.Length; i++)
                    {
                        if (arr[i] == arrFirst[0] && arr[i + 1] == arrFirst[1])
                        {
                            result = is_match(ArrSliceFormTo(arr, i, arrFirst.Length), arrFirst);

                            if (result == 1)
                                break;
                        }
                    }

                    if (result == 1 || nBuffSize == arrFirst.Length)
                    {
                        break;
                    }

                    // Overlap of 3 bytes: the second chunk starts at 3145725, and for a smaller
                    // file of L bytes the final read of 3 bytes starts at L − 3 and ends the loop.
                    nOffset += nBuffSize - arrFirst.Length;
                }
            }
            else
            {               
                    result = is_compoundDocument(arr);               
            }

            return result;
        }

        private int is_ppt(string sFilePath, string sFileExt)
        {
            // Only a compound-header file can pass. Seven patterns are tried as prefixes of the 8
            // bytes at offset 512. If none matches, the whole file is scanned for the nine-byte
            // arrTemp2, so a large compound file with no match costs one read per 3 MiB chunk.
            int result = 0;

            byte[] arrFirst1 = { 0x00, 0x6E, 0x1E, 0xF0 };
            byte[] arrFirst2 = { 0x0F, 0x00, 0xE8, 0x03 };
            byte[] arrFirst3 = { 0xA0, 0x46, 0x1D, 0xF0 };
            byte[] arrFirst4 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x0E, 0x00, 0x00, 0x00 };
            byte[] arrFirst5 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x1C, 0x00, 0x00, 0x00 };
            byte[] arrFirst6 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x26, 0x00, 0x00, 0x00 };
            byte[] arrFirst7 = { 0xFD, 0xFF, 0xFF, 0xFF, 0x43, 0x00, 0x00, 0x00 };


            byte[] arrTemp;

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }


            if (is_compoundDocument(arr) == 1)
            {
                arrTemp = ArrSliceFormTo(arr, 512, 8);
                result = is_match(arrTemp, arrFirst1);
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst2);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst3);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst4);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst5);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst6);
                }
                if (result == 0)
                {
                    arrTemp = ArrSliceFormTo(arr, 512, 8);
                    result = is_match(arrTemp, arrFirst7);
                }

                if (result == 0)
                {
                    byte[] arrTemp2 = { 0x50, 0x6F, 0x77, 0x65, 0x72, 0x50, 0x6F, 0x69, 0x6E };

                    long nOffset = 0;
                    int nBuffSize = _BUFFSIZE;

                    // This loop reuses arr, dropping the 1024-byte head, which is no longer
                    // needed. Chunks overlap by 9 bytes, the length of arrTemp2.
                    while (true)
                    {
                        arr = null;
                        nBuffSize = _BUFFSIZE;
                        arr = FileToByteArray(sFilePath, nOffset, nBuffSize, false);
                        if (arr == null)
                            break;

                        nBuffSize = arr.Length;

                        for (int i = 0; i < nBuffSize - arrTemp2.Length; i++)
                        {
                            if (arr[i] == arrTemp2[0] && arr[i + 1] == arrTemp2[1])
                            {
                                result = is_match(ArrSliceFormTo(arr, i, arrTemp2.Length), arrTemp2);
                                if (result == 1)
                                    break;
                            }
                        }

                        // The scan ends on a hit, or when the last read returns exactly 9 bytes at
                        // the file's end.
                        if (result == 1 || nBuffSize == arrTemp2.Length)
                        {
                            break;
                        }

                        nOffset += nBuffSize - arrTemp2.Length;
                    }
                }
            }

            return result;
        }

        private int is_pptx(string sFilePath, string sFileExt)
        {
            // The same flow as is_docx, with a 4-byte marker: a chunked scan for a zip-headed
            // file, and the compound header alone for any other file of 1024 bytes or more.
            int result = 0;

            byte[] arrFirst = { 0x70, 0x70, 0x74, 0x2F };  //ppt....

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }


            if (is_zipDocument(arr) == 1)
            {
                long nOffset = 0;
                int nBuffSize = _BUFFSIZE;

                while (true)
                {
                    arr = null;

                    nBuffSize = _BUFFSIZE;
                    arr = FileToByteArray(sFilePath, nOffset, nBuffSize, false);
                    if (arr == null)
                        break;

                    nBuffSize = arr.Length;

                    for (int i = 0; i < nBuffSize - arrFirst.Length; i++)
                    {
                        if (arr[i] == arrFirst[0] && arr[i + 1] == arrFirst[1])
                        {
                            result = is_match(ArrSliceFormTo(arr, i, arrFirst.Length), arrFirst);
                            if (result == 1)
                                break;
                        }
                    }

                    if (result == 1 || nBuffSize == arrFirst.Length)
                    {
                        break;
                    }

                    // Chunks overlap by 4 bytes, the marker length, so the second chunk starts at
                    // 3145724.
                    nOffset += nBuffSize - arrFirst.Length;
                }
            }
            else
            {               
                    result = is_compoundDocument(arr);               
            }

            return result;
        }

        private int is_hwp(string sFilePath, string sFileExt)
        {
            // Only a compound-header file of at least 1024 bytes can pass. Other files return 0
            // without a scan. The 17-byte arrFirst1 is first compared at offset 0, and if that
            // fails the whole file is scanned for it in chunks overlapping by 17 bytes.
            int result = 0;


            byte[] arrFirst1 = { 0x48, 0x57, 0x50, 0x20, 0x44, 0x6f, 0x63, 0x75, 0x6d, 0x65, 0x6e, 0x74, 0x20, 0x46, 0x69, 0x6c, 0x65 }; //HWP Document File

            byte[] arrResult;

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }


            if (is_compoundDocument(arr) == 1)
            {
                // 17 is arrFirst1.Length, so the slice and the pattern are the same size and
                // is_match compares all of both.
                arrResult = ArrSliceFormTo(arr, 0, 17);

                result = is_match(arrResult, arrFirst1);
                if (result == 1)
                {
                    return result;
                }

                // The scan starts at offset 0 again, so bytes 0 to 16 are tested once more inside
                // the first chunk.
                long nOffset = 0;
                int nBuffSize = _BUFFSIZE;

                while (true)
                {
                    arr = null;
                    nBuffSize = _BUFFSIZE;
                    arr = FileToByteArray(sFilePath, nOffset, nBuffSize, false);
                    if (arr == null)
                        break;

                    nBuffSize = arr.Length;

                    for (int i = 0; i < nBuffSize - arrFirst1.Length; i++)
                    {
                        if (arr[i] == arrFirst1[0] && arr[i + 1] == arrFirst1[1])
                        {
                            result = is_match(ArrSliceFormTo(arr, i, arrFirst1.Length), arrFirst1);
                            if (result == 1)
                                break;
                        }
                    }

                    if (result == 1 || nBuffSize == arrFirst1.Length)
                    {
                        break;
                    }

                    nOffset += nBuffSize - arrFirst1.Length;
                }               
            }

            return result;
        }

        private int is_hwpx(string sFilePath, string sFileExt)
        {
            // Mirrors is_docx, with a 4-byte marker. A zip-headed file is scanned for it, and any
            // other file of 1024 bytes or more passes on the compound header alone.
            int result = 0;

            byte[] arrFirst = { 0x2f, 0x68, 0x77, 0x70 };  // /hwp............

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 1024)
            {
                return result;
            }               


            if (is_zipDocument(arr) == 1)
            {
                long nOffset = 0;
                int nBuffSize = _BUFFSIZE;

                while (true)
                {
                    arr = null;

                    nBuffSize = _BUFFSIZE;
                    arr = FileToByteArray(sFilePath, nOffset, nBuffSize, false);
                    if (arr == null)
                        break;

                    nBuffSize = arr.Length;

                    for (int i = 0; i < nBuffSize - arrFirst.Length; i++)
                    {
                        if (arr[i] == arrFirst[0] && arr[i + 1] == arrFirst[1])
                        {
                            result = is_match(ArrSliceFormTo(arr, i, arrFirst.Length), arrFirst);
                            if (result == 1)
                                break;
                        }
                    }

                    if (result == 1 || nBuffSize == arrFirst.Length)
                    {
                        break;
                    }

                    nOffset += nBuffSize - arrFirst.Length;
                }               
            }
            else
            {              
                    result = is_compoundDocument(arr);               
            }

            return result;
        }

        ///
        /// 그림 형식의 확장자 검사 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// 
        private int is_imageFormat(string sFilePath, string sFileExt)
        {
            // Needs a 10-byte head, and every pattern here is compared at offset 0 and is at most
            // 4 bytes long, so the slices can't overrun. A file under 10 bytes returns 0. An
            // extension that reaches this method but has no branch below would also return 0.
            int result = 0;


            byte[] arrFirst1 = { 0x42, 0x4D };
            byte[] arrFirst2 = { 0xFF, 0xD8 };
            byte[] arrFirst3 = { 0x89, 0x50, 0x4E, 0x47 };
            byte[] arrFirst4 = { 0x49, 0x20, 0x49 };
            byte[] arrFirst5 = { 0x49, 0x49, 0x2A };
            byte[] arrFirst6 = { 0x4D, 0x4D };
            byte[] arrFirst7 = { 0x47, 0x49, 0x46, 0x38 };
            byte[] arrFirst8 = { 0x41, 0x43, 0x31, 0x30 };
            byte[] arrFirst9 = { 0xD7, 0xCD, 0xC6, 0x9A };
            byte[] arrFirst10 = { 0x01, 0x00, 0x00, 0x00 };
            byte[] arrFirst11 = { 0x38, 0x42, 0x50, 0x53 };

            byte[] arrResult;

            // bMustRead true returns null for a file shorter than 10 bytes.
            byte[] arr = FileToByteArray(sFilePath, 0, 10, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 10)
            {
                return result;
            }


            ///  bmp         - BMP [일반 사용]
            if (FileExts.bmp.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  jpg, jpeg   - JPEG [일반 사용]
            else if (FileExts.jpg.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);

                result = is_match(arrResult, arrFirst2);
            }
            ///  png         - PNG [일반 사용]
            else if (FileExts.png.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst3.Length);
                result = is_match(arrResult, arrFirst3);
            }
            ///  tif, tiff   - TIFF [일반 사용]
            else if (FileExts.tif.ToString() == sFileExt)
            {
                // tif accepts any one of three alternative patterns at offset 0, tried in order
                // and stopping at the first hit.
                arrResult = ArrSliceFormTo(arr, 0, arrFirst4.Length);

                result = is_match(arrResult, arrFirst4);

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst5.Length);
                    result = is_match(arrResult, arrFirst5);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst6.Length);
                    result = is_match(arrResult, arrFirst6);
                }
            }
            ///  gif         - GIF87a [일반 사용]
            else if (FileExts.gif.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst7.Length);

                result = is_match(arrResult, arrFirst7);
            }
            ///  dwg         - AutoCAD Drawing Database
            else if (FileExts.dwg.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst8.Length);

                result = is_match(arrResult, arrFirst8);
            }
            ///  wmf         - Windows Graphics Metafile 
            else if (FileExts.wmf.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst9.Length);
                result = is_match(arrResult, arrFirst9);
            }
            ///  emf         - Windows Enhanced Metafile [일반 사용]
            else if (FileExts.emf.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst10.Length);
                result = is_match(arrResult, arrFirst10);
            }
            ///  psd         - Photoshop Image
            else if (FileExts.psd.ToString() == sFileExt)
            {
                arrResult = ArrSliceFormTo(arr, 0, arrFirst11.Length);

                result = is_match(arrResult, arrFirst11);
            }

            return result;
        }

        ///
        /// 이동과 다양한 형식의 확장자 검사 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        ///  1  : 파일 확장자 같음  
        ///  0  : 파일 확장자 틀림  
        /// 
        private int is_moveAndMediaFormat(string sFilePath, string sFileExt)
        {
            // Needs a 20-byte head even though most patterns are shorter, so any media file under
            // 20 bytes returns 0. The longest pattern compared in the head is 16 bytes (mds), and
            // the mp4 and mov tests read from offset 4, so every slice fits inside the 20 bytes.
            int result = 0;


            byte[] arrResult;

            byte[] arr = FileToByteArray(sFilePath, 0, 20, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 20)
            {
                return result;
            }

            ///  mp4, 3gg, 3gp, 3g2, m4v - ISO Media File [일반 사용]
            if (FileExts.mp4.ToString() == sFileExt || FileExts.z3gg.ToString() == sFileExt || FileExts.z3gp.ToString() == sFileExt || FileExts.z3g2.ToString() == sFileExt || FileExts.m4v.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x66, 0x74, 0x79, 0x70 };
                // The mp4 group is tested at bytes 4 to 7, not at the start of the file.
                arrResult = ArrSliceFormTo(arr, 4, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  swf         - ShockWave Flash
            else if (FileExts.swf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x43, 0x57, 0x53 };
                byte[] arrFirst2 = { 0x46, 0x57, 0x53 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }
            ///  flv         - Flash Video
            else if (FileExts.flv.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x46, 0x4C, 0x56 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  avi, rmi    - Audio Video Interleave
            ///  cda         - CD Audio Track
            ///  wav         - WAVE Form
            ///  qcp         - Qualcomm Pure Voice
            else if (FileExts.avi.ToString() == sFileExt || FileExts.rmi.ToString() == sFileExt || FileExts.cda.ToString() == sFileExt || FileExts.wav.ToString() == sFileExt || FileExts.qcp.ToString() == sFileExt)
            {
                // One rule serves all five extensions: the file passes if it starts with either
                // pattern, so an .avi, .wav or .cda holding the same first bytes gives the same
                // answer.
                byte[] arrFirst1 = { 0x52, 0x49, 0x46, 0x46 };
                byte[] arrFirst2 = { 0x41, 0x56, 0x49, 0x20 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }
            ///  wmv, wma, asf - Advanced Systems Format
            else if (FileExts.wmv.ToString() == sFileExt || FileExts.wma.ToString() == sFileExt || FileExts.asf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mp3         - MPEG Audio Layer 3
            else if (FileExts.mp3.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x49, 0x44, 0x33 };
                byte[] arrFirst2 = { 0xFF, 0xFA };
                byte[] arrFirst3 = { 0xFF, 0xFB };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst3.Length);
                    result = is_match(arrResult, arrFirst3);
                }
            }
            ///  mov         - Moov Type Atom
            else if (FileExts.mov.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x6D, 0x6F, 0x6F, 0x76 };
                byte[] arrFirst2 = { 0x66, 0x72, 0x65, 0x65 };
                byte[] arrFirst3 = { 0x6D, 0x64, 0x61, 0x74 };
                byte[] arrFirst4 = { 0x77, 0x69, 0x64, 0x65 };
                byte[] arrFirst5 = { 0x70, 0x6E, 0x6F, 0x74 };
                byte[] arrFirst6 = { 0x73, 0x6B, 0x69, 0x70 };
                byte[] arrFirst7 = { 0x66, 0x74, 0x79, 0x70 };
                // mov accepts any of seven patterns at offset 4. The last, arrFirst7, holds the
                // same four bytes as the mp4 group's pattern, so a file that passes as .mp4 also
                // passes as .mov.
                arrResult = ArrSliceFormTo(arr, 4, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 4, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 4, arrFirst3.Length);
                    result = is_match(arrResult, arrFirst3);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 4, arrFirst4.Length);
                    result = is_match(arrResult, arrFirst4);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 4, arrFirst5.Length);
                    result = is_match(arrResult, arrFirst5);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 4, arrFirst6.Length);
                    result = is_match(arrResult, arrFirst6);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 4, arrFirst7.Length);
                    result = is_match(arrResult, arrFirst7);
                }
            }
            ///  mid, midi   - MIDI Sequence
            else if (FileExts.mid.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4D, 0x54, 0x68, 0x64 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mpg, mpeg   - MPEG Video
            else if (FileExts.mpg.ToString() == sFileExt)
            {
                // arrFirst1 here is the same four bytes the vob branch tests, so those two
                // extensions accept the same files.
                byte[] arrFirst1 = { 0x00, 0x00, 0x01, 0xBA };
                byte[] arrFirst2 = { 0x00, 0x00, 0x01, 0xB3 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }

            ///  ra          - Real Media File
            else if (FileExts.ra.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x2E, 0x72, 0x61, 0xFD, 0x00 };
                byte[] arrFirst2 = { 0x2E, 0x52, 0x4D, 0x46, 0x00, 0x00, 0x00, 0x12 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }
            ///  ram         - Real Video
            else if (FileExts.ram.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x72, 0x74, 0x73, 0x70, 0x3A, 0x2F, 0x2F };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  iso         - International Standards Organization Image Data [일반 사용]
            else if (FileExts.iso.ToString() == sFileExt)
            {
                // Two patterns are tried at offset 0 first, the second filling 15 of the 20 head
                // bytes. After that, arrFirst1 is looked for at three deeper offsets, each read
                // separately.
                byte[] arrFirst1 = { 0x43, 0x44, 0x30, 0x30, 0x31 };
                byte[] arrFirst2 = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0x02, 0x00 };  // nrg
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }

                if (result == 0)
                {
                    // The three offsets 0x8001, 0x8801 and 0x9001 are 2048 (0x800) bytes apart.
                    // Each read takes 15 bytes but only the first 5 are compared. A file that ends
                    // before offset + 15 gives null and leaves result at 0. Reassigning arr drops
                    // the head, which is no longer needed.
                    arr = FileToByteArray(sFilePath, 0x8001, 0x0f, true);
                    if (arr != null)
                    {
                        if (arr.Length >= 15)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);               // 32769         CD001 [Media Image Format]
                            result = is_match(arrResult, arrFirst1);
                        }
                    }
                    if (result == 0)
                    {
                        arr = FileToByteArray(sFilePath, 0x8801, 0x0f, true);
                        if (arr != null)
                        {
                            if (arr.Length >= 15)
                            {
                                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);               // 34817         CD001 [Media Image Format]
                                result = is_match(arrResult, arrFirst1);
                            }
                        }
                    }
                    if (result == 0)
                    {
                        arr = FileToByteArray(sFilePath, 0x9001, 0x0f, true);
                        if (arr != null)
                        {
                            if (arr.Length >= 15)
                            {
                                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);               //36865         CD001 [Media Image Format]
                                result = is_match(arrResult, arrFirst1);
                            }
                        }
                    }
                }
            }
            ///  isz         - International Standards Organization Zipped Image
            else if (FileExts.isz.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x49, 0x73, 0x5A, 0x21 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  ogg, oga, ogv, ogx - Ogg Vorbis Codec compressed Multimedia file [일반 사용]
            else if (FileExts.ogg.ToString() == sFileExt || FileExts.oga.ToString() == sFileExt || FileExts.ogv.ToString() == sFileExt || FileExts.ogx.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4F, 0x67, 0x67, 0x53 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  flac        - Free Lossless Audio Codec [일반 사용]
            else if (FileExts.flac.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x66, 0x4C, 0x61, 0x43 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  aiff        - Audio Interchange File Format
            else if (FileExts.aiff.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x46, 0x4F, 0x52, 0x4D, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mkv, mka    - Matroska Stream File Format
            else if (FileExts.mkv.ToString() == sFileExt || FileExts.mka.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x1A, 0x45, 0xDF, 0xA3 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mds         - Media Descriptor File
            else if (FileExts.mds.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4D, 0x45, 0x44, 0x49, 0x41, 0x20, 0x44, 0x45, 0x53, 0x43, 0x52, 0x49, 0x50, 0x54, 0x4F, 0x52 };
                // This is the longest pattern in the method at 16 bytes, and it still fits in the
                // 20-byte head.
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }

            ///  mpc         - Musepack Stream Version
            else if (FileExts.mpc.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4D, 0x50, 0x2B };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  vob         - Digital Video Movie
            else if (FileExts.vob.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x00, 0x00, 0x01, 0xBA };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);
            }
            ///  acc         - Advanced Audio Coding
            else if (FileExts.acc.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x41, 0x41, 0x43, 0x00, 0x01, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  ape         - Monkey's Audio
            else if (FileExts.ape.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4D, 0x41, 0x43, 0x20 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mmf         - Samsung Multimedia Project Format
            else if (FileExts.mmf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4D, 0x4D, 0x4D, 0x44 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  dmg         - Mac OSX Disk Image
            else if (FileExts.dmg.ToString() == sFileExt)
            {
                // The pattern is a single byte, so any file whose first byte equals it passes as
                // .dmg.
                byte[] arrFirst1 = { 0x78 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  img         - DAEMON Virtual CD/DVD Image File 
            ///              - PSP Cover image
            else if (FileExts.img.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x51, 0x46, 0x49, 0xFB };  //DAEMON Virtual CD/DVD Image File
                byte[] arrFirst2 = { 0x50, 0x49, 0x43, 0x54, 0x00, 0x08 }; //PSP Cover        

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }


            return result;
        }

        ///
        /// 텍스트 형식의 확장자 검사 
        /// 
        ///  파일 경로
        /// 
        ///      파일 확장자 
        ///     
        /// -1 : 다른 형식의 파일이 아님  
        ///  0  : 다른 형식의 파일임  
        /// 
        private int is_textFormat(string sFilePath, string sFileExt)
        {
            // Returns 0 when the file looks like another format and -1 when it does not, and never
            // 1. The compound and zip header tests run only on files of 1024 bytes or more.
            // Shorter files go straight to the probe loop, where most office checkers return 0 for
            // them anyway.
            int result = -1;

            byte[] arr = FileToByteArray(sFilePath, 0, 1024, true);
            if (arr != null)
            {
                if (arr.Length >= 1024)
                {
                    // A text-named file that starts with either container header is rejected at
                    // once, with no probing.
                    if (is_compoundDocument(arr) == 1)
                    {
                        return 0;
                    }
                    else if (is_zipDocument(arr) == 1)
                    {
                        return 0;
                    }
                }
            }


            // Enum.GetNames is called on every pass of the loop. Each probe calls
            // checkFileExtension and so opens the file at least once. Names folded there, such as
            // jpeg, tiff, midi, mpeg and chmi, repeat checks already made under their short forms.
            // No name from doc onward is a text extension, so probing never re-enters
            // is_textFormat.
            for (int nIndex = 10; nIndex < Enum.GetNames(typeof(FileExts)).Length; nIndex++)
            {
                FileExts enumType = (FileExts)nIndex;
                // com is skipped: its one-byte opcodes (E8, E9, EB) are also UTF-8 lead bytes of
                // Hangul and CJK characters, so it would reject such a text file.
                if (enumType == FileExts.com)
                {
                    continue;
                }
                // A file claiming a text extension passes only if no other binary signature check
                // answers 1. Any single match marks it as some other format. This costs one or
                // more file opens per enum member.
                int nRes = checkFileExtension(sFilePath, enumType.ToString());
                if (nRes == 1)
                {
                    // A probe result of -1, as from pst, does not count as a match. Only a 1 marks
                    // the file as another format.
                    result = 0;
                    break;
                }
            }

            return result;
        }

        private int is_zipFormat(string sFilePath, string sFileExt)
        {
            // Needs a 15-byte head, and every pattern is compared at offset 0. A file under 15
            // bytes returns 0. tar never arrives here, because checkFileExtension sends it to
            // is_zipFormatTar.
            int result = 0;


            byte[] arrResult;

            byte[] arr = FileToByteArray(sFilePath, 0, 15, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 15)
            {
                return result;
            }


            if (FileExts.zip.ToString() == sFileExt)
            {
                // zip passes on the two-byte arrFirst1 or, failing that, on the six-byte
                // arrFirst2.
                byte[] arrFirst1 = { 0x50, 0x4B };
                byte[] arrFirst2 = { 0x57, 0x69, 0x6E, 0x5A, 0x69, 0x70 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }
            ///  jar         - Java Archive File
            else if (FileExts.jar.ToString() == sFileExt)
            {
                // jar tries four alternatives in order and stops at the first that matches.
                byte[] arrFirst1 = { 0x50, 0x4B, 0x03, 0x04 };
                byte[] arrFirst2 = { 0x5F, 0x27, 0xA8, 0x89 };
                byte[] arrFirst3 = { 0x4A, 0x41, 0x52, 0x43, 0x53, 0x00 };
                byte[] arrFirst4 = { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x08, 0x00 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst3.Length);
                    result = is_match(arrResult, arrFirst3);
                }

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst4.Length);
                    result = is_match(arrResult, arrFirst4);
                }
            }
            ///  rar         - RAR Compressed Archive
            else if (FileExts.rar.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  gz, tgz     - GZIP Compressed File
            else if (FileExts.gz.ToString() == sFileExt || FileExts.tgz.ToString() == sFileExt)
            {
                // gz and tgz share this three-byte test, so the two extensions are interchangeable
                // here.
                byte[] arrFirst1 = { 0x1f, 0x8b, 0x08 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  7z          - 7-ZIP Compressed File
            else if (FileExts.z7z.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x37, 0x7a, 0xbc, 0xaf, 0x27, 0x1c };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  bz2         - BZIP2 Compressed File [일반 사용]
            else if (FileExts.bz2.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x42, 0x5A, 0x68 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  egg         - EGG Compressed File
            else if (FileExts.egg.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x45, 0x47, 0x47, 0x41 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }


            return result;
        }

        private int is_zipFormatTar(string sFilePath)
        {
            // Runs up to four tests, each only while result is still 0: a two-byte header at
            // offset 0, a five-byte marker at offset 257, and two sets of patterns at offset 100.
            // A failed or short read in one test leaves 0 and moves on to the next, rather than
            // returning early as the other checkers do.
            int result = 0;


            byte[] arrResult;

#region Check for a GZIP
            // Needs 15 bytes but compares only 2. A file under 15 bytes skips this test and still
            // gets the later ones.
            byte[] arr = FileToByteArray(sFilePath, 0, 15, true);
            if (arr != null)
            {
                if (arr.Length >= 15)
                {
                    byte[] arrFirst1 = { 0x1F, 0x8B };
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                    result = is_match(arrResult, arrFirst1);
                }
            }
#endregion


#region Check for a Tar
            if (result == 0)
            {
                byte[] arrFirst = { 0x75, 0x73, 0x74, 0x61, 0x72 }; //ustar

                // With bMustRead true, a file shorter than 262 bytes (257 + 5) gives null here.
                arr = FileToByteArray(sFilePath, 257, 5, true);
                if (arr != null)
                {
                    if (arr.Length >= 5)
                    {
                        arrResult = ArrSliceFormTo(arr, 0, arrFirst.Length);

                        result = is_match(arrResult, arrFirst);
                    }
                }
            }
#endregion

#region Check for an Exported Tar
            if (result == 0)
            {
                // Reads 8 bytes at offset 100, so the file needs at least 108 bytes. Only the
                // first 5 are compared.
                arr = FileToByteArray(sFilePath, 100, 8, true);
                if (arr != null)
                {
                    if (arr.Length >= 8)
                    {
                        byte[] arrFirst_1 = { 0x30, 0x30, 0x30, 0x30, 0x30 };

                        arrResult = ArrSliceFormTo(arr, 0, arrFirst_1.Length);

                        result = is_match(arrResult, arrFirst_1);
                    }
                }
            }
#endregion

#region Look for 0000000 at 100 for an UNIX File Mode. Hoping no UNIX filemode is ever 000000
            if (result == 0)
            {
                // Reads the same 8 bytes at offset 100 again. The seven patterns below differ only
                // in their fifth byte, and together with arrFirst_1 above they accept eight
                // consecutive values there.
                arr = FileToByteArray(sFilePath, 100, 8, true);

                if (arr != null)
                {
                    if (arr.Length >= 8)
                    {
                        byte[] arrFirst_2 = { 0x30, 0x30, 0x30, 0x30, 0x31 };
                        byte[] arrFirst_3 = { 0x30, 0x30, 0x30, 0x30, 0x32 };
                        byte[] arrFirst_4 = { 0x30, 0x30, 0x30, 0x30, 0x33 };
                        byte[] arrFirst_5 = { 0x30, 0x30, 0x30, 0x30, 0x34 };
                        byte[] arrFirst_6 = { 0x30, 0x30, 0x30, 0x30, 0x35 };
                        byte[] arrFirst_7 = { 0x30, 0x30, 0x30, 0x30, 0x36 };
                        byte[] arrFirst_8 = { 0x30, 0x30, 0x30, 0x30, 0x37 };

                        arrResult = ArrSliceFormTo(arr, 0, arrFirst_2.Length);
                        result = is_match(arrResult, arrFirst_2);

                        if (result == 0)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst_3.Length);
                            result = is_match(arrResult, arrFirst_3);
                        }

                        if (result == 0)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst_4.Length);
                            result = is_match(arrResult, arrFirst_4);
                        }

                        if (result == 0)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst_5.Length);
                            result = is_match(arrResult, arrFirst_5);
                        }

                        if (result == 0)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst_6.Length);
                            result = is_match(arrResult, arrFirst_6);
                        }

                        if (result == 0)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst_7.Length);
                            result = is_match(arrResult, arrFirst_7);
                        }

                        if (result == 0)
                        {
                            arrResult = ArrSliceFormTo(arr, 0, arrFirst_8.Length);
                            result = is_match(arrResult, arrFirst_8);
                        }
                    }
                }
            }
#endregion

            return result;
        }

        private int is_otherFormat(string sFilePath, string sFileExt)
        {
            // -1 is returned for files under 15 bytes, for unreadable files, for pst and for any
            // extension with no branch below, including "" and names outside the enum. So -1 from
            // this method means "not checked" rather than "mismatch".
            int result = -1;

            byte[] arrResult;

            byte[] arr = FileToByteArray(sFilePath, 0, 15, true);
            if (arr == null)
            {
                return result;
            }
            if (arr.Length < 15)
            {
                return result;
            }


            ///  pdf         - Portable Document Format 
            if (FileExts.pdf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x25, 0x50, 0x44, 0x46 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mdb         - Microsoft Access Database
            else if (FileExts.mdb.ToString() == sFileExt)
            {
                // At 12 bytes this pattern still fits in the 15-byte head.
                byte[] arrFirst1 = { 0x53, 0x74, 0x61, 0x6E, 0x64, 0x61, 0x72, 0x64, 0x20, 0x4A, 0x65, 0x74 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  rtf         - Rich Text Format
            else if (FileExts.rtf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x7B, 0x5C, 0x72, 0x74, 0x66, 0x31 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  msg         - Microsoft Outlook Email Message
            else if (FileExts.msg.ToString() == sFileExt)
            {
                // msg passes on the compound header alone. The 15-byte head is enough for
                // is_compoundDocument's 8-byte slice.
                result = is_compoundDocument(arr);
            }
            ///  pst         - Microsoft Outlook Personal Folder
            else if (FileExts.pst.ToString() == sFileExt)
            {
            }
            ///  cab         - Microsoft Cabinet Compressed File
            else if (FileExts.cab.ToString() == sFileExt)
            {
                // cab accepts either of two four-byte patterns at offset 0.
                byte[] arrFirst1 = { 0x49, 0x53, 0x63, 0x28 };
                byte[] arrFirst2 = { 0x4D, 0x53, 0x43, 0x46 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }
            ///  chm         - Microsoft HTML Help
            else if (FileExts.chm.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x49, 0x54, 0x53, 0x46 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);
            }
            ///  eml         - E-mail Message
            else if (FileExts.eml.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x58, 0x2D };
                byte[] arrFirst2 = { 0x52, 0x65, 0x74, 0x75, 0x72, 0x6E, 0x2D, 0x50 };
                byte[] arrFirst3 = { 0x46, 0x72, 0x6F, 0x6D };


                // eml tries three patterns of different lengths at offset 0 and passes on the
                // first that matches.
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst3.Length);
                    result = is_match(arrResult, arrFirst3);
                }
            }
            ///  hlp         - Windows NT Help File
            else if (FileExts.hlp.ToString() == sFileExt)
            {
                // hlp accepts any of three patterns, the first 6 bytes long and the others 4.
                byte[] arrFirst1 = { 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF };
                byte[] arrFirst2 = { 0x3F, 0x5F, 0x03, 0x00 };
                byte[] arrFirst3 = { 0x4C, 0x4E, 0x02, 0x00 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst3.Length);
                    result = is_match(arrResult, arrFirst3);
                }
            }
            ///  lnk         - Microsoft Shortcut File
            else if (FileExts.lnk.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4C, 0x00, 0x00, 0x00, 0x01, 0x14, 0x02, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  ttf         - True Type Font File
            else if (FileExts.ttf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x00, 0x01, 0x00, 0x00, 0x00 };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  mdf         - Daemon CD/DVD Virtual Drive
            else if (FileExts.mdf.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x01, 0x0F, 0x00, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  ico         - Icon Resource File [일반 사용]
            else if (FileExts.ico.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x00, 0x00, 0x01, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  cur         - Windows Cursor File
            else if (FileExts.cur.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x00, 0x00, 0x02, 0x00 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  xmp         - Music Module Extended Instrument
            else if (FileExts.xmp.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x2F, 0x2A, 0x20, 0x58, 0x50, 0x4D, 0x20, 0x2A, 0x2F };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  com         - Command File
            else if (FileExts.com.ToString() == sFileExt)
            {
                // com accepts three one-byte patterns or arrFirst4. arrFirst4 equals the
                // exe/dll/ocx pattern, so every file that passes as .exe also passes as .com.
                byte[] arrFirst1 = { 0xE8 };
                byte[] arrFirst2 = { 0xE9 };
                byte[] arrFirst3 = { 0xEB };
                byte[] arrFirst4 = { 0x4D, 0x5A };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);

                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst3.Length);
                    result = is_match(arrResult, arrFirst3);
                }
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst4.Length);
                    result = is_match(arrResult, arrFirst4);
                }
            }
            ///  exe         - Application File
            ///  dll         - Dynamic Link Library File
            ///  ocx         - OLE Custom Extension File
            else if (FileExts.exe.ToString() == sFileExt || FileExts.dll.ToString() == sFileExt || FileExts.ocx.ToString() == sFileExt)
            {
                // exe, dll and ocx share one two-byte test, so the three extensions can't be told
                // apart here.
                byte[] arrFirst1 = { 0x4D, 0x5A };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  lib         - Library non-COFF File
            else if (FileExts.lib.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x21, 0x3C, 0x61, 0x72, 0x63, 0x68, 0x3E, 0x0A };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  msi         - Microsoft Windows Installer File
            else if (FileExts.msi.ToString() == sFileExt)
            {
                // Like msg, msi passes on the compound header alone, so any compound-header file
                // of 15 bytes or more passes as .msi or .msg.
                result = is_compoundDocument(arr);
            }
            ///  obj         - Object File
            else if (FileExts.obj.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x4C, 0x01 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  ps          - Postscript
            else if (FileExts.ps.ToString() == sFileExt)
            {
                byte[] arrFirst1 = { 0x25, 0x21 };
                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);

                result = is_match(arrResult, arrFirst1);
            }
            ///  eps         - Encapsulated PostScript File Format
            else if (FileExts.eps.ToString() == sFileExt)
            {
                // eps passes on either a four-byte pattern or an eight-byte one, both at offset 0.
                byte[] arrFirst1 = { 0xC5, 0xD0, 0xD3, 0xC6 };
                byte[] arrFirst2 = { 0x25, 0x21, 0x50, 0x53, 0x2D, 0x41, 0x64, 0x6F };

                arrResult = ArrSliceFormTo(arr, 0, arrFirst1.Length);
                result = is_match(arrResult, arrFirst1);
                if (result == 0)
                {
                    arrResult = ArrSliceFormTo(arr, 0, arrFirst2.Length);
                    result = is_match(arrResult, arrFirst2);
                }
            }

            // If a branch matched the extension, result is now 0 or 1. The -1 from the start
            // survives only for pst and for extensions without a branch.
            return result;
        }
    }
}
