// Stand-in for the platform's dsplaysource web service, for this project's tests and example only.
// It listens on 127.0.0.1 at the port given on the command line and answers the SOAP 1.1 call
// GetDbString(pwd, play_form_code) with the stored, encrypted sql_connString of the play_form row,
// read through the library's own CDBPlay_form.GetSql_connString (App.config points
// SqlConnectionString at the SQL Server stand-in's main database). Unknown pwd or code: an empty
// result.
using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using ClsDatabase;

namespace PlaySource
{
    class Program
    {
        static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace tempuri = "http://tempuri.org/";

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(soap + "Body").Element(tempuri + "GetDbString");
            string result = new CDBPlay_form().GetSql_connString((string)call.Element(tempuri + "pwd"), (string)call.Element(tempuri + "play_form_code"));
            XDocument answer = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(tempuri + "GetDbStringResponse", new XElement(tempuri + "GetDbStringResult", result)))));
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
