using System;
using System.Collections.Generic;

/// <summary>
/// Parses a text list of servers into four index-aligned arrays of names, hosts, ports and
/// priorities. TryParse is all-or-nothing: any malformed entry returns false with a null list.
/// </summary>
public sealed class ServerList
{
	public readonly string[] Names;

	public readonly string[] Hosts;

	public readonly short[] Ports;

	public readonly sbyte[] Priorities;

	private ServerList(List<string> names, List<string> hosts, List<short> ports, List<sbyte> priorities)
	{
		Names = names.ToArray();
		Hosts = hosts.ToArray();
		Ports = ports.ToArray();
		Priorities = priorities.ToArray();
	}

	public static bool TryParse(string raw, out ServerList list)
	{
		list = null;
		if (string.IsNullOrWhiteSpace(raw) || raw.Length > 65536)
		{
			return false;
		}
		List<string> names = new List<string>();
		List<string> hosts = new List<string>();
		List<short> ports = new List<short>();
		List<sbyte> priorities = new List<sbyte>();
		// Entries split on line breaks and commas after a leading byte-order mark is dropped; each
		// is name:host:port or name:host:port:priority, e.g. main:host1:7000:2.
		string[] entries = raw.TrimStart('\ufeff').Split(new char[3] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string entry in entries)
		{
			string line = entry.Trim();
			if (line.Length == 0)
			{
				continue;
			}
			string[] parts = line.Split(':');
			if (parts.Length < 3 || parts.Length > 4)
			{
				return false;
			}
			string name = parts[0].Trim();
			string host = parts[1].Trim();
			sbyte priority = 0;
			// Names take 1 to 80 characters, ports 1 to 32767, priority defaults to 0, and a 129th
			// entry fails the whole parse.
			if (name.Length == 0 || name.Length > 80 || host.Length == 0 || Uri.CheckHostName(host) == UriHostNameType.Unknown || !short.TryParse(parts[2].Trim(), out var port) || port <= 0 || (parts.Length == 4 && !sbyte.TryParse(parts[3].Trim(), out priority)) || names.Count >= 128)
			{
				return false;
			}
			names.Add(name);
			hosts.Add(host);
			ports.Add(port);
			priorities.Add(priority);
		}
		if (names.Count == 0)
		{
			return false;
		}
		list = new ServerList(names, hosts, ports, priorities);
		return true;
	}
}
