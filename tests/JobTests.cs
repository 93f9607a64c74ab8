/*
 * Runs each job through Player.Run against a LicenseServer on a free loopback port, then checks
 * the requests it queued, the PlayerPrefs file and the scenes loaded. The constructor resets the
 * shared state, starts the server and points WEB_ORIGIN at it, so every script URL is sent there;
 * Dispose stops it. As the server refuses every request, the tests cover what each script sends
 * and how it reacts to a refusal or a network error. xUnit builds a new instance, and so a new
 * server, for each test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The prefs file, the loaded scenes and WEB_ORIGIN are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job run through the scripts as the example joins them, against the licence server stand-in.
/// </summary>
public class JobTests : IDisposable {

    const string Email = "_app/Scenes/Email";

    readonly LicenseServer server;

    public JobTests()
    {
        // Without the file, PlayerPrefs.GetString returns "" for every key until a test sets one;
        // loadedScenes is static and would otherwise keep the scenes of the test before.
        File.Delete("PlayerPrefs.json");
        SceneManager.loadedScenes.Clear();
        int port = FreePort();
        server = new LicenseServer("http://127.0.0.1:" + port + "/");
        server.Start();
        // UnityWebRequest swaps in this scheme, host and port and keeps the path and query, so
        // server.received holds paths such as "/v2/verify_token.php".
        Environment.SetEnvironmentVariable("WEB_ORIGIN", "http://127.0.0.1:" + port);
    }

    /// <summary>
    /// Closing the listener makes GetContext throw, which Serve catches to end its thread.
    /// </summary>
    public void Dispose() => server.Stop();

    static int FreePort()
    {
        // Port 0 lets the system choose a free port; stopping the listener right away leaves it
        // for LicenseServer or, in one test, for nothing at all.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void LaunchOnNewDeviceRegistersItAndRefusedStoresNothing()
    {
        Player.Run("License");
        // The request is already queued when Run returns, since StartCoroutine runs the routine to
        // its end and SendWebRequest blocks for the answer; Assert.Single also returns it.
        var (path, form) = Assert.Single(server.received);
        Assert.Equal("/v2/instance_registration.php", path);
        Assert.Equal("Evdalix UTM Builder", form["app_name"]);
        Assert.Equal("evdalix-utm-builder", form["app_permalink"]);
        Assert.Equal(Application.platform.ToString(), form["os"]);
        Assert.Equal("", PlayerPrefs.GetString("instance_uuid"));
        Assert.Empty(SceneManager.loadedScenes);
    }

    [Fact]
    public void LaunchWithDeviceAndNoUserLoadsEmailAndSendsNothing()
    {
        PlayerPrefs.SetString("instance_uuid", "device-1");
        // LoadScene recorded "_app/Scenes/Email", and Open creates the class named by the part
        // after the last slash, so Run ends in an Email component.
        Assert.IsType<Email>(Player.Run("License"));
        Assert.Equal(new[] { Email }, SceneManager.loadedScenes);
        Assert.Empty(server.received);
    }

    [Fact]
    public void LaunchWithDeviceAndUserChecksTokenAndRefusedLoadsEmail()
    {
        PlayerPrefs.SetString("instance_uuid", "device-1");
        PlayerPrefs.SetString("user_uuid", "user-1");
        PlayerPrefs.SetString("instance_token", "token-1");
        Player.Run("License");
        var (path, form) = Assert.Single(server.received);
        Assert.Equal("/v2/verify_token.php", path);
        Assert.Equal("evdalix-utm-builder", form["app_permalink"]);
        Assert.Equal("device-1", form["instance_uuid"]);
        Assert.Equal("token-1", form["instance_token"]);
        Assert.Equal(new[] { Email }, SceneManager.loadedScenes);
    }

    [Fact]
    public void UnreachableServerIsOnlyLogged()
    {
        // No listener holds this port, so the connection fails and SendWebRequest sets
        // isNetworkError instead of throwing.
        Environment.SetEnvironmentVariable("WEB_ORIGIN", "http://127.0.0.1:" + FreePort());
        Player.Run("License");
        Assert.Equal("", PlayerPrefs.GetString("instance_uuid"));
        // Unlike a refusal, a token check that can't reach the server does not send the user back to Email.
        PlayerPrefs.SetString("instance_uuid", "device-1");
        PlayerPrefs.SetString("user_uuid", "user-1");
        Player.Run("License");
        Assert.Empty(SceneManager.loadedScenes);
    }

    [Fact]
    public void EmailStepPostsTheEmailLowerCasedAndRefusedStays()
    {
        PlayerPrefs.SetString("instance_uuid", "device-1");
        Player.Run("Email", "txtEmail=Ann.Lee@Example.COM", "onGetOTPButtonPressed");
        var (path, form) = Assert.Single(server.received);
        Assert.Equal("/v2/generate_otp.php", path);
        Assert.Equal("device-1", form["instance_uuid"]);
        Assert.Equal("ann.lee@example.com", form["email"]);
        Assert.Empty(SceneManager.loadedScenes);
    }

    [Fact]
    public void CodeCheckPostsTheCodeAsTypedAndRefusedStoresNothing()
    {
        PlayerPrefs.SetString("instance_uuid", "device-1");
        // Act splits at the first '=', so the value keeps its leading space, as the assertion on "
        // 12 34" checks.
        Player.Run("OTP", "txtOTP= 12 34", "onVerifyOTPButtonPressed");
        var (path, form) = Assert.Single(server.received);
        Assert.Equal("/v2/verify_otp.php", path);
        Assert.Equal("device-1", form["instance_uuid"]);
        Assert.Equal(" 12 34", form["otp"]);
        Assert.Equal("", PlayerPrefs.GetString("user_uuid"));
        Assert.Equal("", PlayerPrefs.GetString("instance_token"));
        Assert.Empty(SceneManager.loadedScenes);
    }

    [Fact]
    public void FreeLicensePostsTheFormAsTypedAndRefusedStays()
    {
        // The four product keys come from the PlayerPrefs that Start seeded.
        Player.Run("FreeLicense", "txtName=Ann Lee", "txtEmail=Ann@Example.COM", "onSubmitButtonPressed");
        var (path, form) = Assert.Single(server.received);
        Assert.Equal("/v1/generate-unity.php?token=YOUR_TOKEN_HERE", path);
        Assert.Equal("evdalix-utm-builder", form["product_permalink"]);
        Assert.Equal("win", form["platform"]);
        Assert.Equal("Evdalix UTM Builder", form["product_name"]);
        Assert.Equal("1.0", form["version"]);
        Assert.Equal("Ann Lee", form["full_name"]);
        Assert.Equal("Ann@Example.COM", form["email"]);
        Assert.Equal("app", form["source"]);
        Assert.Empty(SceneManager.loadedScenes);
    }

    [Theory]
    [InlineData("OTP", Email)]
    [InlineData("FreeLicense", "_app/Scenes/Registration")]
    [InlineData("Email", null)]
    [InlineData("ActivateLicense", null)]
    [InlineData("Registration", null)]
    public void BackButtonLoadsItsSceneOrOnlyLogs(string scene, string back)
    {
        Player.Run(scene, "onBackButtonPressed");
        // A null back stands for a button that only logs, so no scene may be loaded.
        Assert.Equal(back == null ? new string[0] : new[] { back }, SceneManager.loadedScenes);
    }

    [Theory]
    [InlineData("ActivateLicense")]
    [InlineData("Registration")]
    public void FreeLicenseButtonWritesANewGuidOnEachPress(string scene)
    {
        // Through dynamic the test reads the script's public txtLicense field and presses the
        // button again without naming the script's type.
        dynamic screen = Player.Run(scene, "onFreeLicenseButtonPressed");
        string first = screen.txtLicense.text;
        screen.onFreeLicenseButtonPressed();
        string second = screen.txtLicense.text;
        Assert.True(Guid.TryParseExact(first, "D", out _));
        // The "D" format is 36 characters, 32 hex digits and four hyphens, so the second press
        // must also give a full GUID string.
        Assert.Equal(36, second.Length);
        Assert.NotEqual(first, second);
    }

    [Theory]
    [InlineData("ActivateLicense")]
    [InlineData("Registration")]
    public void VerifyLicenseButtonSendsTheRequest(string scene)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Debug.Log writes to Console, so redirecting it captures the script's log; the finally
        // block puts the old writer back even when Run throws.
        Console.SetOut(log);
        try
        {
            Player.Run(scene, "onVerifyLicenseButtonPressed");
        }
        finally
        {
            Console.SetOut(console);
        }
        // Its URL is empty as written, so the request ends in the network error that the script logs.
        Assert.Contains("PostDataToFreeLicense!", log.ToString());
        Assert.Contains("Cannot send to the URL", log.ToString());
        Assert.Empty(SceneManager.loadedScenes);
    }
}
