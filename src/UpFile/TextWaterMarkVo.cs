using System;

namespace Com.Obtarix.KUpload.UpFile
{
    /// <summary>
    /// 텍스트 워터마크 설정 (ImageApi.SetTextWaterMark)
    /// </summary>
    public class TextWaterMarkVo
    {
        /// <summary>
        /// 워터마크 문구 (빈 문구는 그리지 않음)
        /// </summary>
        private String strWaterMarkText = "";
        public String GetWaterMarkText()
        {
            return strWaterMarkText;
        }
        public void SetWaterMarkText(String pWaterMarkText)
        {
            this.strWaterMarkText = pWaterMarkText;
        }

        /// <summary>
        /// 폰트 이름
        /// </summary>
        private String strFontName = "Arial";
        public String GetFontName()
        {
            return strFontName;
        }
        public void SetFontName(String pFontName)
        {
            this.strFontName = pFontName;
        }

        /// <summary>
        /// 폰트 크기 (0 이하이면 12)
        /// </summary>
        private int iFontSize = 12;
        public int GetFontSize()
        {
            return iFontSize;
        }
        public void SetFontSize(int pFontSize)
        {
            this.iFontSize = pFontSize;
        }

        /// <summary>
        /// 폰트 색 ("#RRGGBB")
        /// </summary>
        private String strFontColor = "#000000";
        public String GetFontColor()
        {
            return strFontColor;
        }
        public void SetFontColor(String pFontColor)
        {
            this.strFontColor = pFontColor;
        }
    }
}
