using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The socket session with the game server. Each message goes both ways as one sbyte kind, a
/// 4-byte big-endian payload length and the payload. A thread of its own reads the server's
/// messages into a queue; Update, called once a frame, reports the socket events to the
/// connection (Dismiss connected, Cancel connect failed, Confirm dropped) and hands it the queued
/// messages.
/// </summary>
public class AppState : IRequestSink
{
	private static AppState instance;

	/// <summary>True while the socket is connected.</summary>
	public static bool IsReady;

	/// <summary>Set at login when the server differs from the one of the previous login.</summary>
	public bool pvq;

	/// <summary>Set when the server asks for a reconnect: the new session resumes the match.</summary>
	public bool pvr;

	/// <summary>Set once logged in.</summary>
	public bool pvt;

	/// <summary>host:port of the server logged in to, the key of the per-server caches.</summary>
	public string pvu;

	private IConfirmable connection;

	private TcpClient client;

	private NetworkStream stream;

	private bool connecting;

	private readonly ObjectList received = new ObjectList();

	private readonly ObjectList waiting = new ObjectList();

	private readonly ConcurrentQueue<(TcpClient, int)> events = new ConcurrentQueue<(TcpClient, int)>();

	public static AppState GetInstance()
	{
		if (instance == null)
		{
			instance = new AppState();
		}
		return instance;
	}

	public void SetConnection(IConfirmable c)
	{
		this.connection = c;
	}

	public bool IsConnected()
	{
		return IsReady;
	}

	/// <summary>
	/// Starts connecting unless connected or connecting already; the result comes through Update.
	/// </summary>
	public void Connect(string host, int port)
	{
		if (IsReady || this.connecting)
		{
			return;
		}
		this.connecting = true;
		TcpClient c = new TcpClient();
		this.client = c;
		new Thread(() => this.Run(c, host, port)) { IsBackground = true }.Start();
	}

	private void Run(TcpClient c, string host, int port)
	{
		try
		{
			c.Connect(host, port);
		}
		catch (Exception)
		{
			this.Signal(c, 2);
			return;
		}
		this.Signal(c, 1);
		try
		{
			NetworkStream s = c.GetStream();
			byte[] head = new byte[5];
			while (true)
			{
				ReadFully(s, head);
				byte[] data = new byte[head[1] << 24 | head[2] << 16 | head[3] << 8 | head[4]];
				ReadFully(s, data);
				sbyte[] payload = SByteConversion.ToSBytes(data);
				if (this.client != c)
				{
					return;
				}
				ActionScheduler.Enqueue(new ColorBlock((sbyte)head[0], payload), this.received, this.connection, false);
			}
		}
		catch (Exception)
		{
			this.Signal(c, 3);
		}
	}

	private static void ReadFully(NetworkStream s, byte[] b)
	{
		for (int n = 0; n < b.Length; )
		{
			int r = s.Read(b, n, b.Length - n);
			if (r <= 0)
			{
				throw new System.IO.EndOfStreamException();
			}
			n += r;
		}
	}

	private void Signal(TcpClient c, int e)
	{
		this.events.Enqueue((c, e));
	}

	/// <summary>
	/// Runs on the game's frame: socket events first, then the messages the scheduler lets through.
	/// </summary>
	public void Update()
	{
		(TcpClient c, int e) ev;
		while (this.events.TryDequeue(out ev))
		{
			int e = ev.e;
			if (ev.c != this.client)
			{
				continue;
			}
			if (e == 1)
			{
				this.stream = this.client.GetStream();
				IsReady = true;
				this.connecting = false;
				this.connection.Dismiss();
				while (IsReady && this.waiting.GetCount() > 0)
				{
					ColorBlock m = (ColorBlock)this.waiting.GetAt(0);
					this.waiting.RemoveAt(0);
					this.SendMessage(m);
				}
			}
			else
			{
				this.nrf();
				if (e == 2)
				{
					this.connection.Cancel();
				}
				else
				{
					this.connection.Confirm();
				}
			}
		}
		if (this.connection != null)
		{
			ActionScheduler.ProcessQueue(this.received, this.connection);
		}
	}

	/// <summary>
	/// Sends at once when connected; while connecting the message waits for the connection;
	/// otherwise it is dropped.
	/// </summary>
	public void SendMessage(ColorBlock m)
	{
		if (!IsReady)
		{
			if (this.connecting)
			{
				this.waiting.Add(m);
			}
			return;
		}
		sbyte[] data = m.GetBytes() ?? new sbyte[0];
		byte[] b = new byte[5 + data.Length];
		b[0] = (byte)m.Kind;
		b[1] = (byte)(data.Length >> 24);
		b[2] = (byte)(data.Length >> 16);
		b[3] = (byte)(data.Length >> 8);
		b[4] = (byte)data.Length;
		Buffer.BlockCopy(data, 0, b, 5, data.Length);
		try
		{
			this.stream.Write(b, 0, b.Length);
		}
		catch (Exception)
		{
			this.Disconnect();
		}
	}

	/// <summary>
	/// Closes the socket and reports it dropped.
	/// </summary>
	public void Disconnect()
	{
		if (this.client == null)
		{
			return;
		}
		this.nrf();
		this.connection.Confirm();
	}

	/// <summary>
	/// Closes the socket without reporting it; messages waiting to be sent are dropped.
	/// </summary>
	public void nrf()
	{
		TcpClient c = this.client;
		this.client = null;
		this.stream = null;
		IsReady = false;
		this.connecting = false;
		this.waiting.ClearAll();
		if (c != null)
		{
			c.Close();
		}
	}

	/// <summary>
	/// Marks the next session as a reconnect that resumes the running match.
	/// </summary>
	public void nrk()
	{
		this.pvr = true;
	}

	/// <summary>
	/// Logged in: notes the server and whether it changed since the previous login.
	/// </summary>
	public void nqf()
	{
		string key = GameBootstrap2.ClientBuild + ":" + GameBootstrap2.ServerPort;
		this.pvq = this.pvu != null && this.pvu != key;
		this.pvu = key;
		this.pvt = true;
	}

	/// <summary>
	/// Back to the start: closes the socket and forgets the login and the match to resume.
	/// </summary>
	public void ResetSession()
	{
		this.nrf();
		this.pvt = false;
		this.pvr = false;
	}
}
