/*
 * Reads, writes and installs a desktop sign-in token that exists in two forms. A downloaded
 * package is ASCII text: a fixed marker followed by unpadded base64url of a 16-byte nonce, a
 * 32-byte HMAC-SHA256 tag, and a body made by gzipping the token JSON and XORing it with an
 * HMAC-derived keystream. Parsing checks the tag before undoing the XOR and gzip. Installing
 * parses a package, drops the plain token and writes indented JSON whose token is protected with
 * Windows DPAPI for the current user; loading reverses that. Both paths check type and version and
 * rewrite two server URLs to a third.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

/// <summary>
/// The same record is the shape of the plain package payload and of the installed file; the
/// properties are init-only, so each variant is built with a `with` expression.
/// </summary>
public sealed record DesktopTokenFile
{
    /// <summary>
    /// Prefix that every package must start with; the ordinal comparison makes it case-sensitive.
    /// </summary>
    private const string PortablePackageMarker = "DTLDTK2.";
    /// <summary>
    /// Hashed with SHA-256 into the single key used for both the MAC and the keystream.
    /// </summary>
    private const string PortablePackageKeyLabel = "REPLACE_WITH_PACKAGE_KEY_LABEL";
    /// <summary>
    /// Together with the MAC length this fixes the layout: nonce at bytes 0..16, tag at 16..48,
    /// ciphertext from byte 48 on.
    /// </summary>
    private const int PortableNonceLength = 16;
    private const int PortableMacLength = 32;

    [JsonPropertyName("type")]
    public string Type { get; init; } = string.Empty;

    [JsonPropertyName("version")]
    public int Version { get; init; }

    [JsonPropertyName("server_url")]
    public string ServerUrl { get; init; } = string.Empty;

    [JsonPropertyName("api_path")]
    public string ApiPath { get; init; } = string.Empty;

    [JsonPropertyName("user_email")]
    public string UserEmail { get; init; } = string.Empty;

    [JsonPropertyName("token")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? Token { get; init; }

    [JsonPropertyName("encrypted_token")]
    public string EncryptedToken { get; init; } = string.Empty;

    public static DesktopTokenFile Parse(string tokenFileContent)
    {
        // Any non-ASCII character turns into '?', which then fails base64 decoding and surfaces as
        // the "invalid" error.
        return ParsePortablePackage(Encoding.ASCII.GetBytes(tokenFileContent));
    }

    public static byte[] CreatePortablePackage(string payloadJson)
    {
        var token = ParsePlainPayload(payloadJson);
        // Version is raised to at least 2 (1 becomes 2, 3 stays 3). JsonPropertyName overrides the
        // web naming policy, so the snake_case keys are kept.
        var portable = JsonSerializer.Serialize(
            token with { Version = Math.Max(2, token.Version) },
            new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var compressed = Compress(Encoding.UTF8.GetBytes(portable));
        // A fresh random nonce per package means the same payload yields different bytes each time
        // and never reuses a keystream.
        var nonce = RandomNumberGenerator.GetBytes(PortableNonceLength);
        var cipher = XorWithPackageStream(compressed, nonce);
        // The tag covers nonce then ciphertext, so it is checked before any decryption.
        var mac = ComputePortableMac(nonce, cipher);
        var decoded = new byte[nonce.Length + mac.Length + cipher.Length];
        Buffer.BlockCopy(nonce, 0, decoded, 0, nonce.Length);
        Buffer.BlockCopy(mac, 0, decoded, nonce.Length, mac.Length);
        Buffer.BlockCopy(cipher, 0, decoded, nonce.Length + mac.Length, cipher.Length);
        // The output is pure ASCII, so it can be pasted as text and read back through
        // InstallPackageContent.
        return Encoding.ASCII.GetBytes(PortablePackageMarker + Base64UrlEncode(decoded));
    }

    public static DesktopTokenFile ParsePortablePackage(byte[] packageBytes)
    {
        // Trim tolerates surrounding whitespace such as a trailing newline.
        var package = Encoding.ASCII.GetString(packageBytes).Trim();
        if (!package.StartsWith(PortablePackageMarker, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Downloaded desktop token is not obfuscated. Download a fresh privetix_token.privetix from your profile.");
        }

        var decoded = Base64UrlDecode(package[PortablePackageMarker.Length..]);
        // The decoded length must be strictly greater than 48, so a package with no body is
        // rejected here rather than failing later in gzip.
        if (decoded.Length <= PortableNonceLength + PortableMacLength)
        {
            throw new InvalidOperationException("Downloaded desktop token package is invalid. Download a fresh privetix_token.privetix from your profile.");
        }

        var nonce = decoded[..PortableNonceLength];
        var mac = decoded[PortableNonceLength..(PortableNonceLength + PortableMacLength)];
        var cipher = decoded[(PortableNonceLength + PortableMacLength)..];
        var expectedMac = ComputePortableMac(nonce, cipher);
        // FixedTimeEquals does not stop at the first differing byte; a mismatch means tampering or
        // a different key.
        if (!CryptographicOperations.FixedTimeEquals(mac, expectedMac))
        {
            throw new InvalidOperationException("Downloaded desktop token package failed validation. Download a fresh privetix_token.privetix from your profile.");
        }

        // XOR is its own inverse, so the same keystream function that encrypted also decrypts.
        var compressed = XorWithPackageStream(cipher, nonce);
        var json = Encoding.UTF8.GetString(Decompress(compressed));
        return ParsePlainPayload(json);
    }

    private static DesktopTokenFile ParsePlainPayload(string json)
    {
        // Web defaults make property-name matching case-insensitive when reading.
        var token = JsonSerializer.Deserialize<DesktopTokenFile>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException("Invalid PRIVETIX desktop token file.");
        // A payload must have the expected type (any case), a version of at least 1 and a
        // non-blank token.
        if (!string.Equals(token.Type, "privetix_desktop_token", StringComparison.OrdinalIgnoreCase)
            || token.Version < 1
            || string.IsNullOrWhiteSpace(token.Token))
        {
            throw new InvalidOperationException("Invalid PRIVETIX desktop token file.");
        }

        return NormalizeServerUrl(token);
    }

    public static DesktopTokenFile Load(string path)
    {
        return ParseInstalled(File.ReadAllText(path));
    }

    private static DesktopTokenFile ParseInstalled(string json)
    {
        // The installed form must carry no plain token, a version of at least 2 and a non-blank
        // encrypted token; each failure has its own message.
        var token = JsonSerializer.Deserialize<DesktopTokenFile>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException("Invalid PRIVETIX desktop token file.");
        if (!string.Equals(token.Type, "privetix_desktop_token", StringComparison.OrdinalIgnoreCase) || token.Version < 1)
        {
            throw new InvalidOperationException("Invalid PRIVETIX desktop token file.");
        }

        if (!string.IsNullOrWhiteSpace(token.Token))
        {
            throw new InvalidOperationException("Installed desktop token is not encrypted. Re-import privetix_token.privetix to create an encrypted token file.");
        }

        if (token.Version < 2 || string.IsNullOrWhiteSpace(token.EncryptedToken))
        {
            throw new InvalidOperationException("Installed desktop token is missing encrypted token data. Re-import privetix_token.privetix.");
        }

        // The decrypted token is restored only in the returned object, never written back to disk.
        return NormalizeServerUrl(token with { Token = DecryptToken(token.EncryptedToken) });
    }

    private static DesktopTokenFile NormalizeServerUrl(DesktopTokenFile token)
    {
        var serverUrl = (token.ServerUrl ?? string.Empty).Trim().TrimEnd('/');
        if (serverUrl.Equals("https://www.teltezo.example", StringComparison.OrdinalIgnoreCase)
            || serverUrl.Equals("https://teltezo.example", StringComparison.OrdinalIgnoreCase))
        {
            return token with { ServerUrl = "https://cloud.teltezo.example" };
        }

        return token;
    }

    /// <summary>
    /// Lives under the roaming application data folder.
    /// </summary>
    public static string DefaultInstallPath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PRIVETIX Fleet",
            "Desktop",
            "privetix_token.privetix");
    }

    private static string AppFolderInstallPath()
    {
        return Path.Combine(AppContext.BaseDirectory, "privetix_token.privetix");
    }

    public static string PreferredInstallPath()
    {
        return DefaultInstallPath();
    }

    /// <summary>
    /// Lookup order is the preferred path, then a legacy copy beside the executable, which is moved
    /// first. If neither exists, the default path is returned even though the file is absent.
    /// </summary>
    public static string InstalledPath()
    {
        var preferred = PreferredInstallPath();
        if (File.Exists(preferred))
        {
            return preferred;
        }

        var appFolder = AppFolderInstallPath();
        if (File.Exists(appFolder))
        {
            MigrateAppFolderToken(appFolder, preferred);
            return preferred;
        }

        return DefaultInstallPath();
    }

    private static void MigrateAppFolderToken(string appFolderPath, string destinationPath)
    {
        // The target directory is created before copying because File.Copy does not create it.
        var destinationDirectory = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrWhiteSpace(destinationDirectory))
        {
            Directory.CreateDirectory(destinationDirectory);
        }

        // If the destination already exists, nothing is copied and the app-folder file is still
        // deleted.
        if (!File.Exists(destinationPath))
        {
            File.Copy(appFolderPath, destinationPath, overwrite: false);
        }

        try
        {
            File.Delete(appFolderPath);
        }
        catch
        {
            // Best effort cleanup.
        }
    }

    public static string InstallFrom(string sourcePath, string? destinationPath = null)
    {
        return InstallPackageBytes(File.ReadAllBytes(sourcePath), destinationPath);
    }

    public static string InstallPackageContent(string packageContent, string? destinationPath = null)
    {
        // Null content becomes empty, which then fails the marker check with the "not in package
        // form" error.
        return InstallPackageBytes(Encoding.ASCII.GetBytes((packageContent ?? string.Empty).Trim()), destinationPath);
    }

    private static string InstallPackageBytes(byte[] packageBytes, string? destinationPath = null)
    {
        // The package is fully validated before any directory or file is touched, so a bad package
        // leaves disk state unchanged.
        var token = ParsePortablePackage(packageBytes);
        var destination = string.IsNullOrWhiteSpace(destinationPath) ? PreferredInstallPath() : destinationPath;
        var directory = Path.GetDirectoryName(destination);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Token is non-null here because ParsePlainPayload already rejected a blank token.
        var installed = token with
        {
            Version = Math.Max(2, token.Version),
            Token = null,
            EncryptedToken = EncryptToken(token.Token!),
        };
        // WriteAllText replaces any existing file at the destination.
        File.WriteAllText(destination, JsonSerializer.Serialize(installed, new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true }));
        return destination;
    }

    private static byte[] Compress(byte[] bytes)
    {
        using var output = new MemoryStream();
        // The inner using disposes the gzip stream before ToArray so its footer is flushed;
        // leaveOpen keeps the MemoryStream readable afterwards.
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal, leaveOpen: true))
        {
            gzip.Write(bytes, 0, bytes.Length);
        }

        return output.ToArray();
    }

    private static byte[] Decompress(byte[] bytes)
    {
        try
        {
            using var input = new MemoryStream(bytes);
            using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            gzip.CopyTo(output);
            return output.ToArray();
        }
        catch (InvalidDataException ex)
        {
            // Corrupt gzip data after a valid tag is reported with the same re-download advice as
            // other package errors.
            throw new InvalidOperationException("Downloaded desktop token package could not be opened. Download a fresh privetix_token.privetix from your profile.", ex);
        }
    }

    private static byte[] PackageKey()
    {
        // Gives a 32-byte key, recomputed on every call.
        return SHA256.HashData(Encoding.UTF8.GetBytes(PortablePackageKeyLabel));
    }

    private static byte[] ComputePortableMac(byte[] nonce, byte[] cipher)
    {
        using var hmac = new HMACSHA256(PackageKey());
        // Feeding the nonce and then the ciphertext hashes them as one concatenated message.
        hmac.TransformBlock(nonce, 0, nonce.Length, null, 0);
        hmac.TransformFinalBlock(cipher, 0, cipher.Length);
        return hmac.Hash ?? throw new InvalidOperationException("Desktop token package validation failed.");
    }

    /// <summary>
    /// Counter-mode keystream: block n is HMAC(key, nonce || n as big-endian uint32), 32 bytes
    /// each. For example, a 70-byte input uses counters 0, 1 and 2 and only the first 6 bytes of
    /// the third block.
    /// </summary>
    private static byte[] XorWithPackageStream(byte[] input, byte[] nonce)
    {
        var output = new byte[input.Length];
        using var hmac = new HMACSHA256(PackageKey());
        var offset = 0;
        uint counter = 0;
        while (offset < input.Length)
        {
            var counterBytes = new[]
            {
                (byte)((counter >> 24) & 0xff),
                (byte)((counter >> 16) & 0xff),
                (byte)((counter >> 8) & 0xff),
                (byte)(counter & 0xff),
            };
            var message = new byte[nonce.Length + counterBytes.Length];
            Buffer.BlockCopy(nonce, 0, message, 0, nonce.Length);
            Buffer.BlockCopy(counterBytes, 0, message, nonce.Length, counterBytes.Length);
            var keystream = hmac.ComputeHash(message);
            for (var i = 0; i < keystream.Length && offset < input.Length; i++, offset++)
            {
                output[offset] = (byte)(input[offset] ^ keystream[i]);
            }

            counter++;
        }

        return output;
    }

    private static string Base64UrlEncode(byte[] bytes)
    {
        // Standard base64 with padding removed and '+' and '/' mapped to '-' and '_'.
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static byte[] Base64UrlDecode(string value)
    {
        var padded = value.Replace('-', '+').Replace('_', '/');
        // Restores padding to a multiple of four. A length of 10 gives (4-2)%4 = 2 '='; a length
        // of 8 gives 0. A remainder of 1 gets three '=' and fails decoding below.
        padded = padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=');
        try
        {
            return Convert.FromBase64String(padded);
        }
        catch (FormatException ex)
        {
            throw new InvalidOperationException("Downloaded desktop token package is invalid. Download a fresh privetix_token.privetix from your profile.", ex);
        }
    }

    private static string EncryptToken(string token)
    {
        var plain = Encoding.UTF8.GetBytes(token);
        // CurrentUser scope with no extra entropy, so only the same Windows user account can
        // unprotect the value.
        var protectedBytes = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(protectedBytes);
    }

    private static string DecryptToken(string encryptedToken)
    {
        try
        {
            var protectedBytes = Convert.FromBase64String(encryptedToken);
            // Unprotecting under a different user or machine throws CryptographicException, which
            // is mapped to the re-import message.
            var plain = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
            var token = Encoding.UTF8.GetString(plain);
            if (string.IsNullOrWhiteSpace(token))
            {
                // This exception is not matched by the filter below, so it propagates with its own
                // message.
                throw new InvalidOperationException("Installed desktop token decrypted to an empty value.");
            }

            return token;
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            throw new InvalidOperationException("Installed desktop token could not be decrypted. Re-import privetix_token.privetix.", ex);
        }
    }
}

/// <summary>
/// Positional record for a downloaded update: path, file name, SHA-256 text and size in bytes.
/// </summary>
public sealed record DesktopDownloadedUpdate(
    string FilePath,
    string FileName,
    string Sha256,
    long FileSize);

/// <summary>
/// Positional record for a staged patch: package path and hash, staging directory, apply script
/// path and manifest.
/// </summary>
public sealed record DesktopStagedPatch(
    string PackagePath,
    string PackageSha256,
    string StageDirectory,
    string ApplyScriptPath,
    DesktopPatchManifest Manifest);
