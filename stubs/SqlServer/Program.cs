// Stand-in for StarWatch's SQL Server: speaks just enough TDS on 127.0.0.1:1433 for SqlClient, and
// runs each SQL batch on an in-memory SQLite database filled from the SQL file named by its argument.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    class Program
    {
        static void Main(string[] args)
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            db.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // This DATEADD ignores its first argument and always adds minutes, unlike SQL Server,
            // where that argument picks the unit.
            db.CreateFunction("DATEADD", (string part, long n, string time) => DateTime.Parse(time).AddMinutes(n).ToString("yyyy-MM-dd HH:mm:ss"));
            // This convert ignores its target type and style and always gives yyyy-MM-dd, while
            // SQL Server's CONVERT follows both.
            db.CreateFunction("convert", (string type, string value, long style) => DateTime.Parse(value).ToString("yyyy-MM-dd"));
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = File.ReadAllText(args[0]);
            cmd.ExecuteNonQuery();

            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            while (true)
            {
                using TcpClient client = listener.AcceptTcpClient();
                try { Serve(client.GetStream(), cmd); }
                catch (IOException) { }
            }
        }

        static void Serve(NetworkStream stream, SqliteCommand cmd)
        {
            byte[] head = new byte[8];
            while (true)
            {
                MemoryStream message = new MemoryStream();
                do
                {
                    stream.ReadExactly(head);
                    byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
                    stream.ReadExactly(body);
                    message.Write(body);
                } while ((head[1] & 1) == 0);

                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                w.Write(Convert.FromHexString("0401000000000100"));
                if (head[0] == 0x12)
                    w.Write((byte)0xFF);
                else if (head[0] == 0x10)
                    w.Write(Convert.FromHexString("AD0A000174000004000F000000FD0000C1000000000000000000"));
                else if (head[0] == 0x01)
                    Query(message.ToArray(), cmd, w);
                byte[] packet = reply.ToArray();
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                stream.Write(packet);
            }
        }

        static void Query(byte[] batch, SqliteCommand cmd, BinaryWriter w)
        {
            int headers = BitConverter.ToInt32(batch, 0);
            string query = Encoding.Unicode.GetString(batch, headers, batch.Length - headers).Replace(" + ", " || ");
            cmd.CommandText = Regex.Replace(query, @"(DATEADD|convert)\((\w+)", "$1('$2'");
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                w.Write((byte)0x81);
                w.Write((short)reader.FieldCount);
                // Every column except EventTime is described as NVARCHAR, whatever SQLite returns,
                // whereas SQL Server reports each column's own type.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // NVARCHAR(4000), nullable, with a real collation; EventTime a DATETIME (days, 1/300 s).
                    w.Write(Convert.FromHexString(reader.GetName(i) == "EventTime" ? "0000000000003D" : "000000000100E7401F0904D00034"));
                    w.Write((byte)reader.GetName(i).Length);
                    w.Write(reader.GetName(i).ToCharArray());
                }
                long rows = 0;
                for (; reader.Read(); rows++)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string value = reader.IsDBNull(i) ? null : reader.GetString(i);
                        if (reader.GetName(i) == "EventTime")
                        {
                            TimeSpan t = DateTime.Parse(value) - new DateTime(1900, 1, 1);
                            w.Write(t.Days);
                            w.Write((int)(t.TotalSeconds % 86400 * 300));
                            continue;
                        }
                        w.Write((ushort)(value == null ? 0xFFFF : value.Length * 2));
                        w.Write((value ?? "").ToCharArray());
                    }
                }
                w.Write(Convert.FromHexString("FD1000C100"));
                w.Write(rows);
            }
        }
    }
}
