// Stands in for the game server: a plain console program on 127.0.0.1 that knows nothing of the
// game. It speaks the client's framing (AppState): one sbyte kind, a 4-byte big-endian payload
// length, the payload. It prints every message a client sends (kind and payload in hex) and
// answers from the script only.
//
//   dotnet run --project stubs/GameServer -- --port 19150 SCRIPT
//
// SCRIPT, one rule a line ('#' starts a comment):
//   on KIND send KIND FIELDS...     sent when a message of kind KIND arrives
//   on KIND/HEX send KIND FIELDS... sent when its payload also begins with the bytes HEX
//                                   (e.g. on -98/0B: kind -98, first payload byte 11)
//   on connect send KIND FIELDS...  sent when a client connects
// Every rule that matches sends, in the order of the lines. FIELDS, big-endian:
//   b:N sbyte   B:N byte   s:N short   i:N int   l:N long   z:0|1 bool
//   u:TEXT  a string as ByteReader.ReadText reads it: 2-byte length, then UTF-8
//   f:PATH  the raw bytes of a file
// A field with spaces is quoted: u:"hai từ" or "u:hai từ".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal static class Program
{
	private static readonly List<KeyValuePair<string, byte[]>> rules = new List<KeyValuePair<string, byte[]>>();

	private static readonly object consoleLock = new object();

	private static int Main(string[] args)
	{
		int port = 19150;
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--port" && i + 1 < args.Length)
			{
				port = int.Parse(args[++i]);
			}
			else
			{
				script = args[i];
			}
		}
		try
		{
			if (script != null)
			{
				Load(script);
			}
		}
		catch (Exception ex)
		{
			Console.Error.WriteLine("script: " + ex.Message);
			return 2;
		}
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Log("listening on 127.0.0.1:" + port + ", " + rules.Count + " rules");
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	private static void Load(string path)
	{
		int n = 0;
		foreach (string raw in File.ReadAllLines(path))
		{
			n++;
			List<string> t = Split(raw);
			if (t.Count == 0)
			{
				continue;
			}
			if (t.Count < 4 || t[0] != "on" || t[2] != "send")
			{
				throw new FormatException("line " + n + ": expected 'on KIND send KIND FIELDS...'");
			}
			MemoryStream body = new MemoryStream();
			for (int i = 4; i < t.Count; i++)
			{
				Field(body, t[i], n);
			}
			int slash = t[1].IndexOf('/');
			string on = t[1] == "connect" ? "connect" : slash < 0 ? sbyte.Parse(t[1]).ToString() : sbyte.Parse(t[1].Substring(0, slash)) + "/" + Convert.ToHexString(Convert.FromHexString(t[1].Substring(slash + 1)));
			rules.Add(new KeyValuePair<string, byte[]>(on, Frame(sbyte.Parse(t[3]), body.ToArray())));
		}
	}

	private static List<string> Split(string line)
	{
		List<string> tokens = new List<string>();
		StringBuilder sb = new StringBuilder();
		bool quoted = false, any = false;
		foreach (char c in line)
		{
			if (c == '"')
			{
				quoted = !quoted;
				any = true;
			}
			else if (c == '#' && !quoted)
			{
				break;
			}
			else if (char.IsWhiteSpace(c) && !quoted)
			{
				if (any)
				{
					tokens.Add(sb.ToString());
				}
				sb.Clear();
				any = false;
			}
			else
			{
				sb.Append(c);
				any = true;
			}
		}
		if (any)
		{
			tokens.Add(sb.ToString());
		}
		return tokens;
	}

	private static void Field(MemoryStream o, string f, int line)
	{
		int colon = f.IndexOf(':');
		string v = colon < 0 ? null : f.Substring(colon + 1);
		switch (colon == 1 ? f[0] : ' ')
		{
		case 'b':
			o.WriteByte((byte)sbyte.Parse(v));
			break;
		case 'B':
			o.WriteByte(byte.Parse(v));
			break;
		case 's':
			Write(o, short.Parse(v), 2);
			break;
		case 'i':
			Write(o, int.Parse(v), 4);
			break;
		case 'l':
			Write(o, long.Parse(v), 8);
			break;
		case 'z':
			o.WriteByte(v == "1" ? (byte)1 : v == "0" ? (byte)0 : throw new FormatException("line " + line + ": z:0 or z:1"));
			break;
		case 'u':
			byte[] s = Encoding.UTF8.GetBytes(v);
			Write(o, s.Length, 2);
			o.Write(s, 0, s.Length);
			break;
		case 'f':
			byte[] d = File.ReadAllBytes(v);
			o.Write(d, 0, d.Length);
			break;
		default:
			throw new FormatException("line " + line + ": unknown field '" + f + "'");
		}
	}

	private static void Write(MemoryStream o, long value, int size)
	{
		for (int i = size - 1; i >= 0; i--)
		{
			o.WriteByte((byte)(value >> (i * 8)));
		}
	}

	private static byte[] Frame(sbyte kind, byte[] payload)
	{
		MemoryStream o = new MemoryStream();
		o.WriteByte((byte)kind);
		Write(o, payload.Length, 4);
		o.Write(payload, 0, payload.Length);
		return o.ToArray();
	}

	private static void Serve(TcpClient client)
	{
		string who = client.Client.RemoteEndPoint.ToString();
		Log(who + " connected");
		try
		{
			using (client)
			{
				NetworkStream s = client.GetStream();
				Answer(s, "connect", new byte[0], who);
				byte[] head = new byte[5];
				while (ReadFully(s, head))
				{
					byte[] payload = new byte[head[1] << 24 | head[2] << 16 | head[3] << 8 | head[4]];
					if (!ReadFully(s, payload))
					{
						break;
					}
					sbyte kind = (sbyte)head[0];
					Log(who + " recv " + kind + " [" + payload.Length + "] " + Hex(payload, 0));
					Answer(s, kind.ToString(), payload, who);
				}
			}
		}
		catch (IOException)
		{
		}
		Log(who + " disconnected");
	}

	/// <summary>
	/// A rule "KIND" matches every message of the kind; "KIND/HEX" those whose payload begins with HEX.
	/// </summary>
	private static void Answer(NetworkStream s, string on, byte[] payload, string who)
	{
		string full = on + "/" + Convert.ToHexString(payload);
		foreach (KeyValuePair<string, byte[]> r in rules)
		{
			if (r.Key == on || r.Key.Contains('/') && full.StartsWith(r.Key, StringComparison.Ordinal))
			{
				s.Write(r.Value, 0, r.Value.Length);
				Log(who + " send " + (sbyte)r.Value[0] + " [" + (r.Value.Length - 5) + "] " + Hex(r.Value, 5));
			}
		}
	}

	private static string Hex(byte[] b, int start)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = start; i < b.Length; i++)
		{
			sb.Append(i > start ? " " : "").Append(b[i].ToString("X2"));
		}
		return sb.ToString();
	}

	private static bool ReadFully(NetworkStream s, byte[] b)
	{
		for (int n = 0; n < b.Length; )
		{
			int r = s.Read(b, n, b.Length - n);
			if (r <= 0)
			{
				return false;
			}
			n += r;
		}
		return true;
	}

	private static void Log(string line)
	{
		lock (consoleLock)
		{
			Console.WriteLine(line);
		}
	}
}
