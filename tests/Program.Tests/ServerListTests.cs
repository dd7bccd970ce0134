/*
 * Checks that ServerList.TryParse reads a whole server list text or rejects it entirely, returning
 * a null list.
 */
using Xunit;

public class ServerListTests
{
	[Fact]
	public void AcceptsEntriesWithAndWithoutPriority()
	{
		// A leading byte order mark and CRLF line breaks are accepted. The priority field is
		// optional and defaults to 0.
		Assert.True(ServerList.TryParse("\ufeffMáy 1:127.0.0.1:19150\r\nMáy 2:localhost:19151:3", out ServerList list));
		Assert.Equal(new[] { "Máy 1", "Máy 2" }, list.Names);
		Assert.Equal(new short[] { 19150, 19151 }, list.Ports);
		Assert.Equal(new sbyte[] { 0, 3 }, list.Priorities);
	}

	[Theory]
	[InlineData("")]
	[InlineData("a:127.0.0.1")]
	[InlineData("a:127.0.0.1:0")]
	[InlineData("a:127.0.0.1:99999")]
	[InlineData("a:bad host:1")]
	[InlineData("ok:127.0.0.1:1,:127.0.0.1:1")]
	[InlineData("a:127.0.0.1:1:x")]
	public void RefusesTheWholeListOnOneBadEntry(string raw)
	{
		// A missing, zero, too large or non-numeric field, a bad host, or an empty name in any
		// comma-separated entry rejects the whole list.
		Assert.False(ServerList.TryParse(raw, out ServerList list));
		Assert.Null(list);
	}
}
