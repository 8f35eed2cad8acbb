/*
 * Removes items older than a configured number of days from the temp directory, together with the
 * upload files that temp marker files point to. It refuses to run in three cases: the day setting
 * is -1, the temp path is in the not-allowed list, or the upload location lies inside the temp
 * path. Marker files have strTempSuffix in their names and hold Base64 text whose first
 * strVertical field is an upload file path. An exception anywhere in the deletion phase ends the
 * run without logging.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing.Imaging;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload.Common
{
    public class GarbageClean : CommonUtils
    {
        private HttpContext hcContext;
        LoggerEventDelegate eLoggerEvent;
        SettingVo settingVo;

        public GarbageClean(HttpContext pContext, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo)
        {
            hcContext = pContext;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
        }

        public void Run()
        {
            int day = settingVo.GetGarbageCleanDay();
            // -1 turns cleanup off. Any other value is the age limit in days: with 7, an item
            // created before now minus 7 days is removed, and 0 makes every item created before
            // this moment old enough.
            if (day == -1)
                return;

            string sourceDirectory = settingVo.GetTempPath();

            String[] notAllowedDirectories = settingVo.GetNotAllowGarbageCleanDirectoryPath();
            if (notAllowedDirectories != null)
            {
                int notAllowedDirectoriesLength = notAllowedDirectories.Length;
                // Set true when the temp path matches a listed path, which stops the run. The temp
                // path is expanded to a full path and both sides are lowercased, so listed entries
                // must be full paths to match.
                bool isActAllowed = false;
                for (int i = 0; i < notAllowedDirectoriesLength; ++i)
                {
                    if (new System.IO.FileInfo(sourceDirectory).FullName.ToLower() == notAllowedDirectories[i].ToLower())
                    {
                        isActAllowed = true;
                        break;
                    }
                }

                if (isActAllowed)
                {
                    CommonUtils.LogExec(eLoggerEvent, settingVo, "ERROR", "Not allowed garbage clean directory path - TempPath : " + sourceDirectory);
                    return;
                }
            }

            String strPhysicalPath = settingVo.GetPhysicalPath();
            String strVirtualPath = settingVo.GetVirtualPath();
            String strNewPrefilelocation = String.Empty;

            // The physical path wins over the virtual one. When both are empty the location stays
            // empty, and the prefix check below then lets cleanup go ahead.
            if (!VeltetecUtils.GetNullOrEmpty(strPhysicalPath))
            {
                strNewPrefilelocation = new System.IO.FileInfo(strPhysicalPath).FullName;
            }
            else if (!VeltetecUtils.GetNullOrEmpty(strVirtualPath))
            {
                strNewPrefilelocation = (hcContext.Request.MapPath(strVirtualPath));
            }

            if (strNewPrefilelocation.ToLower().IndexOf(new System.IO.FileInfo(sourceDirectory).FullName.ToLower()) == 0)
            {
                CommonUtils.LogExec(eLoggerEvent, settingVo, "ERROR", "Not allowed garbage clean directory path - Newprefilelocation : " + strNewPrefilelocation + ", TempPath : " + sourceDirectory);
                return;
            }

            try
            {
                if (Directory.Exists(sourceDirectory))
                {
                    // Marker files anywhere under the temp directory are handled first. This pass
                    // deletes only the upload file each marker names, using the first strVertical
                    // field of its decoded text, and leaves the marker itself in place.
                    foreach (string tempFile in Directory.GetFiles(sourceDirectory, "*" + StaticVariables.strTempSuffix, SearchOption.AllDirectories))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(tempFile);
                        if (fileInfo.CreationTime < DateTime.Now.AddDays(-1 * day))
                        {
                            string newFileLocation = VeltetecUtils.Base64Decoding(File.ReadAllText(tempFile));
                            newFileLocation = newFileLocation.Split(StaticVariables.strVertical)[0];
                            CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "Delete Upload File - Newfilelocation : " + newFileLocation);

                            if (File.Exists(newFileLocation))
                            {
                                File.Delete(newFileLocation);
                            }
                        }
                    }

                    // Old top-level folders are deleted with all their contents, markers included.
                    // That is why the files those markers name had to be removed in the pass
                    // above. Age is judged by each folder's own creation time.
                    foreach (string subFolder in Directory.GetDirectories(sourceDirectory))
                    {
                        DirectoryInfo folderInfo = new DirectoryInfo(subFolder);
                        if (folderInfo.CreationTime < DateTime.Now.AddDays(-1 * day))
                        {
                            folderInfo.Delete(true);
                        }
                    }

                    foreach (string file in Directory.GetFiles(sourceDirectory))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        if (fileInfo.CreationTime < DateTime.Now.AddDays(-1 * day))
                        {
                            // A file without strTempSuffix anywhere in its name is deleted
                            // directly. A marker first has the upload file it names deleted, then
                            // is deleted itself.
                            if (fileInfo.Name.IndexOf(StaticVariables.strTempSuffix) == -1)
                            {
                                fileInfo.Delete();
                            }
                            else
                            {
                                string newFileLocation = VeltetecUtils.Base64Decoding(File.ReadAllText(file));
                                newFileLocation = newFileLocation.Split(StaticVariables.strVertical)[0];
                                CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "Delete Upload File - Newfilelocation : " + newFileLocation);

                                if (File.Exists(newFileLocation))
                                {
                                    File.Delete(newFileLocation);
                                }
                                fileInfo.Delete();
                            }
                        }
                    }
                }


            }
            catch { }
        }
    }
}
