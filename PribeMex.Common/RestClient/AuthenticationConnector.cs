/*
 * Exchanges a username and password for a token over the base connector's shared HTTP client, and
 * keeps login state in the Windows registry. GetToken gets the token, and HasDbPermission then
 * sends it as a bearer header to ask whether a database may be opened. The static Get/Set pairs
 * store token, username and region under one current-user subkey, encrypting each value with
 * DataEncryption on write and decrypting it on read. Every HTTP call blocks on its task.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using Prisalix.Services.Rest;
using Microsoft.Win32;
using Newtonsoft.Json;
using PribeMex.Common.Helpers;
using PribeMex.Lib.Dto;

namespace PribeMex.Common.RestClient;

public class AuthenticationConnector : Http2ClientConnector
{
    /// <summary>
    /// Subkey under HKEY_CURRENT_USER that holds the three stored values; reads and writes both use
    /// the 64-bit registry view.
    /// </summary>
    private const string RegistrySubKey = "SOFTWARE\\DeepSpace";
    private const string RegistryTokenKey = "Token";
    private const string RegistryUsernameKey = "Username";
    private const string RegistryRegionKey = "SelectedRegion";

    public AuthenticationConnector(string siteUrl) : base(siteUrl) { }

    public string? GetToken(string userName, string password)
    {
        var jsonPayload = new User { Username = userName, Password = password };
        var json = JsonConvert.SerializeObject(jsonPayload);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        var response = Client.PostAsync("api/tokens/authenticate", data).Result;
        var result = response.Content.ReadAsStringAsync().Result;
        // A 400 is allowed through so its body can be parsed as a denial message; any other
        // non-success status throws AuthenticationException.
        if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.BadRequest)
        {
            throw new AuthenticationException("Unable to authenticate with the server successfully");
        }
        try
        {
            // try to read the result as a token, if that doesn't work then the message
            // string returned by the application is a result of the login being denied
            return JsonConvert.DeserializeObject<string>(result);
        }
        catch (JsonReaderException)
        {
            // A body that is not a JSON string is read as an object, and its message property
            // becomes the LoginException text.
            string message = JsonConvert.DeserializeObject<dynamic>(result).message;
            throw new LoginException(message);
        }
    }

    public bool HasDbPermission(int dbId, string token)
    {
        // The header goes on the shared client, so it stays on every later request made through
        // this connector.
        Client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", token);
        var response = Client.GetAsync($"api/tokens/{dbId}/init").Result;
        if (response.IsSuccessStatusCode)
        {
            var result = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<bool>(result);
        }
        // A 401 throws so the caller can ask for a new login; any other failing status returns
        // false.
        if(response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new Exception("Unauthorized, token may have expired, please login to renew it");
        }
        return false;
    }

    public static string? GetStoredToken()
    {
        return GetRegistryValue(RegistryTokenKey);
    }

    internal static void SetStoredToken(string token)
    {
        SetRegistryValue(RegistryTokenKey, token);
    }

    internal static string? GetStoredUsername()
    {
        return GetRegistryValue(RegistryUsernameKey);
    }

    internal static void SetStoredUsername(string name)
    {
        SetRegistryValue(RegistryUsernameKey, name);
    }

    public static string? GetStoredRegion()
    {
        return GetRegistryValue(RegistryRegionKey);
    }

    internal static void SetStoredRegion(string region)
    {
        SetRegistryValue(RegistryRegionKey, region);
    }

    private static string? GetRegistryValue(string name)
    {
        string? value64 =
            RegistryKey
                .OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                .OpenSubKey(RegistrySubKey)?.GetValue(name)?.ToString();
        // Null when the subkey or the value is absent.
        return value64 != null ? DataEncryption.DecryptString(value64) : null;
    }

    private static void SetRegistryValue(string name, string value)
    {
        var baseKey =
            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

        // Opens the subkey writable, or creates it on the first save.
        var deepSpaceRegistryKey =
            baseKey.OpenSubKey(RegistrySubKey, true) ??
            baseKey.CreateSubKey(RegistrySubKey, true);

        deepSpaceRegistryKey?.SetValue(name, DataEncryption.EncryptString(value));
    }
}
