// Stands in for the update and content servers: a small HTTPS server on 127.0.0.1 that serves the
// files of one folder (the update manifest and the update file), and the content bundles that the
// content catalog names. Each bundle is built on start, as the engine stand-in reads a bundle: a
// zip whose entries are named by asset path, here each a blank placeholder image; it is served
// under its own SHA-256, as the catalog names it.
//
//   dotnet run --project stubs/WebServer -- [--port 19443] [FOLDER]
//
// FOLDER defaults to site/ beside this file. The certificate, for 127.0.0.1, is cert.pem with
// key.pem beside this file; the catalog is src/Resources/RemoteContent/catalog.json (both copied
// beside the built program). Only GET is answered: 200 with the file, or 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class WebServer
{
	/// <summary>
	/// A 64×64 transparent PNG, the size of the engine stand-in's placeholder.
	/// </summary>
	private static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAJ0lEQVR42u3BAQ0AAADCoPdPbQ43oAAAAAAAAAAAAAAAAAAAAIB3A0BAAAGveg7oAAAAAElFTkSuQmCC");

	private static readonly object consoleLock = new object();

	private static int Main(string[] args)
	{
		int port = 19443;
		string folder = Path.Combine(AppContext.BaseDirectory, "site");
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--port" && i + 1 < args.Length)
			{
				port = int.Parse(args[++i]);
			}
			else
			{
				folder = args[i];
			}
		}
		Start(port, folder);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	/// <summary>
	/// Listens on 127.0.0.1:port and serves in the background.
	/// </summary>
	public static TcpListener Start(int port, string folder)
	{
		Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
		{
			files["/" + Path.GetRelativePath(folder, f).Replace('\\', '/')] = File.ReadAllBytes(f);
		}
		using (JsonDocument catalog = JsonDocument.Parse(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "catalog.json"))))
		{
			foreach (JsonElement group in catalog.RootElement.GetProperty("groups").EnumerateArray())
			{
				byte[] bundle = Bundle(group);
				string name = Convert.ToHexStringLower(SHA256.HashData(bundle)) + ".bundle";
				files["/" + name] = bundle;
				Log("bundle " + group.GetProperty("id").GetString() + ": " + name + " " + bundle.Length + " bytes");
			}
		}
		X509Certificate2 pem = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "cert.pem"), Path.Combine(AppContext.BaseDirectory, "key.pem"));
		X509Certificate2 cert = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Log("https://127.0.0.1:" + port + "/ serving " + files.Count + " files");
		new Thread(() =>
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client, cert, files)) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	/// <summary>
	/// The group's textures as "PATH.png" and its streams as "streams/PATH", each a blank image,
	/// stored uncompressed with a fixed time, so the same catalog always gives the same bytes.
	/// </summary>
	private static byte[] Bundle(JsonElement group)
	{
		MemoryStream o = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(o, ZipArchiveMode.Create, true))
		{
			foreach (JsonElement t in group.GetProperty("textures").EnumerateArray())
			{
				Entry(zip, t.GetString() + ".png");
			}
			foreach (JsonElement s in group.GetProperty("streams").EnumerateArray())
			{
				Entry(zip, "streams/" + s.GetString());
			}
		}
		return o.ToArray();
	}

	private static void Entry(ZipArchive zip, string name)
	{
		ZipArchiveEntry e = zip.CreateEntry(name, CompressionLevel.NoCompression);
		e.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
		using (Stream s = e.Open())
		{
			s.Write(Blank, 0, Blank.Length);
		}
	}

	private static void Serve(TcpClient client, X509Certificate2 cert, Dictionary<string, byte[]> files)
	{
		try
		{
			using (client)
			using (SslStream ssl = new SslStream(client.GetStream()))
			{
				ssl.AuthenticateAsServer(cert);
				StreamReader reader = new StreamReader(ssl, Encoding.ASCII);
				string[] request = (reader.ReadLine() ?? "").Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine()))
				{
				}
				string path = request.Length > 1 ? Uri.UnescapeDataString(request[1].Split('?')[0]) : "";
				byte[] body = request[0] == "GET" && files.TryGetValue(path, out byte[] b) ? b : null;
				string status = body != null ? "200 OK" : "404 Not Found";
				body = body ?? Encoding.ASCII.GetBytes("not found");
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
				ssl.Write(head, 0, head.Length);
				ssl.Write(body, 0, body.Length);
				Log(request[0] + " " + path + " " + status);
			}
		}
		catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException)
		{
			Log("connection ended: " + e.Message);
		}
	}

	private static void Log(string line)
	{
		lock (consoleLock)
		{
			Console.WriteLine(line);
		}
	}
}
