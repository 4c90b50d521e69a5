using System.Net.Sockets;
using System.Text.RegularExpressions;
using DalleTra;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

[Collection("Database")]
public sealed class LanPairingTests
{
    /// <summary>
    /// Answers the SERVER's approval prompt and records what it and the CLIENT's pairing window
    /// showed.
    /// </summary>
    private sealed class PromptAnswerer : IDisposable
    {
        /// <summary>
        /// Disposing this handle ends the watching, so an answerer left over from an earlier block
        /// cannot click a later prompt.
        /// </summary>
        private readonly IDisposable _timer;
        /// <summary>
        /// Each entry pairs the message-box text with the pairing window's text at that moment, or
        /// an empty string if no pairing window was open.
        /// </summary>
        public readonly List<(string Server, string Client)> Prompts = new();

        public PromptAnswerer(bool approve) => _timer = EveryOpenWindow(form =>
        {
            // Windows that MessageBoxText does not return a string for are skipped, so only the
            // approval prompt gets answered.
            if (MessageBoxText(form) is not string message) return;
            // The client window is found by its exact title, and the code is read from its first
            // control.
            string client = Application.OpenForms.Cast<Form>().Where(window => window.Text == "DalleTra - Pairing")
                .Select(window => window.Controls[0].Text).FirstOrDefault() ?? "";
            Prompts.Add((message, client));
            // First throws if the box has no button with the wanted label.
            form.Controls.OfType<Button>().First(button => button.Text == (approve ? "Yes" : "No")).PerformClick();
        });

        public void Dispose() => _timer.Dispose();
    }

    /// <summary>
    /// For "PAIRING CODE: 123456 654321 111111" this returns "123456 654321 111111". With no match,
    /// Groups[1].Value is empty, so the length check fails.
    /// </summary>
    private static string Code(string text) => Regex.Match(text, @"PAIRING CODE: (\d{6} \d{6} \d{6})").Groups[1].Value;

    [Fact]
    public void TheSignedInServerHandsItsPasswordOnlyToAClientItsUserApproves()
    {
        // Read before signing in, so the value handed over by the server can be compared with it.
        string password = DalleTra.Program.ApplicationPassword!;
        DatabaseFixture.SignInAdmin();
        using var main = new MainForm();
        main.Show();
        try
        {
            // The declining answerer is disposed before the approving one is created, so only one
            // of them ever answers a prompt.
            using (var declining = new PromptAnswerer(approve: false))
            {
                var declined = Assert.Throws<InvalidOperationException>(() => DalleTra.Program.JoinServer("127.0.0.1"));
                Assert.Contains("Nothing was saved.", declined.Message);
                // A refused join must leave the host variable unset.
                Assert.Null(Environment.GetEnvironmentVariable(DalleTra.Program.HostVariable));
            }
            using var approving = new PromptAnswerer(approve: true);
            DalleTra.Program.JoinServer("127.0.0.1");
            Assert.Equal("127.0.0.1", Environment.GetEnvironmentVariable(DalleTra.Program.HostVariable));
            Assert.Equal(password, Environment.GetEnvironmentVariable(DalleTra.Program.PasswordVariable));
            // The CLIENT's pairing window and the SERVER's prompt showed the same code.
            var (server, client) = Assert.Single(approving.Prompts);
            // Twenty characters is 18 digits plus the two separating spaces.
            Assert.Equal(20, Code(client).Length);
            Assert.Equal(Code(client), Code(server));
            main.Close();
            // Once the main window is closed, nothing may be listening on the pairing port.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 37743).Dispose());
        }
        finally
        {
            // Resets the host variable that the approved join set.
            Environment.SetEnvironmentVariable(DalleTra.Program.HostVariable, null);
            UserSession.Clear();
        }
    }

    [Fact]
    public void TheServerRefusesASmallOrMalformedKeyWithoutAsking()
    {
        var generator = new RsaKeyPairGenerator();
        // Each call makes a fresh RSA key pair of the given size and returns its public key as DER
        // SubjectPublicKeyInfo bytes.
        byte[] Key(int bits)
        {
            generator.Init(new KeyGenerationParameters(new SecureRandom(), bits));
            return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(generator.GenerateKeyPair().Public).GetDerEncoded();
        }
        using var dashboard = new Form();
        dashboard.Show();
        using var answerer = new PromptAnswerer(approve: true);
        using var server = LanClientPairing.StartServer(dashboard, () => "application-password");
        // A 2048-bit SubjectPublicKeyInfo starts 0x30 0x82 and then two length bytes. Swapping the
        // first two bytes for 0x30 0x83 0x00 keeps the same length value in three bytes. That is
        // valid BER but not minimal DER.
        byte[] der = Key(2048);
        // Too small; trailing bytes; the same key with a non-DER (long-form) length.
        foreach (byte[] key in new[] { Key(1024), der.Concat(new byte[] { 0 }).ToArray(),
            new byte[] { 0x30, 0x83, 0x00 }.Concat(der.Skip(2)).ToArray() })
        {
            using var tcp = new TcpClient("127.0.0.1", 37743);
            var stream = tcp.GetStream();
            var writer = new StreamWriter(stream) { AutoFlush = true };
            // A pair request is a single JSON line.
            writer.Write("{\"Type\":\"pair\",\"PublicKey\":\"" + Convert.ToBase64String(key) + "\"}\n");
            var reply = new StreamReader(stream).ReadLineAsync();
            // The read is started before this loop, and the loop pumps UI messages with DoEvents
            // for up to 30 seconds while the server handles the request.
            for (var deadline = DateTime.UtcNow.AddSeconds(30); !reply.IsCompleted && DateTime.UtcNow < deadline;)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(reply.IsCompleted);
            // A null line means the server closed the stream without replying.
            Assert.Null(reply.Result);
        }
        // No bad key may reach the user's approval prompt.
        Assert.Empty(answerer.Prompts);
    }
}
