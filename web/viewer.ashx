<%@ WebHandler Language="C#" Class="Viewer" %>
using System.Web;
using Com.Obtarix.KUpload;

public class Viewer : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        using (SELRITIXHandler handler = new SELRITIXHandler())
        {
            handler.Viewer(context);
        }
    }

    public bool IsReusable { get { return false; } }
}
