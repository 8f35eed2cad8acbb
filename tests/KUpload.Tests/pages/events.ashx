<%@ WebHandler Language="C#" Class="Events" %>
using System.Web;
using Com.Obtarix.KUpload;
using Com.Obtarix.KUpload.Common;

// Test page playing the host site: handler.ashx's setup plus the event handler that ?t= names.
public class Events : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        using (SELRITIXHandler handler = new SELRITIXHandler())
        {
            handler.settingVo.SetPhysicalPath(context.Server.MapPath("~/uploads"));
            handler.settingVo.SetDownloadRootPath(context.Server.MapPath("~/uploads"));
            string t = context.Request.QueryString["t"];
            switch (t)
            {
                case "refuse":
                    handler.BeforeUploadEvent += e => e.SetCustomError(new CustomError("901", "refused by the site"));
                    break;
                case "move":
                    handler.BeforeUploadEvent += e => e.SetNewFileLocation(context.Server.MapPath("~/uploads/moved/") + e.GetOriginalFileName());
                    break;
                case "answer":
                    handler.AfterUploadEvent += e => e.SetResponseCustomValue("from the site");
                    break;
                case "restart":
                    handler.BeforeResumeUploadEvent += e => e.SetResumeFlag(false);
                    break;
                case "refusedownload":
                    handler.BeforeDownloadEvent += e => e.SetCustomError(new CustomError("902", "download refused by the site"));
                    break;
                case "afterdownload":
                    handler.AfterDownloadEvent += e => e.SetCustomError(new CustomError("903", "seen " + e.GetDownloadFileName()[0]));
                    break;
                case "stream":
                    byte[] data = System.Text.Encoding.ASCII.GetBytes("bytes from the site");
                    handler.ExecuteDownloadEvent += e =>
                    {
                        e.SetDownloadFileStream(new System.IO.Stream[] { new System.IO.MemoryStream(data) });
                        e.SetDownloadFileStreamLength(new long[] { data.Length });
                    };
                    break;
                case "noexe":
                    handler.settingVo.SetDownloadCheckFileExtension(0, new string[] { "exe" });
                    handler.settingVo.SetUploadCheckFileExtension(0, new string[] { "exe" });
                    break;
                case "noexternal":
                    handler.settingVo.SetUseExternalDownload(false);
                    break;
                case "allowed":
                    handler.settingVo.SetAllowUploadDirectoryPath(new string[] { context.Server.MapPath("~/uploads/allowed") });
                    handler.settingVo.SetAllowDownloadDirectoryPath(new string[] { context.Server.MapPath("~/uploads/allowed") });
                    break;
                case "streams":
                    handler.BeforeDownloadEvent += e => e.SetDownloadFileStream(new System.IO.Stream[] { new System.IO.MemoryStream(new byte[] { 49 }), new System.IO.MemoryStream(new byte[] { 50 }) });
                    break;
                case "cloud":
                    handler.BeforeUploadEvent += e =>
                    {
                        e.SetPresignedUrl("https://storage.test/" + e.GetObjectKey() + "?put");
                        e.SetTempAccessKeyId("temp-id");
                        e.SetTempSecretKey("temp-secret");
                        e.SetSessionToken("temp-token");
                        e.SetObjectKeyTitleOnly(e.GetObjectKeyTitleOnly() + "-site");
                    };
                    handler.AfterUploadEvent += e => e.SetResponseCustomValue(e.GetStatus() + "|" + e.GetFailMessage() + "|" + e.GetObjectKey());
                    handler.BeforeDownloadEvent += e => e.SetPresignedUrl("https://storage.test/" + e.GetObjectKey() + "?get");
                    handler.AfterDownloadEvent += e => System.IO.File.WriteAllText(context.Server.MapPath("~/uploads/cloud-" + e.GetObjectKey() + ".txt"), e.GetStatus() + "|" + e.GetFailMessage());
                    break;
                case "sitekeys":
                    System.Collections.Hashtable cloud = new System.Collections.Hashtable();
                    cloud["CloudAccessKeyId"] = "site-id";
                    cloud["CloudSecretKey"] = "site-secret";
                    cloud["CloudSessionToken"] = "site-token";
                    handler.settingVo.SetCloudInfo(cloud);
                    handler.BeforeUploadEvent += e => e.SetCustomValue("no temporary keys");
                    break;
                case "custom":
                    handler.CustomRequestEvent += e => e.GetContext().Response.Write("custom reply to " + e.GetContext().Request["who"]);
                    break;
                case "log":
                case "quietlog":
                    handler.settingVo.SetDebugMode(true, "C", context.Server.MapPath("~/logs"));
                    if (t == "quietlog")
                    {
                        handler.LoggerEvent += e => e.SetLogWriteFlag(false);
                    }
                    break;
                case "api":
                    handler.settingVo.SetDebugMode(true, "C", context.Server.MapPath("~/logs"));
                    handler.InitParameter(context);
                    handler.LogAdd("INFO", "note " + context.Request["note"]);
                    context.Response.Write(string.Join("|", handler.GetParameterValue("k21")) + "\n" + string.Join("|", handler.GetCustomValue()) + "\n" + handler.GetRequestMode() + "\n" + handler.GetCustomErrorMessage("905", "from the api"));
                    return;
            }
            handler.Process(context);
        }
    }

    public bool IsReusable { get { return false; } }
}
