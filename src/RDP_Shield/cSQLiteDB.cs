/*
 * Keeps a whitelist and an IPv4-to-country table in one SQLite file named by the connection
 * string. Every public call except GetDataAdapter opens its own connection through Open and
 * disposes it before returning, so calls share no connection. CheckCreateDB runs a creation script
 * only for a missing file. ImportCountryCodes fills ip_iptodomain, which the two country lookups
 * search by address number.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Mono.Data.Sqlite;

// =================================================================
// class cSQLiteDB - the service's SQLite database
//

namespace LannoTec
{
    public class cSQLiteDB
    {
        private string mDBFile;
        private string mConnectionString;

        public cSQLiteDB(string pDBFile)
        {
            mDBFile = pDBFile;
            mConnectionString = "Data Source=" + pDBFile + ";Version=3;";
        }

        // create the database from the script when the file doesn't exist yet; true when created
        public bool CheckCreateDB(string pScriptFile)
        {
            // Checked before anything opens the file, because opening a SQLite connection creates
            // a missing file, and this method would then return false from then on.
            if (File.Exists(mDBFile))
                return false;

            ExecSQL(File.ReadAllText(pScriptFile));
            return true;
        }

        // load the country ranges of an IP2Location DB1 file: "ip_from","ip_to","country_code","country_name"
        public void ImportCountryCodes(string pCsvFile)
        {
            using (SqliteConnection xConn = Open())
            using (SqliteTransaction xTrans = xConn.BeginTransaction())
            using (SqliteCommand xCmd = new SqliteCommand("INSERT INTO ip_iptodomain (ip_from, ip_to, start_ip, end_ip, country_code, country_name)"
                + " VALUES (@from, @to, @start, @end, @code, @name);", xConn, xTrans))
            {
                foreach (string xLine in File.ReadAllLines(pCsvFile))
                {
                    // Drops the outer quotes and splits at quote-comma-quote:
                    // "16777216","16777471","AU","Australia" gives four fields. Lines with fewer
                    // fields are skipped.
                    string[] xFields = xLine.Trim().Trim('"').Split(new string[] { "\",\"" }, StringSplitOptions.None);
                    if (xFields.Length < 4)
                        continue;

                    // A non-numeric bound throws here, and the transaction is disposed
                    // uncommitted, so none of the file's rows are kept.
                    long xFrom = long.Parse(xFields[0]);
                    long xTo = long.Parse(xFields[1]);
                    xCmd.Parameters.Clear();
                    xCmd.Parameters.AddWithValue("@from", xFrom);
                    xCmd.Parameters.AddWithValue("@to", xTo);
                    // Dotted forms are stored beside the numbers; 16777216 becomes 1.0.0.0.
                    xCmd.Parameters.AddWithValue("@start", ToDotted(xFrom));
                    xCmd.Parameters.AddWithValue("@end", ToDotted(xTo));
                    xCmd.Parameters.AddWithValue("@code", xFields[2]);
                    xCmd.Parameters.AddWithValue("@name", xFields[3]);
                    xCmd.ExecuteNonQuery();
                }
                xTrans.Commit();
            }
        }

        public DataTable GetCannedTable(string pSQL)
        {
            DataTable xTable = new DataTable();
            using (SqliteConnection xConn = Open())
            using (SqliteDataAdapter xAdapter = new SqliteDataAdapter(pSQL, xConn))
            {
                xAdapter.Fill(xTable);
            }
            return xTable;
        }

        public void ExecSQL(string pSQL)
        {
            using (SqliteConnection xConn = Open())
            using (SqliteCommand xCmd = new SqliteCommand(pSQL, xConn))
            {
                xCmd.ExecuteNonQuery();
            }
        }

        // an adapter whose Update writes the filled table back (commands from a command builder)
        public IDbDataAdapter GetDataAdapter(string pSQL)
        {
            SqliteDataAdapter xAdapter = new SqliteDataAdapter(pSQL, new SqliteConnection(mConnectionString));
            // The builder attaches itself to the adapter and derives the insert, update and delete
            // commands from the SELECT. The adapter opens and closes the connection as it needs
            // it.
            new SqliteCommandBuilder(xAdapter);
            return xAdapter;
        }

        public bool IsIPWhiteListed(string pIPAddress)
        {
            using (SqliteConnection xConn = Open())
            using (SqliteCommand xCmd = new SqliteCommand("SELECT id FROM whitelisted_ip WHERE ip_address = @ip;", xConn))
            {
                xCmd.Parameters.AddWithValue("@ip", pIPAddress);
                return xCmd.ExecuteScalar() != null;
            }
        }

        // add the address to the whitelist unless it is there already
        public void WhitelistIP(string pIPAddress)
        {
            // A single statement both checks and inserts, so a duplicate address adds no row; @ip
            // is bound once and used twice.
            using (SqliteConnection xConn = Open())
            using (SqliteCommand xCmd = new SqliteCommand("INSERT INTO whitelisted_ip (ip_address) SELECT @ip WHERE NOT EXISTS (SELECT id FROM whitelisted_ip WHERE ip_address = @ip);", xConn))
            {
                xCmd.Parameters.AddWithValue("@ip", pIPAddress);
                xCmd.ExecuteNonQuery();
            }
        }

        public string LookupCountryCode(string pIPAddress)
        {
            return LookupCountry(pIPAddress, "country_code");
        }

        public string LookupCountryName(string pIPAddress)
        {
            return LookupCountry(pIPAddress, "country_name");
        }

        // the column of the country range that holds the IPv4 address; "" when none does
        private string LookupCountry(string pIPAddress, string pColumn)
        {
            IPAddress xAddress;
            // Text that doesn't parse, and IPv6 addresses, give an empty string without touching
            // the database.
            if (!IPAddress.TryParse(pIPAddress, out xAddress) || xAddress.AddressFamily != AddressFamily.InterNetwork)
                return "";

            byte[] xBytes = xAddress.GetAddressBytes();
            long xNumber = ((long)xBytes[0] << 24) | ((long)xBytes[1] << 16) | ((long)xBytes[2] << 8) | xBytes[3];
            using (SqliteConnection xConn = Open())
            using (SqliteCommand xCmd = new SqliteCommand("SELECT " + pColumn + " FROM ip_iptodomain WHERE @ip BETWEEN ip_from AND ip_to LIMIT 1;", xConn))
            {
                xCmd.Parameters.AddWithValue("@ip", xNumber);
                object xResult = xCmd.ExecuteScalar();
                return xResult == null ? "" : xResult.ToString();
            }
        }

        private static string ToDotted(long pNumber)
        {
            // Reverses the packing used in LookupCountry: 16909060 gives 1.2.3.4.
            return (pNumber >> 24 & 255) + "." + (pNumber >> 16 & 255) + "." + (pNumber >> 8 & 255) + "." + (pNumber & 255);
        }

        private SqliteConnection Open()
        {
            SqliteConnection xConn = new SqliteConnection(mConnectionString);
            xConn.Open();
            return xConn;
        }
    }
}
