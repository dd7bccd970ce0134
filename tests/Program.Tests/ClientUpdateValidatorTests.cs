/*
 * Checks ClientUpdateValidator against a release built from a byte array, so that its size and
 * lowercase hex SHA-256 match that data. A release must be newer than the running code and use
 * HTTPS. An update is forced by the required flag or by a running code below the minimum. A
 * downloaded file passes only when both its size and its hash match.
 */
using System.IO;
using System.Security.Cryptography;
using Xunit;

public class ClientUpdateValidatorTests
{
	private static ClientUpdateRelease Release(byte[] data)
	{
		// versionCode 390 and minimumVersionCode 380 are the bounds the running codes below are
		// tested against.
		return new ClientUpdateRelease { enabled = true, versionCode = 390, minimumVersionCode = 380, version = "3.9.0", url = "https://updates.example/c.zip", size = data.Length, sha256 = System.Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant() };
	}

	[Fact]
	public void ReleaseMustBeNewerHttpsAndCarryAHash()
	{
		ClientUpdateRelease r = Release(new byte[] { 1, 2, 3 });
		Assert.True(ClientUpdateValidator.IsValidRelease(r, 389, false));
		Assert.False(ClientUpdateValidator.IsValidRelease(r, 390, false));
		r.sha256 = "zz";
		Assert.False(ClientUpdateValidator.IsValidRelease(r, 389, false));
		// The last flag lets through a release whose hash is invalid, but the plain-http URL below
		// is still refused.
		Assert.True(ClientUpdateValidator.IsValidRelease(r, 389, true));
		r.url = "http://updates.example/c.zip";
		Assert.False(ClientUpdateValidator.IsValidRelease(r, 389, true));
		Assert.False(ClientUpdateValidator.IsValidHttpsUrl("https://user:pw@updates.example/"));
	}

	[Fact]
	public void UpdateIsForcedWhenRequiredOrBelowMinimum()
	{
		ClientUpdateRelease r = Release(new byte[1]);
		// 389 is not below the minimum of 380, so no update is forced; 379 is below it.
		Assert.False(ClientUpdateValidator.RequiresUpdate(r, 389));
		Assert.True(ClientUpdateValidator.RequiresUpdate(r, 379));
		r.required = true;
		Assert.True(ClientUpdateValidator.RequiresUpdate(r, 389));
	}

	[Fact]
	public void DownloadIsCheckedBySizeAndHash()
	{
		byte[] data = { 9, 8, 7, 6 };
		ClientUpdateRelease r = Release(data);
		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, data);
		Assert.True(ClientUpdateValidator.VerifyDownload(path, r));
		File.WriteAllBytes(path, new byte[] { 9, 8, 7, 5 });
		Assert.False(ClientUpdateValidator.VerifyDownload(path, r));
		File.WriteAllBytes(path, new byte[] { 9, 8, 7 });
		// A file that is one byte short fails even before its hash matters.
		Assert.False(ClientUpdateValidator.VerifyDownload(path, r));
		File.Delete(path);
	}
}
