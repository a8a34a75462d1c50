// Stand-in for the servers that can't be had here: the HttpListener on 127.0.0.1 and the dispatch by path prefix.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace StandInServers
{
	public interface IRequestHandler
	{
		void Handle(HttpListenerContext context);
	}

	public class StandInServer
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly List<KeyValuePair<string, IRequestHandler>> routes = new List<KeyValuePair<string, IRequestHandler>>();
		private Thread thread;

		public string BaseUrl { get; private set; }

		public StandInServer(int port)
		{
			BaseUrl = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(BaseUrl);
		}

		public void Handle(IRequestHandler handler, params string[] pathPrefixes)
		{
			foreach (var prefix in pathPrefixes)
				routes.Add(new KeyValuePair<string, IRequestHandler>(prefix, handler));
		}

		public void Start()
		{
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true };
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
			}
		}

		private void Dispatch(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			Console.WriteLine(context.Request.HttpMethod + " " + path);
			try
			{
				foreach (var route in routes)
				{
					if (path.StartsWith(route.Key, StringComparison.OrdinalIgnoreCase))
					{
						route.Value.Handle(context);
						return;
					}
				}
				Reply(context, 404, "text/plain", System.Text.Encoding.UTF8.GetBytes("not found"));
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				try { Reply(context, 500, "text/plain", System.Text.Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
			}
		}

		public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
