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
            }
            handler.Process(context);
        }
    }

    public bool IsReusable { get { return false; } }
}
