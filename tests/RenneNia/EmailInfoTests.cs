/*
 * Runs a minimal SMTP listener on a loopback port chosen by the operating system and points
 * EmailInfo at it, so the tests can check which emails were really sent. The constructor starts
 * the listener and a background Serve loop, and each received message is appended to _received.
 * Dispose stops the listener, which makes the pending accept throw and ends the loop. The tests
 * read _received right after the send calls return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class EmailInfoTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; NewEmailInfo reads the chosen number back from
        /// LocalEndpoint, which only works after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Written by the Serve task under a lock and read by the test thread.
        /// </summary>
        private readonly List<string> _received = new List<string>();

        public EmailInfoTests()
        {
            _listener.Start();
            Task.Run(() => Serve());
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        /// <summary>
        /// Speaks just enough SMTP to take messages; each message is kept as its envelope
        /// recipients followed by its data lines.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop makes the blocked accept throw, and that is the only way out of this
                    // loop.
                    return;
                }

                using (client)
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                {
                    // Collects the RCPT lines and data lines of one connection.
                    string message = "";
                    writer.WriteLine("220 localhost ready");
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        // Lines shorter than four characters are kept whole so Substring cannot
                        // throw; "rcpt to:<a@b>" becomes "RCPT", so matching ignores case.
                        string command = line.Length < 4 ? line : line.Substring(0, 4).ToUpperInvariant();
                        if (command == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        if (command == "DATA")
                        {
                            writer.WriteLine("354 go ahead");
                            // Everything up to the lone "." terminator is kept, headers included,
                            // which is why the tests can look for "Subject:" lines.
                            for (string data = reader.ReadLine(); data != null && data != "."; data = reader.ReadLine())
                                message += data + "\n";
                            lock (_received)
                                _received.Add(message);
                        }
                        else if (command == "RCPT")
                            message += line + "\n";
                        // Also answers the end of DATA, and only after the message is in
                        // _received, so a client waiting for this reply finds it already recorded.
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }

        private EmailInfo NewEmailInfo()
        {
            return new EmailInfo { From = "tm1@example.test", SMTPHost = "127.0.0.1", SMTPPort = ((IPEndPoint)_listener.LocalEndpoint).Port };
        }

        [Fact]
        public void SendsSuccessAndErrorEmails()
        {
            EmailInfo email = NewEmailInfo();
            email.NotifyOnSuccess = true;
            email.SuccessRecipients = "ops@example.test";
            email.SuccessSubject = "Load done";
            email.SuccessBody = "All rows loaded.";
            email.SendSuccessEmail();

            email.NotifyOnFailure = true;
            email.ErrorRecipients = "ops@example.test;lead@example.test";
            email.ErrorSubject = "Load failed";
            email.ErrorBody = "Cube is locked.";
            email.SendErrorEmail();
            email.SendSuccessEmail();

            email.ErrorRecipients = "ops@example.test;;lead@example.test;";
            email.SendErrorEmail();

            Assert.Equal(4, _received.Count);
            Assert.Contains("RCPT TO:<ops@example.test>", _received[0]);
            Assert.Contains("Subject: Load done", _received[0]);
            Assert.Contains("RCPT TO:<lead@example.test>", _received[1]);
            Assert.Contains("Subject: Load failed", _received[1]);
            Assert.Contains("Subject: Load done", _received[2]);
            Assert.Contains("RCPT TO:<lead@example.test>", _received[3]);
        }

        /// <summary>
        /// NotifyOnFailure is never set and success has no recipients, so neither call may reach
        /// the server.
        /// </summary>
        [Fact]
        public void SendsNothingWhenNotifyIsOffOrNoRecipients()
        {
            EmailInfo email = NewEmailInfo();
            email.ErrorRecipients = "ops@example.test";
            email.ErrorSubject = "Load failed";
            email.SendErrorEmail();

            email.NotifyOnSuccess = true;
            email.SuccessSubject = "Load done";
            email.SendSuccessEmail();

            Assert.Empty(_received);
        }
    }
}
