// Stand-in for the local cloud agent, which can't be had here. It listens where
// FileSureCloudSupport.ForcePull posts, http://127.0.0.1:42005/, reads the JSON request
// {"String1": command} and answers Success true for the command "pull", false for any other.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:42005/");
            listener.Start();
            Console.WriteLine("Cloud agent stand-in listening on port 42005");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string command = null;
                try
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    {
                        command = (string)JObject.Parse(reader.ReadToEnd())["String1"];
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                JObject answer = new JObject();
                answer["String1"] = command;
                answer["Success"] = command == "pull";
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
