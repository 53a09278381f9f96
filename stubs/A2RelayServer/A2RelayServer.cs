// Stand-in for the A2 Relay server, which can't be had here. It answers the SOAP call LogDownload
// that PririVio.A2RelayService.DownloadLog makes on http://127.0.0.1:PORT/ and appends each call
// to LOGFILE as a line "practiceCode,fileSize,description".
// Usage: mono A2RelayServer.exe PORT LOGFILE
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace A2RelayServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			XNamespace ns = "http://evmeria-medical.com/services";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				XElement call = XDocument.Load(context.Request.InputStream).Root.Element(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/")).Element(ns + "LogDownload");
				if (call == null)
				{
					context.Response.StatusCode = 400;
				}
				else
				{
					File.AppendAllText(args[1], string.Format("{0},{1},{2}{3}", (string) call.Element(ns + "practiceCode"),
						(string) call.Element(ns + "fileSize"), (string) call.Element(ns + "description"), Environment.NewLine));
					byte[] reply = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
						"<soap:Body><LogDownloadResponse xmlns=\"http://evmeria-medical.com/services\" /></soap:Body></soap:Envelope>");
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.OutputStream.Write(reply, 0, reply.Length);
				}
				context.Response.Close();
			}
		}
	}
}
