// Stand-in for the SOAP results receiver the game posts to: records each InsertMessage (tag and msgList strings) and answers true.
// Usage: T4AReceiver [--port N] [--out FILE]. Listens on 127.0.0.1 only and runs until killed.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace T4AReceiver
{
	public static class Program
	{
		private const string SOAP_NS = "http://www.w3.org/2003/05/soap-envelope";

		public static void Main(string[] args)
		{
			int port = 8731;
			string outFile = "received.txt";
			for(int i = 0; i + 1 < args.Length; i += 2)
			{
				if(args[i] == "--port")
					port = int.Parse(args[i+1]);
				else if(args[i] == "--out")
					outFile = args[i+1];
			}

			HttpListener listener = new HttpListener();
			string prefix = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("listening on " + prefix);
			Console.Out.Flush();

			while(true)
			{
				HttpListenerContext context = listener.GetContext();
				string body;
				using(StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();

				string line = null;
				string ns = "";
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(body);
					XmlElement message = (XmlElement)doc.GetElementsByTagName("InsertMessage", "*")[0];
					XmlElement tag = (XmlElement)message.GetElementsByTagName("tag", "*")[0];
					XmlElement msgList = (XmlElement)message.GetElementsByTagName("msgList", "*")[0];
					ns = message.NamespaceURI;
					line = tag.InnerText;
					foreach(XmlNode node in msgList.ChildNodes)
					{
						if(node is XmlElement && node.LocalName == "string")
							line += "\t" + node.InnerText;
					}
				}
				catch(Exception e)
				{
					line = null;
					Console.WriteLine("bad request: " + e.Message);
				}

				string reply;
				if(line != null)
				{
					File.AppendAllText(outFile, line + "\n");
					Console.WriteLine(line);
					context.Response.StatusCode = 200;
					reply = "<InsertMessageResponse xmlns=\"" + ns + "\"><InsertMessageResult>true</InsertMessageResult></InsertMessageResponse>";
				}
				else
				{
					context.Response.StatusCode = 400;
					reply = "<soap:Fault><soap:Code><soap:Value>soap:Sender</soap:Value></soap:Code>" +
						"<soap:Reason><soap:Text xml:lang=\"en\">Not an InsertMessage envelope</soap:Text></soap:Reason></soap:Fault>";
				}
				Console.Out.Flush();

				byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
					"<soap:Envelope xmlns:soap=\"" + SOAP_NS + "\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>\r\n");
				context.Response.ContentType = "application/soap+xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}
	}
}
