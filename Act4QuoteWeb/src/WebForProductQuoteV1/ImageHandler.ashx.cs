/*
 * Streams the image whose path is held in Session["actSession"] back as PNG, decoding it with
 * System.Drawing and re-encoding it whatever its source format; when the key is absent or the file
 * does not exist, nothing is written.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using Act4QuoteWeb;

namespace WebForProductQuoteV1
{
    public class ImageHandler : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            String picLocation = "";
            if (context.Session["actSession"] != null)
            {
                picLocation = context.Session["actSession"].ToString();
            }

            if (!picLocation.Equals("") && System.IO.File.Exists(picLocation))
            {
                // Backslashes become the platform separator so a Windows-style stored path still
                // resolves; the using disposes the image, which releases the file.
                using (System.Drawing.Image originalBMP = System.Drawing.Image.FromFile(picLocation.Replace('\\', System.IO.Path.DirectorySeparatorChar)))
                {
                    context.Response.ContentType = "image/png";
                    originalBMP.Save(context.Response.OutputStream, ImageFormat.Png);
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
