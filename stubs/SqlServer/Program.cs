// Stand-in for SQL Server's login, since no SQL Server can be had here: a TDS listener on the
// loopback address that answers PRELOGIN (no encryption) and LOGIN7, checking the login's user,
// password and database by opening a PostgreSQL connection with them on the host that the login's
// server name names, mapped as the SMO stand-in maps it. It answers nothing else: a connection
// can be opened and closed, no query runs.
// Usage: mono SqlServerStandIn.exe [port]   (port 1433 by default)

using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Microsoft.SqlServer.Management.Common;
using Npgsql;

namespace SqlServerStandIn
{
    public static class Program
    {
        private const byte PreLogin = 0x12;
        private const byte Login7 = 0x10;
        private const byte Reply = 0x04;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 1433;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server login stand-in listening on 127.0.0.1:{0}", port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers PRELOGIN and LOGIN7 and ignores any other packet, keeping the connection open
        /// until the client closes it (the client pools its connections).
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header = new byte[8];
                    while (ReadFully(stream, header))
                    {
                        byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                        if (!ReadFully(stream, payload))
                            return;
                        if (header[0] == PreLogin)
                            Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
                        else if (header[0] == Login7)
                            Send(stream, Login(payload));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                    return false;
                read += count;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            int length = payload.Length + 8;
            byte[] header = { Reply, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 };
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
        }

        /// <summary>
        /// A LOGIN7 string: its offset and length (in UTF-16 characters) stand at the given place.
        /// </summary>
        private static string Field(byte[] login, int place)
        {
            int offset = BitConverter.ToUInt16(login, place);
            int length = BitConverter.ToUInt16(login, place + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        /// <summary>
        /// Checks the login on PostgreSQL: LOGINACK and DONE when it opens, else ERROR 18456 with
        /// PostgreSQL's reason, and DONE.
        /// </summary>
        private static byte[] Login(byte[] login)
        {
            // The password is scrambled per byte: XOR 0xA5 and swap the nibbles to read it.
            byte[] scrambled = new byte[BitConverter.ToUInt16(login, 46) * 2];
            Array.Copy(login, BitConverter.ToUInt16(login, 44), scrambled, 0, scrambled.Length);
            for (int i = 0; i < scrambled.Length; i++)
            {
                int b = scrambled[i] ^ 0xA5;
                scrambled[i] = (byte)((b << 4) | (b >> 4));
            }

            string user = Field(login, 40);
            string database = Field(login, 68);
            ServerConnection server = new ServerConnection(Field(login, 52))
            {
                LoginSecure = false,
                Login = user,
                Password = Encoding.Unicode.GetString(scrambled)
            };

            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply, Encoding.Unicode);
            ushort doneStatus = 0;
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(server.ConnectionString(database.Length > 0 ? database : "postgres")))
                    connection.Open();

                const string program = "SQL Server login stand-in";
                writer.Write((byte)0xAD);
                writer.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
                writer.Write((byte)1);
                writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                writer.Write((byte)program.Length);
                writer.Write(program.ToCharArray());
                writer.Write(new byte[] { 15, 0, 0, 0 });
            }
            catch (Exception ex)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Login failed for user '{0}'. {1}", user, ex.Message);
                writer.Write((byte)0xAA);
                writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4));
                writer.Write(18456);
                writer.Write((byte)1);
                writer.Write((byte)14);
                writer.Write((ushort)message.Length);
                writer.Write(message.ToCharArray());
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write(0);
                doneStatus = 0x02;
            }

            writer.Write((byte)0xFD);
            writer.Write(doneStatus);
            writer.Write((ushort)0);
            writer.Write(0L);
            writer.Flush();
            return reply.ToArray();
        }
    }
}
