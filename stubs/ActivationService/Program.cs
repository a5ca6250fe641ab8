// Stand-in for the activation web service (DorleMexSupportFuncs.asmx), which can't be had here.
// It answers the two SOAP 1.1 calls FileSureCloudSupport.RegisterInstallHelper makes, keeping the
// organisations in memory: mono ActivationService.exe <port>, listening on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace ActivationService
{
    class Program
    {
        const string ServiceNamespace = "http://tempuri.org/";

        // Organisation ID and registration text, by email and password hash.
        static readonly Dictionary<string, string[]> s_orgs = new Dictionary<string, string[]>();

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", int.Parse(args[0])));
            listener.Start();
            Console.WriteLine("Activation service stand-in listening on port {0}", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context)
        {
            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("a", ServiceNamespace);
            XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
            string key = call.SelectSingleNode("a:email", ns).InnerText + "\n" + call.SelectSingleNode("a:passwordHash", ns).InnerText;

            string result;
            switch (call.LocalName)
            {
                case "GetOrgDetails":
                    string[] org;
                    s_orgs.TryGetValue(key, out org);
                    result = "<OrgID>" + SecurityElement.Escape(org == null ? "" : org[0]) + "</OrgID>";
                    break;
                case "SetOrgDetailsWithReg":
                    s_orgs[key] = new string[] { call.SelectSingleNode("a:orgID", ns).InnerText, call.SelectSingleNode("a:regFile", ns).InnerText };
                    result = "<Success>true</Success>";
                    break;
                default:
                    throw new InvalidOperationException("Unknown call " + call.LocalName);
            }

            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                string.Format("<{0}Response xmlns=\"{1}\"><{0}Result>{2}</{0}Result></{0}Response>", call.LocalName, ServiceNamespace, result) +
                "</soap:Body></soap:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
