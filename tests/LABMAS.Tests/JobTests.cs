/*
 * Drives the app end to end: each test makes a Lab with a fresh lab code in the LABMAS_DB
 * database, inserts the rows it needs, and types commands into a Host.Phone. It then checks the
 * printed alerts, OPEN lines and screens, or the Global fields. Global is static and each Lab
 * resets connStr, so tests run one at a time.
 */
using System.Diagnostics;
using UglyToad.PdfPig;
using Xunit;

namespace LABMAS.Tests;

public class JobTests
{
    /// <summary>
    /// Each Command ends with a screen headed "=== title ===", so the last header starts the page
    /// left showing; this throws if no header was printed.
    /// </summary>
    static string Last(string output) => output.Substring(output.LastIndexOf("=== "));

    [Fact]
    public void SignIn_OpensLabHomeWithTheUsersLab()
    {
        var lab = new Lab();
        string screen = Last(lab.SignIn("ADMIN", "9000000001"));

        Assert.StartsWith("=== LABMAS ===", screen);
        Assert.Contains("Lab " + lab.Code, screen);
        // User stored "scan/" plus the code, so sign-in should copy it from the database into
        // Global.
        Assert.Equal("scan/" + lab.Code, Global.scanlink);
    }

    [Fact]
    public void SignIn_RefusesWrongUserBadSelfMobileAndUnreachableDatabase()
    {
        var lab = new Lab();
        string user = lab.User("SELF");
        lab.Phone = Host.Phone.Start();

        Assert.Contains("ALERT Alert: Please enter valid user and password...", lab.Do("tap Login"));
        Assert.Contains("ALERT Alert: Please enter valid user and password...", lab.Do($"UsernameEntry = {user}", "PasswordEntry = wrong", "tap Login"));
        // The password is now right, so only the five-digit mobile of a SELF user should be
        // refused.
        Assert.Contains("ALERT Alert: Please enter valid Mobile Number...", lab.Do("PasswordEntry = pw", "MobileEntry = 12345", "tap Login"));
        // Port 1 refuses the connection and the two-second timeout keeps the failure quick; the
        // page should alert and stay on MainPage.
        Global.connStr = "Server=127.0.0.1;Port=1;Database=onlinelabmas;User ID=labmas;Password=labmas;Connection Timeout=2";
        string output = lab.Do("MobileEntry = 9876543210", "tap Login");
        Assert.Contains("ALERT Error: ", output);
        Assert.StartsWith("=== MainPage ===", Last(output));
    }

    [Fact]
    public void Close_EndsTheProgram()
    {
        var start = new ProcessStartInfo("dotnet", $"\"{typeof(Host.Program).Assembly.Location}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var host = Process.Start(start);
        // Standard input stays open, so the host's read loop keeps waiting and only the Close tap
        // can end the process.
        host.StandardInput.WriteLine("tap Close");
        host.StandardInput.Flush();
        // Draining stdout keeps the host from blocking on a full pipe while it prints screens.
        _ = host.StandardOutput.ReadToEndAsync();

        Assert.True(host.WaitForExit(60000), "the host still runs after Close");
    }

    [Fact]
    public void LabHome_KeepsTheSignInAndOpensReportingAndTests()
    {
        var lab = new Lab();
        lab.SignIn("C1", "9000000002");

        Assert.Equal((lab.Code, "C1", "9000000002"), (Global.labcode, Global.Counter, Global.mobileno));
        Assert.StartsWith("=== Reporting ===", Last(lab.Do("tap Reporting")));
        Assert.StartsWith("=== LABMAS ===", Last(lab.Do("back")));
        Assert.StartsWith("=== SELECT YOUR TEST ===", Last(lab.Do("tap Select Tests")));
    }

    [Fact]
    public void PickTests_HandsTheCheckedTestsAndTotalToLabHome()
    {
        var lab = new Lab();
        // @lab binds this test's own lab code, so these three rows are the lab's whole list.
        lab.Sql("INSERT INTO testmaster VALUES (@lab, 'CBC', 250), (@lab, 'LIPID', 600), (@lab, 'SUGAR', 80)");
        lab.SignIn("ADMIN");

        string tests = Last(lab.Do("tap Select Tests"));
        // Checkboxes are numbered from 1 and cells of one row are joined with two spaces.
        Assert.Contains("1.[ ]  CBC  250.00", tests);
        Assert.Contains("3.[ ]  SUGAR  80.00", tests);
        // Toggling boxes 1 and 3 picks CBC and SUGAR: 250 + 80 = 330.00.
        string home = Last(lab.Do("check 1", "check 3", "tap SUBMIT"));

        Assert.StartsWith("=== LABMAS ===", home);
        Assert.Contains("CBC:250.00*\nSUGAR:80.00*", home);
        Assert.Contains("TOTAL : 330.00", home);
        Assert.Equal(330m, Global.testamt);
        Assert.Contains("No tests selected.", lab.Do("tap Select Tests", "tap CANCEL"));
    }

    [Fact]
    public void FindPatients_AdminSeesEveryBillOfTheLabBetweenTheDates()
    {
        var lab = new Lab();
        lab.Bill(1, "2026-03-05", "C1", "ZARA", "9000000003", 100);
        lab.Bill(2, "2026-03-06", "C2", "AMIT", "9000000004", 0);
        lab.Bill(3, "2026-04-06", "C2", "LATER", "9000000004", 0);
        // Apply searches 1 to 31 March 2026, so LATER (6 April) is left out while ZARA's unpaid
        // bill and AMIT's other counter still show for ADMIN.
        string screen = Last(lab.Apply("ADMIN"));

        // The selected item is marked with ">", and only the screen's closing blank line can
        // follow ZARA, so exactly two patients are listed.
        Assert.Contains("> 0. AMIT 40 MALE\n    1. ZARA 40 MALE\n\n", screen);
    }

    [Fact]
    public void FindPatients_SelfAndCountersSeeOnlyTheirOwnBills()
    {
        var lab = new Lab();
        lab.Bill(1, "2026-03-05", "C1", "OWN", "9000000005", 0);
        lab.Bill(2, "2026-03-05", "C1", "UNPAID", "9000000005", 50);
        lab.Bill(3, "2026-03-05", "C2", "OTHER", "9000000006", 0);

        // A SELF user should get no date fields and only paid bills on its own mobile: UNPAID owes
        // 50 and OTHER belongs to C2.
        string self = Last(lab.Apply("SELF", "9000000005"));
        Assert.DoesNotContain("FromDate", self);
        Assert.Contains("> 0. OWN 40 MALE\n\n", self);
        string counter = Last(lab.Apply("C2"));
        Assert.Contains("> 0. OTHER 40 MALE\n\n", counter);
    }

    [Fact]
    public void ShowReport_ListsEachTestNameOnceWithItsParameters()
    {
        var lab = new Lab();
        lab.Bill(7, "2026-03-05", "C1", "NINA", "9000000007", 0);
        lab.Report(7, "NINA", "HAEMOGRAM", "HB", "13.5");
        lab.Report(7, "NINA", "HAEMOGRAM", "WBC", "7000");
        lab.Report(7, "NINA", "SUGAR", "FASTING", "92");

        string screen = Last(lab.Apply("ADMIN"));

        // Each test name heads its parameters once; g/dl is the unit fixed by Lab.Report.
        Assert.Contains("HAEMOGRAM\nHB  13.5 g/dl\nWBC  7000 g/dl\nSUGAR\nFASTING  92 g/dl\n", screen);
    }

    [Fact]
    public void PlainPdf_DrawsTheReportAndOpensIt()
    {
        var lab = new Lab();
        // Naming the patient after the lab code keeps the PDF path unique to this run.
        lab.Bill(8, "2026-03-05", "C1", "PDF" + lab.Code, "9000000008", 0);
        lab.Report(8, "PDF" + lab.Code, "HAEMOGRAM", "HB", "13.5");
        lab.Apply("ADMIN");

        string open = lab.Do("tap Plain PDF").Split('\n').Single(l => l.StartsWith("OPEN "));
        string path = open.Substring(5);
        Assert.EndsWith($"PDF{lab.Code}_8.pdf", path);
        using var pdf = PdfDocument.Open(path);
        string text = string.Join(" ", pdf.GetPage(1).GetWords().Select(w => w.Text));
        Assert.Contains($"Lab {lab.Code} 1 Hill Road", text);
        // Lab.Report stores registration 2026-03-01, expected as 01-03-2026, and report time
        // 2026-03-02 10:00, expected as its date alone; billing's 40 and MALE become 40/M.
        Assert.Contains("PID : 8 REG DATE :01-03-2026", text);
        Assert.Contains($"NAME :PDF{lab.Code} REP.DATE :2026-03-02 DR.MEHTA AGE/GENDER :40/M", text);
        Assert.Contains("HAEMOGRAM HB 13.5 12-16 ------ END OF REPORT ------", text);
    }

    [Fact]
    public void PlainPdf_KeepsTheEndOfAReportOfManyTestsOnThePage()
    {
        var lab = new Lab();
        lab.Bill(11, "2026-03-05", "C1", "MANY", "9000000011", 0);
        for (int i = 1; i <= 20; i++)
            lab.Report(11, "MANY", "TEST" + i, "P" + i, "1");
        lab.Apply("ADMIN");

        string path = lab.Do("tap Plain PDF").Split('\n').Single(l => l.StartsWith("OPEN ")).Substring(5);
        using var pdf = PdfDocument.Open(path);
        // With twenty tests the end marker must still fall on page 1: PdfPig measures up from the
        // page bottom, so a Bottom between 0 and the height means it was drawn on the page.
        var end = pdf.GetPage(1).GetWords().Single(w => w.Text == "REPORT");
        Assert.InRange(end.BoundingBox.Bottom, 0, pdf.GetPage(1).Height);
    }

    [Fact]
    public void PdfButtons_AlertWhenTheDatabaseIsUnreachable()
    {
        var lab = new Lab();
        lab.SignIn("ADMIN");
        Global.connStr = "Server=127.0.0.1;Port=1;Database=onlinelabmas;User ID=labmas;Password=labmas;Connection Timeout=2";

        Assert.Contains("ALERT Error: Unable to connect", lab.Do("tap Reporting", "tap Plain PDF"));
        Assert.Contains("ALERT Error: Unable to connect", lab.Do("tap Pad PDF"));
    }

    [Fact]
    public void PlainPdf_WithNoPatientChosenAlertsError()
    {
        var lab = new Lab();
        lab.SignIn("ADMIN");

        // No bills exist, so no patient is chosen and Plain PDF should alert an error.
        Assert.Contains("ALERT Error: ", lab.Do("tap Reporting", "tap Plain PDF"));
    }

    [Fact]
    public void PadPdf_OpensTheRecordedFileAndNothingWithoutOne()
    {
        var lab = new Lab();
        lab.Bill(9, "2026-03-05", "C1", "PAD", "9000000009", 0);
        lab.Bill(10, "2026-03-06", "C1", "PLAIN", "9000000009", 0);
        lab.Sql("INSERT INTO report_pdf VALUES (@lab, 9, 'https://pad.example/9.pdf')");
        lab.Apply("ADMIN");

        Assert.Contains("OPEN https://pad.example/9.pdf", lab.Do("tap Pad PDF"));
        // Index 0 is PAD, whose stored link opens; index 1 is PLAIN, which has no report_pdf row,
        // so nothing should open.
        Assert.DoesNotContain("OPEN", lab.Do("pick PatientPicker 1", "tap Pad PDF"));
    }
}
