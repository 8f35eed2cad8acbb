/*
 * Builds the request's parameter table. Query-string values go in first, then form values whose
 * names are not already present; each is stored as a string when single or a string[] when
 * repeated. The first non-empty of k00, k01, k10 or k11 is taken as a packed payload. Its mode is
 * recorded as secureMode "1" to "4", with a 20-character secureKey for the last two, and the
 * payload is decrypted and split into name/flag pairs. A pair named k01 decodes the other
 * parameters, keeping raw copies under "[C]" names, and every flag is appended to its name's
 * entry. Last, k14 may be NFC-normalized for html5 on macOS user agents.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload.Common
{
    public class ParameterSetting : CommonUtils
    {
        /// <summary>
        /// Filled by Run and returned to the caller as the parsed request parameters.
        /// </summary>
        private Hashtable htParameter = new Hashtable();
        private HttpContext hcContext;
        LoggerEventDelegate eLoggerEvent;
        SettingVo settingVo;

        public ParameterSetting(HttpContext pContext, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo)
        {
            hcContext = pContext;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
        }

        public Hashtable Run()
        {
            // Both branches collect parameters the same way; the content type only picks which
            // method runs.
            if (hcContext.Request.ContentType.ToLower().IndexOf("multipart/form-data") > -1)
            {
                InitMultipart();
            }
            else
            {
                InitNoneMultipart();
            }
            ParameterSettingExecute();
            return htParameter;
        }

        private void InitMultipart()
        {
            // Query-string values are added first, so they take precedence over form values with
            // the same name.
            string[] queryStringKeys = hcContext.Request.QueryString.AllKeys;
            for (int i = 0, queryStringKeysLength = queryStringKeys.Length; i < queryStringKeysLength; i++)
            {
                string[] values = hcContext.Request.QueryString.GetValues(queryStringKeys[i]);
                // One value is stored as a string and a repeated name as string[]; e.g. ?a=1&a=2
                // stores {"1","2"} under "a".
                if (values.Length == 1)
                {
                    htParameter.Add(queryStringKeys[i], values[0]);
                }
                else
                {
                    htParameter.Add(queryStringKeys[i], values);
                }
            }

            string[] formKeys = hcContext.Request.Form.AllKeys;
            for (int i = 0, formKeysLength = formKeys.Length; i < formKeysLength; i++)
            {
                if (htParameter.ContainsKey(formKeys[i]))
                {
                    continue; // 쿼리와 폼에 같은 이름이 있으면 HttpRequest[name] 처럼 쿼리 값을 쓴다
                }
                string[] values = hcContext.Request.Form.GetValues(formKeys[i]);
                if (values.Length == 1)
                {
                    htParameter.Add(formKeys[i], values[0]);
                }
                else
                {
                    htParameter.Add(formKeys[i], values);
                }
            }
        }

        /// <summary>
        /// Merges the query string and then the form, in the same order and with the same rules as
        /// InitMultipart.
        /// </summary>
        private void InitNoneMultipart()
        {
            string[] queryStringKeys = hcContext.Request.QueryString.AllKeys;
            for (int i = 0, queryStringKeysLength = queryStringKeys.Length; i < queryStringKeysLength; i++)
            {
                string[] values = hcContext.Request.QueryString.GetValues(queryStringKeys[i]);
                if (values.Length == 1)
                {
                    htParameter.Add(queryStringKeys[i], values[0]);
                }
                else
                {
                    htParameter.Add(queryStringKeys[i], values);
                }
            }

            string[] formKeys = hcContext.Request.Form.AllKeys;
            for (int i = 0, formKeysLength = formKeys.Length; i < formKeysLength; i++)
            {
                if (htParameter.ContainsKey(formKeys[i]))
                {
                    continue; // 쿼리와 폼에 같은 이름이 있으면 HttpRequest[name] 처럼 쿼리 값을 쓴다
                }
                string[] values = hcContext.Request.Form.GetValues(formKeys[i]);
                if (values.Length == 1)
                {
                    htParameter.Add(formKeys[i], values[0]);
                }
                else
                {
                    htParameter.Add(formKeys[i], values);
                }
            }
        }

        private void ParameterSettingExecute()
        {
            String data = String.Empty;
            String strSecureMode1Data = (String)htParameter["k00"];
            String strSecureMode2Data = (String)htParameter["k01"];
            String strSecureMode3Data = (String)htParameter["k10"];
            String strSecureMode4Data = (String)htParameter["k11"];

            // The first non-empty of k00, k01, k10 and k11 wins. Its entry is removed and
            // secureMode is set to its mode number, so any later field in that list is ignored.
            if (!VeltetecUtils.GetNullOrEmpty(strSecureMode1Data))
            {
                data = strSecureMode1Data;
                htParameter.Remove("k00");
                htParameter.Add("secureMode", "1");
            }
            else if (!VeltetecUtils.GetNullOrEmpty(strSecureMode2Data))
            {
                data = strSecureMode2Data;
                htParameter.Remove("k01");
                htParameter.Add("secureMode", "2");
            }
            else if (!VeltetecUtils.GetNullOrEmpty(strSecureMode3Data))
            {
                // The first 20 characters become secureKey and the rest is the payload. A
                // 25-character value gives a 20-character key and 5 characters of data; a value
                // shorter than 20 makes Substring throw.
                data = strSecureMode3Data.Substring(20, strSecureMode3Data.Length - 20);
                htParameter.Add("secureKey", strSecureMode3Data.Substring(0, 20));
                htParameter.Remove("k10");
                htParameter.Add("secureMode", "3");
            }
            else if (!VeltetecUtils.GetNullOrEmpty(strSecureMode4Data))
            {
                data = strSecureMode4Data.Substring(20, strSecureMode4Data.Length - 20);
                htParameter.Add("secureKey", strSecureMode4Data.Substring(0, 20));
                htParameter.Remove("k11");
                htParameter.Add("secureMode", "4");
            }

            // If none of the four fields is present, no secureMode or secureKey entry is added,
            // and later reads of those keys return null.
            if (!VeltetecUtils.GetNullOrEmpty(data))
            {
                data = GetDecryptStringCommon(data, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                // The decrypted text is a list of entries split by strVertical, each a name and a
                // flag split by strFormfeed. Entries with fewer than two parts are skipped, and
                // parts after the second are ignored.
                string[] aryData = data.Split(StaticVariables.strVertical);

                for (int i = aryData.Length, j = 0; j < i; j++)
                {
                    if (!VeltetecUtils.GetNullOrEmpty(aryData[j]))
                    {
                        string[] subData = aryData[j].Split(StaticVariables.strFormfeed);
                        if (subData != null && subData.Length >= 2)
                        {
                            string key = subData[0];
                            string encValue = subData[1];


                            // A pair named k01 decodes every parameter outside the excluded names
                            // below, using its flag. "0" means URL-decode as UTF-8; a positive
                            // integer means GetDecryptStringCommon with the request's secureMode
                            // and secureKey.
                            if (key == "k01")
                            {
                                // The keys are copied to an array first because the loop writes
                                // into htParameter, including new "[C]" keys. Those writes would
                                // break a live enumeration of its Keys.
                                ICollection keys = htParameter.Keys;
                                int length = keys.Count;
                                string[] keysArr = new string[length];
                                int count = 0;
                                foreach (String str in keys)
                                {
                                    keysArr[count] = str;
                                    count++;
                                }

                                for (int i1 = 0; i1 < length; i1++)
                                {
                                    String k = keysArr[i1];
                                    if (k != "kc" && k != "k25" && k != "selritix" && k != "secureMode" && k != "vc" && k != "cache_key" && k != "method" && k != "secureKey")
                                    {
                                        // With flag "0", k30 and k21 are only URL-decoded in
                                        // place, and no "[C]" copy is kept.
                                        if (encValue == "0" && (k == "k30" || k == "k21"))
                                        {
                                            // A string entry is decoded directly; otherwise the
                                            // entry is the string[] that the Init methods store
                                            // for repeated names.
                                            if (htParameter[k].GetType() == typeof(String))
                                            {
                                                string orgValue = (String)htParameter[k];
                                                htParameter[k] = System.Web.HttpUtility.UrlDecode(orgValue, System.Text.Encoding.UTF8);
                                            }
                                            else
                                            {
                                                string[] orgValues = (string[])htParameter[k];
                                                for (int l = orgValues.Length, p = 0; p < l; p++)
                                                {
                                                    string orgValue = orgValues[p];
                                                    orgValues[p] = System.Web.HttpUtility.UrlDecode(orgValue, System.Text.Encoding.UTF8);
                                                }
                                                htParameter[k] = orgValues;
                                            }
                                        }
                                        else
                                        {
                                            if (htParameter[k].GetType() == typeof(String))
                                            {
                                                string orgValue = (String)htParameter[k];
                                                // The raw value is kept under "[C]" plus the name,
                                                // e.g. "[C]k30", before decoding replaces the
                                                // original entry.
                                                htParameter["[C]" + k] = orgValue;

                                                try
                                                {
                                                    // A non-numeric flag makes Convert.ToInt32 throw;
                                                    // that is logged and the value stays undecoded.
                                                    // Numeric flags other than "0" that are not
                                                    // positive, such as "-1" or "00", also leave it
                                                    // unchanged.
                                                    if (encValue == "0")
                                                        htParameter[k] = System.Web.HttpUtility.UrlDecode(orgValue, System.Text.Encoding.UTF8);

                                                    else if (Convert.ToInt32(encValue) > 0)
                                                    {
                                                        htParameter[k] = GetDecryptStringCommon
                                                        (
                                                            orgValue,
                                                            (string)htParameter["secureMode"],
                                                            (string)htParameter["secureKey"]
                                                        );
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged at INFO with the raw value and the
                                                    // exception text, then the loop moves on to the next
                                                    // parameter.
                                                    LogExec(eLoggerEvent, settingVo, "INFO", "Key : " + k + ", Value : " + orgValue + ", Exception : " + ex.ToString());
                                                }
                                            }
                                            else
                                            {
                                                string[] orgValues = (string[])htParameter[k];
                                                // The array is cloned for the "[C]" copy because the
                                                // decoding below overwrites orgValues in place, and
                                                // that same array is still the stored entry.
                                                htParameter["[C]" + k] = orgValues.Clone();

                                                for (int l = orgValues.Length, p = 0; p < l; p++)
                                                {
                                                    // Each element is decoded on its own, so one failure
                                                    // leaves only that element raw.
                                                    try
                                                    {
                                                        if (encValue == "0")
                                                            orgValues[p] = System.Web.HttpUtility.UrlDecode(orgValues[p], System.Text.Encoding.UTF8);

                                                        else if (Convert.ToInt32(encValue) > 0)
                                                        {
                                                            orgValues[p] = GetDecryptStringCommon
                                                            (
                                                                orgValues[p],
                                                                (string)htParameter["secureMode"],
                                                                (string)htParameter["secureKey"]
                                                            );
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        LogExec(eLoggerEvent, settingVo, "INFO", "Key : " + k + ", Value : " + orgValues[p] + ", Exception : " + ex.ToString());
                                                    }
                                                }

                                                htParameter[k] = orgValues;
                                            }
                                        }
                                    }
                                }
                            }

                            // Every pair's flag is then added to its own name's entry. A string
                            // "x" becomes {"x", flag}, an array gets the flag appended, and a
                            // missing name gets the flag as a plain string. After this, an entry
                            // that already existed is a string[].
                            if (htParameter != null && htParameter[key] != null)
                            {
                                if (htParameter[key].GetType() == typeof(String))
                                {
                                    string[] values = new string[] { (String)htParameter[key] };
                                    htParameter[key] = new string[] { values[0], encValue };
                                }
                                else
                                {
                                    string[] values = (string[])htParameter[key];
                                    int length = values.Length;
                                    string[] newValues = new string[length + 1];
                                    for (int n = 0; n < length; n++)
                                    {
                                        newValues[n] = values[n];
                                    }
                                    newValues[length] = encValue;
                                    htParameter[key] = newValues;
                                }
                            }
                            else
                            {
                                htParameter.Add(key, encValue);
                            }
                        }
                    }
                }
            }

            // Applies only to the html5 runtime with a user agent containing "mac os" or "macos",
            // in any letter case.
            if (settingVo.GetRuntimes() == "html5")
            {
                String tUserAgent = hcContext.Request.UserAgent;
                if (tUserAgent != null)
                {
                    if (tUserAgent.ToLower().IndexOf("mac os") > -1 || tUserAgent.ToLower().IndexOf("macos") > -1)
                    {
                        String tFileName = (String)htParameter["k14"];
                        if (!VeltetecUtils.GetNullOrEmpty(tFileName))
                        {
                            // NFC composition turns decomposed text into composed characters, e.g.
                            // "e" followed by a combining acute accent becomes the single "é". The
                            // file name then compares equal to its composed spelling.
                            tFileName = tFileName.Normalize(NormalizationForm.FormC);
                            htParameter["k14"] = tFileName;
                        }
                    }
                }
            }
        }
    }
}
