/*
 * Gets a Google ID token through the system browser using the OAuth authorization-code flow with
 * PKCE and a loopback redirect. GetGoogleIdTokenAsync creates a code verifier, its challenge and a
 * state value, then starts an HttpListener on a free localhost port and opens the consent page.
 * WaitForAuthorizationCodeAsync takes the redirect, checks its state and answers the browser tab.
 * ExchangeCodeForIdTokenAsync then posts the code and verifier to the token endpoint. The listener
 * is stopped in a finally block, whether the attempt succeeds, fails or times out.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Zentevio.Core.Abstractions;
using Zentevio.Data.Firebase.Config;

namespace Zentevio.App.Auth;

public sealed class SystemBrowserGoogleAuthBroker : IGoogleAuthBroker
{
    private const string Scope = "openid email profile";

    private readonly FirebaseOptions _options;
    private readonly HttpClient _http;

    public SystemBrowserGoogleAuthBroker(FirebaseOptions options, HttpClient http)
    {
        _options = options;
        _http = http;
    }

    public async Task<string?> GetGoogleIdTokenAsync()
    {
        // 32 random bytes give 44 Base64 characters with one '=' pad, so after trimming the
        // verifier is 43 characters long.
        var codeVerifier = Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
        // S256 challenge: the Base64url SHA-256 hash of the verifier's ASCII bytes. The server
        // checks it against the verifier sent later during the token exchange.
        var codeChallenge = Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
        // 16 bytes encode to 22 characters. The redirect must echo this value back, which ties it
        // to this attempt.
        var state = Base64UrlEncode(RandomNumberGenerator.GetBytes(16));
        var port = GetFreeLoopbackPort();
        // The same string is sent to the consent page and to the token exchange, and the two must
        // match exactly.
        var redirectUri = $"http://localhost:{port}/";

        using var listener = new HttpListener();
        // HttpListener prefixes must end in '/', which is why the redirect URI has a trailing
        // slash.
        listener.Prefixes.Add(redirectUri);
        listener.Start();

        try
        {
            var authUri =
                $"https://accounts.google.com/o/oauth2/v2/auth?client_id={Uri.EscapeDataString(_options.GoogleOAuthClientId)}&redirect_uri={Uri.EscapeDataString(redirectUri)}&response_type=code&scope={Uri.EscapeDataString(Scope)}&code_challenge={codeChallenge}&code_challenge_method=S256&state={state}";
            // UseShellExecute opens the URL in the default browser instead of treating it as a
            // program to run.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(authUri) { UseShellExecute = true });

            // A timeout or failed login throws out of this method, and the finally block still
            // releases the port.
            var code = await WaitForAuthorizationCodeAsync(listener, state);
            return await ExchangeCodeForIdTokenAsync(code, codeVerifier, redirectUri);
        }
        finally
        {
            listener.Stop();
        }
    }

    private static async Task<string> WaitForAuthorizationCodeAsync(
        HttpListener listener,
        string expectedState)
    {
        // Only the first request to the listener is handled. Any other hit ends the attempt. A tab
        // closed without signing in sends nothing, so the wait ends after five minutes.
        var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromMinutes(5));
        var query = context.Request.QueryString;
        var error = query["error"];
        var code = query["code"];
        var state = query["state"];

        // The state is checked only when Google sent no error, so a reported error keeps its own
        // code in the message.
        if (error is null && state != expectedState)
        {
            error = "state_mismatch";
        }

        var responseText = error is null
            ? "<html><body>Login gennemført - du kan lukke dette vindue og vende tilbage til Zentevio.</body></html>"
            : "<html><body>Login mislykkedes. Du kan lukke dette vindue og prøve igen i Zentevio.</body></html>";
        var responseBytes = Encoding.UTF8.GetBytes(responseText);
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.ContentLength64 = responseBytes.Length;
        await context.Response.OutputStream.WriteAsync(responseBytes);
        // Closing the stream sends the page before any exception is thrown, so the tab does not
        // hang.
        context.Response.OutputStream.Close();

        // A redirect that carries neither an error nor a code also fails.
        if (error is not null || code is null)
        {
            throw new InvalidOperationException($"Google-login mislykkedes: {error ?? "intet code-parameter modtaget"}.");
        }

        return code;
    }

    private async Task<string> ExchangeCodeForIdTokenAsync(string code, string codeVerifier, string redirectUri)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["code"] = code,
            ["client_id"] = _options.GoogleOAuthClientId,
            ["client_secret"] = _options.GoogleOAuthClientSecret,
            ["redirect_uri"] = redirectUri,
            ["grant_type"] = "authorization_code",
            ["code_verifier"] = codeVerifier
        });

        using var response = await _http.PostAsync("https://oauth2.googleapis.com/token", form);
        // The body is read before the status check so that a failure message can include Google's
        // reply.
        var json = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"Google token-exchange fejlede ({(int)response.StatusCode}): {json}");
        }

        using var document = JsonDocument.Parse(json);
        // GetProperty throws if id_token is absent. A JSON null value reaches the
        // InvalidOperationException instead.
        return document.RootElement.GetProperty("id_token").GetString()
            ?? throw new InvalidOperationException("Google token-svar manglede id_token.");
    }

    private static int GetFreeLoopbackPort()
    {
        // Port 0 lets the OS pick a free loopback port, which is read and then released for
        // HttpListener to bind.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string Base64UrlEncode(byte[] bytes)
    {
        // Base64url without padding: '+' becomes '-', '/' becomes '_', and trailing '=' is
        // removed.
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
