/*
 * Pairs a workstation with the main computer using a fixed TCP port and a single one-line JSON
 * exchange. The server side, started by StartServer, runs an accept loop and passes each
 * connection to ServeOneAsync. That method reads a "pair" request carrying a DER public key, shows
 * the dashboard user the key's fingerprint, and on approval replies with getSecret's value
 * encrypted under that key. RequestClientCredentialAsync is the other end: it makes a fresh key
 * pair, shows the same fingerprint through showCode, sends the request and decrypts the reply.
 * Both ends share the line framing, fingerprint and OAEP helpers, so a change to any of them must
 * match on both sides.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace DalleTra;

/// <summary>
/// Pairs a workstation with the main computer over TCP: one newline-terminated JSON message in each
/// direction, the password sent RSA-OAEP encrypted under the workstation's own key after a person
/// approves a matching eighteen-digit code.
/// </summary>
internal static class LanClientPairing
{
    /// <summary>
    /// Both ends use this one constant, so the server and every workstation must agree on it.
    /// </summary>
    private const int PairPort = 37743;
    /// <summary>
    /// Counted in characters, not bytes; ReadLineLimitedAsync accepts a line of up to 4096
    /// characters before its newline.
    /// </summary>
    private const int MaxMessageLength = 4096;

    /// <summary>
    /// One shape serves every message, with Type set to "pair", "approved" or "denied"; properties
    /// a message does not use are left null.
    /// </summary>
    private sealed class PairingMessage
    {
        public string Type { get; set; }
        public string ClientName { get; set; }
        public string PublicKey { get; set; }
        public string Ciphertext { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Owns the listener and a cancellation source that is also handed to every connection it
    /// accepts, so disposing it ends the accept loop and all exchanges still in progress.
    /// </summary>
    private sealed class RunningServer : IDisposable
    {
        private readonly CancellationTokenSource _cancel = new();
        private readonly TcpListener _listener = new(IPAddress.Any, PairPort);

        public RunningServer(Form owner, Func<string> getSecret)
        {
            // Binding happens here, so a port already in use throws out of the constructor into
            // the catch in StartServer.
            _listener.Start(5);
            _ = Task.Run(async () =>
            {
                while (!_cancel.IsCancellationRequested)
                {
                    TcpClient incoming;
                    try
                    {
                        // WaitAsync lets cancellation end the wait even though the accept call
                        // itself takes no token.
                        incoming = await _listener.AcceptTcpClientAsync().WaitAsync(_cancel.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (SocketException)
                    {
                        // Stopping the listener can surface as a SocketException; only then does
                        // the loop end, and any other socket error just moves on to the next
                        // accept.
                        if (_cancel.IsCancellationRequested)
                        {
                            break;
                        }

                        continue;
                    }

                    // Not awaited, so the loop goes straight back to accepting; ServeOneAsync
                    // catches its own failures inside its try block.
                    _ = Task.Run(() => ServeOneAsync(incoming, owner, getSecret, _cancel.Token));
                }
            });
        }

        public void Dispose()
        {
            // Cancel comes before Stop so that when Stop makes the pending accept throw, the loop
            // sees cancellation and exits.
            _cancel.Cancel();
            _listener.Stop();
            _cancel.Dispose();
        }
    }

    // Limits the dialog prompts for simultaneous requests instead of letting LAN callers
    // cause repeated foreground interruptions on the SERVER.
    private static readonly SemaphoreSlim PairingGate = new(1, 1);

    /// <summary>
    /// Returns null, and starts nothing, when the secret is empty or when starting fails; callers
    /// must accept null. The secret is read again on each approval, so the value sent is the one
    /// current at that moment.
    /// </summary>
    public static IDisposable StartServer(Form dashboard, Func<string> getSecret)
    {
        try
        {
            return string.IsNullOrEmpty(getSecret()) ? null : new RunningServer(dashboard, getSecret);
        }
        catch (Exception ex)
        {
            MessageBox.Show(dashboard,
                "CLIENT pairing cannot start. Normal SERVER operations are unaffected.\n\n" + ex.Message,
                "DalleTraLAN - Pairing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }
    }

    /// <summary>
    /// Serves a single connection from request to reply. Every failure after the gate is taken ends
    /// in the empty catch, which closes the connection without any reply.
    /// </summary>
    private static async Task ServeOneAsync(TcpClient client, Form dashboard, Func<string> getSecret, CancellationToken appToken)
    {
        using (client)
        using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(appToken))
        {
            // The 120 seconds cover the whole exchange, including the time the person takes to
            // decide. If they elapse while the dialog is open, the wait at the approval await is
            // cancelled, nothing is sent, and the later click is ignored.
            timeout.CancelAfter(TimeSpan.FromSeconds(120));
            var token = timeout.Token;

            // Waits only 100 ms for the gate, so while one request is being decided a second
            // connection is closed with no reply; returning here skips the Release because the
            // gate was never taken.
            if (!await PairingGate.WaitAsync(TimeSpan.FromMilliseconds(100), token))
            {
                return; // A decision is already prominently on the SERVER screen.
            }

            try
            {
                client.NoDelay = true;
                using var stream = client.GetStream();
                // Invalid UTF-8 throws instead of being replaced, so a malformed request fails
                // rather than being parsed.
                using var reader = new StreamReader(stream, new UTF8Encoding(false, throwOnInvalidBytes: true), false, 2048, leaveOpen: true);
                using var writer = new StreamWriter(stream, new UTF8Encoding(false), 2048, leaveOpen: true) { AutoFlush = true };

                // A line that reads "null" deserializes to null, and the null-conditional check
                // below rejects it as an invalid request.
                var request = JsonSerializer.Deserialize<PairingMessage>(await ReadLineLimitedAsync(reader, token));
                // 2048 Base64 characters decode to at most 1536 bytes, which is ample for a DER
                // key of up to 4096 bits.
                if (request?.Type != "pair" || string.IsNullOrWhiteSpace(request.PublicKey) || request.PublicKey.Length > 2048)
                {
                    throw new InvalidDataException("Invalid pairing request.");
                }

                var publicKey = Convert.FromBase64String(request.PublicKey);
                // A key that is not RSA makes this cast throw, which ends in the catch like any
                // other bad input.
                var rsa = (RsaKeyParameters)PublicKeyFactory.CreateKey(publicKey);
                // Only the key's own DER encoding is accepted (no trailing bytes, no other encoding)
                // so the fingerprint covers exactly the imported key, and only 2048-4096-bit keys
                // are accepted.
                if (!SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(rsa).GetDerEncoded().SequenceEqual(publicKey)
                    || rsa.Modulus.BitLength < 2048 || rsa.Modulus.BitLength > 4096)
                {
                    throw new InvalidDataException("Unacceptable CLIENT pairing key.");
                }

                // Hashes the exact received bytes, which the check above proved equal to the
                // client's own DER encoding, so both screens show the same code.
                var compareCode = MakeFingerprint(publicKey);
                var name = (request.ClientName ?? "CLIENT").Trim();
                if (name.Length > 45)
                {
                    name = name[..45];
                }

                var remote = ((IPEndPoint)client.Client.RemoteEndPoint)?.Address.ToString() ?? "Unknown";
                // Returning here still runs the finally block, so the gate is released.
                if (dashboard.IsDisposed || !dashboard.IsHandleCreated)
                {
                    return;
                }

                // The visible SERVER dashboard (not a hidden task receiver) asks the trusted PC user.
                var approved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // BeginInvoke only posts the dialog to the UI thread.
                // RunContinuationsAsynchronously keeps the await below from resuming on the UI
                // thread inside this callback.
                dashboard.BeginInvoke(new Action(() =>
                {
                    if (dashboard.IsDisposed)
                    {
                        approved.TrySetResult(false);
                        return;
                    }

                    // Button2 (No) is the default, so pressing Enter denies the request.
                    var dialogResult = MessageBox.Show(dashboard,
                        "CLIENT requests database access.\n\n" +
                        "Computer: " + name + "\n" +
                        "Network address: " + remote + "\n\n" +
                        "PAIRING CODE: " + compareCode + "\n\n" +
                        "Check that this SAME code appears on the CLIENT.\n" +
                        "Approve ONLY a computer you recognize.",
                        "Approve New DalleTraLAN CLIENT?",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2);
                    approved.TrySetResult(dialogResult == DialogResult.Yes);
                }));

                if (!await approved.Task.WaitAsync(token))
                {
                    await SendMessageAsync(writer, new PairingMessage { Type = "denied" }, token);
                    return;
                }

                // Read again here rather than reused from StartServer, so an emptied secret fails
                // closed with no reply.
                var credential = getSecret();
                if (string.IsNullOrEmpty(credential))
                {
                    throw new InvalidOperationException("SERVER application credential is unavailable.");
                }

                var plaintext = Encoding.UTF8.GetBytes(credential);
                byte[] encrypted;
                try
                {
                    // OAEP with SHA-256 fits at most k - 66 bytes of plaintext for a k-byte
                    // modulus. A 2048-bit key (256 bytes) therefore takes 190 bytes; a longer
                    // credential throws here and no reply is sent.
                    encrypted = OaepSha256(true, rsa, plaintext);
                }
                finally
                {
                    // Clears the byte copy; the credential string itself is not cleared.
                    CryptographicOperations.ZeroMemory(plaintext);
                }

                await SendMessageAsync(writer, new PairingMessage
                {
                    Type = "approved",
                    Ciphertext = Convert.ToBase64String(encrypted)
                }, token);
            }
            catch (Exception)
            {
                // Never reveal credential fragments in transport/parsing diagnostics.
            }
            finally
            {
                // Runs on every path that got past the gate wait, including the early returns.
                PairingGate.Release();
            }
        }
    }

    /// <summary>
    /// Each call makes a new 3072-bit key whose private half stays in memory for this call only.
    /// The code is shown before connecting, so the user can compare it with the server dialog.
    /// OperationCanceledException and SocketException are turned into user-facing messages; other
    /// failures propagate unchanged.
    /// </summary>
    public static async Task<string> RequestClientCredentialAsync(string host, Action<string> showCode)
    {
        var keyGenerator = new RsaKeyPairGenerator();
        keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 3072));
        var key = keyGenerator.GenerateKeyPair();
        byte[] publicKey;
        {
            publicKey = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(key.Public).GetDerEncoded();
            showCode(MakeFingerprint(publicKey));
            // The 120 seconds start after key generation and cover connecting, waiting for the
            // person's decision, and reading the reply.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            var token = timeout.Token;
            using var tcp = new TcpClient();
            try
            {
                await tcp.ConnectAsync(host, PairPort, token);
                tcp.NoDelay = true;
                using var stream = tcp.GetStream();
                using var reader = new StreamReader(stream, new UTF8Encoding(false, throwOnInvalidBytes: true),
                    detectEncodingFromByteOrderMarks: false, 2048, leaveOpen: true);
                using var writer = new StreamWriter(stream, new UTF8Encoding(false), 2048, leaveOpen: true) { AutoFlush = true };

                await SendMessageAsync(writer, new PairingMessage
                {
                    Type = "pair",
                    ClientName = Environment.MachineName,
                    PublicKey = Convert.ToBase64String(publicKey)
                }, token);

                var response = JsonSerializer.Deserialize<PairingMessage>(await ReadLineLimitedAsync(reader, token));
                if (response?.Type == "denied")
                {
                    throw new InvalidOperationException("Pairing was declined on the SERVER. Nothing was saved.");
                }

                if (response?.Type != "approved" || string.IsNullOrWhiteSpace(response.Ciphertext))
                {
                    throw new InvalidDataException("SERVER did not provide a valid pairing approval.");
                }

                var encrypted = Convert.FromBase64String(response.Ciphertext);
                // A 3072-bit key allows up to 318 bytes of plaintext, which covers the 256-byte
                // upper limit checked below.
                var plaintext = OaepSha256(false, key.Private, encrypted);
                try
                {
                    // The limits apply to UTF-8 bytes, not characters.
                    if (plaintext.Length is < 12 or > 256)
                    {
                        throw new InvalidDataException("Invalid CLIENT credential length.");
                    }

                    return new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(plaintext);
                }
                finally
                {
                    CryptographicOperations.ZeroMemory(plaintext);
                }
            }
            catch (OperationCanceledException)
            {
                // Catches cancellation from the timeout, whether it happens while connecting,
                // writing or reading.
                throw new TimeoutException("Pairing timed out. Leave the SERVER dashboard open and try again.");
            }
            catch (SocketException)
            {
                throw new IOException("Could not contact the SERVER pairing service at " + host + ":" + PairPort + ". Confirm SERVER is logged into its dashboard and both computers use the same private network.");
            }
        }
    }

    /// <summary>
    /// RSA-OAEP with SHA-256 for the hash and MGF1, as RSAEncryptionPadding.OaepSHA256, which the
    /// RSACryptoServiceProvider of .NET Framework and Mono refuses.
    /// </summary>
    private static byte[] OaepSha256(bool forEncryption, ICipherParameters key, byte[] data)
    {
        // The single digest argument serves both as the OAEP hash and as the MGF1 hash.
        var oaep = new OaepEncoding(new RsaEngine(), new Sha256Digest());
        oaep.Init(forEncryption, key);
        return oaep.ProcessBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Three six-digit groups, each from four hash bytes read big-endian, modulo one million; e.g. a
    /// value of 4,000,123,456 gives "123456", and 42 gives "000042" through D6 padding. Eighteen
    /// digits keep a substituted key from being searched out to match within the pairing time.
    /// </summary>
    private static string MakeFingerprint(byte[] key)
    {
        // Only the first 12 of the 32 hash bytes reach the code.
        var hash = SHA256.HashData(key);
        return string.Join(" ", new[] { 0, 4, 8 }.Select(offset =>
            (BinaryPrimitives.ReadUInt32BigEndian(hash.AsSpan(offset, 4)) % 1_000_000).ToString("D6", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Reads one character at a time and checks the length after each append. A peer that never
    /// sends a newline is therefore cut off after 4097 buffered characters, and a stream that ends
    /// before a newline throws.
    /// </summary>
    private static async Task<string> ReadLineLimitedAsync(StreamReader reader, CancellationToken token)
    {
        var sb = new StringBuilder();
        var one = new char[1];
        do
        {
            var read = await reader.ReadAsync(one.AsMemory(), token);
            if (read == 0)
            {
                throw new EndOfStreamException("Pairing connection closed.");
            }

            if (one[0] == '\n')
            {
                // WriteLineAsync may end lines with "\r\n", so a trailing carriage return is
                // removed before the JSON is parsed.
                return sb.ToString().TrimEnd('\r');
            }

            sb.Append(one[0]);
        }
        while (sb.Length <= MaxMessageLength);

        throw new InvalidDataException("Pairing message exceeded size limit.");
    }

    private static async Task SendMessageAsync(StreamWriter writer, PairingMessage value, CancellationToken token)
    {
        // Serializer output without indentation contains no raw newline, so each message stays a
        // single line for ReadLineLimitedAsync.
        await writer.WriteLineAsync(JsonSerializer.Serialize(value).AsMemory(), token);
    }
}
