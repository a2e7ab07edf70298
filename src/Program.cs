/*
 * Copies the current day's access events from a SQL Server database into the
 * daily_access_record_new table over an OLE DB connection. Main opens the target connection and
 * calls GetSqlDataDaily, which reads every matching row into an in-memory DataTable and closes its
 * own connection before returning. Main then inserts the rows one at a time with a single reused
 * parameterized command and prints a success or failure line for each row.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using System.Timers;

namespace NewAttendanceIT
{
    class Program
    {
        /// <summary>
        /// Connection string for the target database that Main opens and keeps open for the whole
        /// insert loop.
        /// </summary>
        public static string conStr = "Provider=ORAOLEDB.ORACLE;Persist Security Info=False;User ID=erpdev;Data Source=erpdbs;Password=<ERP_DB_PASSWORD>";
        static void Main(string[] args)
        {
            string cardNumber = "";
            string eventLink = "";
            string empName = "";
            string empId = "";
            object eventTime = "";
            string eventText = "";

            OleDbConnection oConnection = new OleDbConnection(conStr);
            oConnection.Open();
            Console.WriteLine(oConnection.ToString ());
            
            DataTable dt = GetSqlDataDaily();

            // One command object serves every row; its text and parameters are rebuilt on each
            // pass of the loop.
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = oConnection;

            foreach (DataRow row in dt.Rows)
            {
                cardNumber = row["CARD_NUMBER"].ToString();
                eventLink = row["EVENTLINK"].ToString();
                empName = row["EMP_NAME"].ToString();
                empId = row["EMP_ID"].ToString();
                // EVENTTIME stays a DateTime, bound as a date, not as culture text.
                eventTime = row["EVENTTIME"];
                eventText = row["EVENTTEXT"].ToString();

                cmd.CommandText = "insert into daily_access_record_new ";
                cmd.CommandText += " (CARD_NUMBER, EVENTLINK, EMP_NAME, EMP_ID, EVENTTIME, EVENTTEXT) values(";
                // OLE DB binds "?" placeholders by position, not by name, so the order of the
                // AddWithValue calls below must match the column list on the line above.
                cmd.CommandText += "?, ?, ?, ?, ?, ? )";
                // Parameters persist on the command between iterations; without clearing, the
                // second row would carry twelve parameters.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("CARD_NUMBER", cardNumber);
                cmd.Parameters.AddWithValue("EVENTLINK", eventLink);
                cmd.Parameters.AddWithValue("EMP_NAME", empName);
                cmd.Parameters.AddWithValue("EMP_ID", empId);
                cmd.Parameters.AddWithValue("EVENTTIME", eventTime);
                cmd.Parameters.AddWithValue("EVENTTEXT", eventText);

                // A one-row insert normally reports 1 and prints the success line; a database
                // error throws instead of returning 0, which ends the run.
                int rows = cmd.ExecuteNonQuery();
                if (rows > 0)
                {
                    Console.WriteLine("New row added.");
                }
                else
                {
                    Console.WriteLine("Error: Adding failed.");
                }

                cardNumber = string.Empty;
                eventLink = string.Empty;
                empName = string.Empty;
                empId = string.Empty;
                eventTime = string.Empty;
                eventText = string.Empty;
            }
            // Disposing the connection also closes it.
            oConnection.Dispose();
            cmd.Dispose();
            dt.Dispose();
        }

        /// <summary>
        /// Reads the connection string from the STARWATCH environment variable, falling back to the
        /// built-in string, and returns the rows with columns Card_Number, EventLink, Emp_Name,
        /// Emp_ID, EventTime and EventText. Main's upper-case lookups still match because DataRow
        /// column names are resolved case-insensitively.
        /// </summary>
        public static DataTable GetSqlDataDaily()
        {
            string cstr = Environment.GetEnvironmentVariable("STARWATCH") ?? "Data Source=203.0.113.64,1433\\STARWATCH;initial catalog=StarWatch;user id=<ACCESS_DB_USER>;Password=<ACCESS_DB_PASSWORD>;Integrated Security=false;";
            SqlConnection con = new SqlConnection(cstr);
            con.Open();
            string selectQuery = string.Empty;
            // The WHERE conditions join IDHolder to Identifier, Identifier to Event, and
            // FTSEnglish to Event, giving one row per event of each card.
            selectQuery += "select RemsdaqTables.Identifier.HotStamp as Card_Number,RemsdaqTables.Identifier.IdentifierID as EventLink,";
            // Emp_Name is surname, a space, then first name, so "Smith" and "John" give "Smith
            // John". Emp_ID is taken from the Title column.
            selectQuery += "RemsdaqTables.IDHolder.Surname + ' ' + RemsdaqTables.IDHolder.FirstName as Emp_Name,RemsdaqTables.IDHolder.Title as Emp_ID ,";
            // Adds 330 minutes (5 h 30 min) to each stored event time, so 02:30 becomes 08:00; the
            // date filter below compares the shifted time too.
            selectQuery += "DATEADD(MINUTE,330,[RemsdaqTables].[FTSEnglish].EventTime) EventTime ,[RemsdaqTables].[FTSEnglish].EventText from RemsdaqTables.Identifier,RemsdaqTables.IDHolder,[RemsdaqTables].[FTSEnglish],[RemsdaqTables].[Event]";
            selectQuery += "where RemsdaqTables.IDHolder.IDHolderID =RemsdaqTables.Identifier.IDHolderID and RemsdaqTables.Identifier.IdentifierID = RemsdaqTables.Event.IdentifierID and ";
            // Only EventClass 1 events whose shifted date equals the SQL Server's current date are
            // read, so a run picks up just the events of that day so far; running twice inserts
            // the same events again.
            selectQuery += " RemsdaqTables.FTSEnglish.EventID  = RemsdaqTables.Event.EventID and RemsdaqTables.FTSEnglish.EventClass = 1 and convert(date, DATEADD(MINUTE,330,[RemsdaqTables].[FTSEnglish].EventTime),103) = convert(date,getdate(),103) ";
            DataTable dt = new DataTable();
            
            SqlDataAdapter da = new SqlDataAdapter(selectQuery, con);
            // Fill loads all matching rows before the connection is disposed, so the table stays
            // usable after this method returns.
            da.Fill(dt);            
            con.Dispose();
            da.Dispose();

            return dt;
        }
    }
}
