/*
 * Process-wide static state: the sign-in details, the chosen tests and their total, and the
 * database connection string, taken from LABMAS_DB or else a built-in default.
 */
using System;

namespace LABMAS
{
    public static class Global
    {
        public static string labcode = "";
        public static string Counter = "";
        public static string mobileno = "";
        public static string scanlink = "";
        public static string selectedTest = "";
        public static decimal testamt;

        public static string connStr = Environment.GetEnvironmentVariable("LABMAS_DB") ?? "Server=203.0.113.10;Database=onlinelabmas;User ID=onlineuser;Password=<password>;SslMode=Preferred;";
    }
}
