<%@ WebHandler Language="C#" Class="Handler" %>
using System.Web;
using Com.Obtarix.KUpload;

public class Handler : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        using (SELRITIXHandler handler = new SELRITIXHandler())
        {
            handler.settingVo.SetPhysicalPath(context.Server.MapPath("~/uploads"));
            handler.settingVo.SetDownloadRootPath(context.Server.MapPath("~/uploads"));
            handler.settingVo.SetConfigPhysicalPath(context.Server.MapPath("~/config"));
            handler.Process(context);
        }
    }

    public bool IsReusable { get { return false; } }
}
