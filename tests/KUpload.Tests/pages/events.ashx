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
            switch (context.Request.QueryString["t"])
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
                    break;
            }
            handler.Process(context);
        }
    }

    public bool IsReusable { get { return false; } }
}
