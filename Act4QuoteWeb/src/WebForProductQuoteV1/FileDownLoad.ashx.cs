/*
 * Sends a file named by session state to the browser as an attachment. ProcessRequest reads the
 * path from Session["pdfFile"] and the download name from Session["filename"]; QMailForm sets both
 * before it redirects here. PDF and EML names get a matching content type, and for EML a gzip copy
 * is first written beside the file by Compress. The response is always flushed and ended, so a
 * missing file gives an empty reply.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.IO;

namespace WebForProductQuoteV1
{
    public class FileDownLoad : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            String fileLocation = "";
            String fileName = "";
            // Both keys must be set; otherwise the path and name stay empty and the existence
            // check below fails.
            if (context.Session["pdfFile"] != null && context.Session["filename"] != null)
            {
                fileLocation = context.Session["pdfFile"].ToString();
                fileName = (String)context.Session["filename"];
            }

            HttpResponse Response = HttpContext.Current.Response;

            Response.ClearContent();
            Response.Clear();
            if (File.Exists(fileLocation) && !fileName.Equals(""))
            {
                // Matching is by substring on the lower-cased name, so "Quote.PDF" counts as PDF;
                // any other name keeps the default content type.
                if (fileName.ToLower().Contains(".pdf"))
                    Response.ContentType = "application/pdf";
                else if (fileName.ToLower().Contains(".eml"))
                {
                    Compress(new System.IO.FileInfo(fileLocation));
                    Response.ContentType = "message/rfc822";
                }
                
                // The name is quoted, so a name containing a semicolon or space stays whole.
                Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
                Response.TransmitFile(fileLocation);
            }
            Response.Flush();
            Response.End();
        }



        /// <summary>
        /// Writes fi's contents gzip-compressed to the same path plus ".gz" and leaves the original
        /// in place; hidden files and files already ending in ".gz" are skipped. The source is
        /// copied in 4096-byte chunks until Read returns 0.
        /// </summary>
        public static void Compress(FileInfo fi)
        {

            using (FileStream inFile = fi.OpenRead())
            {

                if ((System.IO.File.GetAttributes(fi.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden & fi.Extension != ".gz")
                {

                    using (FileStream outFile = System.IO.File.Create(fi.FullName + ".gz"))
                    {

                        using (GZipStream gzip = new GZipStream(outFile, CompressionMode.Compress))
                        {
                            byte[] b = new byte[4096];
                            int numRead; while ((numRead = inFile.Read(b, 0, b.Length)) != 0) { gzip.Write(b, 0, numRead); }
                        }
                    }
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
