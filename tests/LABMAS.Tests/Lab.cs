using Host;
using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LABMAS.Tests;

/// <summary>A lab of its own in the local database, and the phone that signs in to it.</summary>
class Lab
{
    public readonly string Code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
    public Phone Phone;

    public Lab()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LABMAS_DB")))
            throw new InvalidOperationException("LABMAS_DB must point at the local server (bash .ci/db)");
        Global.connStr = Environment.GetEnvironmentVariable("LABMAS_DB");
    }

    public void Sql(string sql, params object[] values)
    {
        using var connection = new MySqlConnection(Global.connStr);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        command.Parameters.AddWithValue("@lab", Code);
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i]);
        command.ExecuteNonQuery();
    }

    /// <summary>A user of this lab named after the counter, who signs in with password "pw".</summary>
    public string User(string counter)
    {
        Sql("INSERT INTO usermaster VALUES (@p0, 'pw', 1, @lab, @p1, @p2, '1 Hill Road', @p3)",
            Code + counter, counter, "Lab " + Code, "scan/" + Code);
        return Code + counter;
    }

    public void Bill(int recno, string date, string counter, string patient, string mobile, decimal dues) =>
        Sql("INSERT INTO billing VALUES (@lab, @p0, @p1, @p2, @p3, '40', 'MALE', @p4, @p5)", recno, date, counter, patient, mobile, dues);

    public void Report(int regdid, string patient, string test, string parameter, string result) =>
        Sql("INSERT INTO report VALUES (@lab, @p0, '2026-03-01', '2026-03-02 10:00', @p1, 'MEHTA', @p2, @p3, @p4, 'g/dl', '12-16')",
            regdid, patient, test, parameter, result);

    public string Do(params string[] commands) => string.Concat(commands.Select(c => Phone.Command(c)));

    /// <summary>Starts the app and signs in as that counter's user; returns the screen.</summary>
    public string SignIn(string counter, string mobile = "")
    {
        string user = User(counter);
        Phone = Phone.Start();
        return Do($"UsernameEntry = {user}", "PasswordEntry = pw", $"MobileEntry = {mobile}", "tap Login");
    }

    /// <summary>Signs in, opens Reporting and applies the dates; returns the screen.</summary>
    public string Apply(string counter, string mobile = "")
    {
        SignIn(counter, mobile);
        return Do("tap Reporting", "FromDate = 2026-03-01", "ToDate = 2026-03-31", "tap Apply");
    }
}
