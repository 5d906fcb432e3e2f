/*
 * Loads a lab's billed patients into a picker, shows the chosen patient's report lines in a grid,
 * and either draws an Android PDF of that report or opens a stored report file. Applying the
 * filter fills the picker. Choosing a patient stores its record number in patientID and fills the
 * grid. The PDF and stored-file handlers both read patientID, so they act on the last chosen
 * patient, or on zero if no patient was chosen. Each handler opens its own MySQL connection from
 * the shared connection string and limits its queries to Global.labcode, and lblMessage is visible
 * while most of them work.
 */
using MySqlConnector;
using Android.Graphics;
using Android.Graphics.Pdf;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Paint = Android.Graphics.Paint;
using Microsoft.Maui.ApplicationModel;

namespace LABMAS;
public partial class Reporting : ContentPage
{
    /// <summary>
    /// Record number of the patient last chosen in the picker. OnPatientSelected sets it, and
    /// GeneratePDF and PadPDF use it as the report key. It stays 0 until a patient is chosen.
    /// </summary>
    int patientID;
    /// <summary>
    /// The field initializer copies Global.connStr when the page is built, so a later change to
    /// Global.connStr does not reach a page that already exists.
    /// </summary>
    string connStr = Global.connStr;
    public Reporting()
	{
        InitializeComponent();
        
        // The busy label starts hidden and is shown only while a handler is querying or building
        // output.
        lblMessage.IsVisible = false;
        // The SELF query filters by mobile number and paid dues instead of a date range, so the
        // date pickers have no effect in that mode and are hidden.
        if (Global.Counter == "SELF")
        {
            FromDate.IsVisible = false;
            ToDate.IsVisible = false;
        }
    }

    

    private async void OnApplyClicked(object sender, EventArgs e)
    {
        try
        {

            PatientPicker.ItemsSource = null; // Clear the picker before updating

            var patients = new List<PatientItem>();

            using (var con = new MySqlConnection(connStr))
            {
                await con.OpenAsync();
                // A null date gives a null string here, and that null is what goes into the date
                // parameter.
                string fDate = FromDate.Date?.ToString("yyyy-MM-dd");
                string tDate = ToDate.Date?.ToString("yyyy-MM-dd");
                string query = "";

                // Counter selects the filter. ADMIN sees every patient of the lab in the date
                // range. SELF sees only bills with zero dues for its own mobile number. Any other
                // value is matched against the bill's counter column, which limits the list to
                // bills entered at that counter.
                if (Global.Counter == "ADMIN")
                {
                    query = "SELECT concat(patient,' ',age,' ',gender) as patient, recno FROM billing where labcode = @labcode AND recdate BETWEEN @fdate AND @tdate order by patient";
                }
                else if (Global.Counter == "SELF")
                {
                    query = "SELECT concat(patient,' ',age,' ',gender) as patient, recno FROM billing where labcode = @labcode AND dues = 0 AND mobile = @mobile";
                }
                else
                {
                    query = "SELECT concat(patient,' ',age,' ',gender) as patient, recno FROM billing where labcode = @labcode  AND counter = @counter  AND recdate BETWEEN @fdate AND @tdate order by patient";
                }
                  
                    // All five parameters are added whichever query was chosen, and each query
                    // text refers to only some of them.
                    using (var cmd = new MySqlCommand(query, con))
                    {
                        cmd.Parameters.AddWithValue("@labcode", Global.labcode);
                        cmd.Parameters.AddWithValue("@fdate", fDate);
                        cmd.Parameters.AddWithValue("@tdate", tDate);
                        cmd.Parameters.AddWithValue("@mobile", Global.mobileno);
                        cmd.Parameters.AddWithValue("@counter", Global.Counter);
                        using (var rd = await cmd.ExecuteReaderAsync())
                        {
                            while (await rd.ReadAsync())
                            {
                                // Each item keeps the text shown in the picker and the record
                                // number that later keys the report and billing lookups.
                                patients.Add(new PatientItem
                                {
                                    Name = rd.GetString("patient"),
                                    Code = rd.GetInt32("recno"),
                                });
                            }
                        }
                    }
                
            }

            // Assign data to the picker
            PatientPicker.ItemDisplayBinding = new Binding("Name");
            // The binding is set so the picker shows each item's Name text instead of the object
            // itself.
            PatientPicker.ItemsSource = patients;

            // With no matches the picker stays empty and nothing is selected, so the grid keeps
            // whatever it showed before.
            if (patients.Count > 0)
            {
                PatientPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }
    /// <summary>
    /// Picker entry that pairs the shown text (patient, age and gender) with the billing record
    /// number.
    /// </summary>
    public class PatientItem
    {
        public string Name { get; set; }
        public int Code { get; set; }
    }

    /// <summary>
    /// One line of the on-screen report grid: the test name, the investigation, and its value
    /// joined with its unit.
    /// </summary>
    public class GridData
    {
        public string testname { get; set; }
        public string repinv { get; set; }
        public string result { get; set; }
    }

    /// <summary>
    /// Runs when the picker selection changes. An empty or cleared selection returns before the
    /// busy label is shown.
    /// </summary>
    private async void OnPatientSelected(object sender, EventArgs e)
    {
        if (PatientPicker.SelectedItem is not PatientItem patient)
            return;
        lblMessage.IsVisible = true;

        // Stored before the query, so the PDF handlers use this patient even if the grid load
        // below fails.
        patientID = patient.Code;

        var dataList = new List<GridData>();

        try
        {
            using (var con = new MySqlConnection(connStr))
            {
                await con.OpenAsync();

                // The result column joins value and unit with a space; for example, 5.2 and mmol/L
                // give "5.2 mmol/L".
                string query = @"SELECT testname, repinv, CONCAT(repres,' ',repunit) AS result
                                 FROM report
                                 WHERE regdid = @code and labcode = @labcode";

                using (var cmd = new MySqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@code", patient.Code);
                    cmd.Parameters.AddWithValue("@labcode", Global.labcode);
                    // Test holds the previous row's test name between iterations of the loop.
                    string Test = "";
                    using (var rd = await cmd.ExecuteReaderAsync())
                    {
                        while (await rd.ReadAsync())
                        {
                            // The test name is shown only on the first row of each consecutive
                            // run. For rows with tests A, A, B the grid gets "A", "", "B". A test
                            // whose rows are not next to each other gets its name shown again.
                            if (Test == rd.GetString("testname"))
                            {
                                Test = "";
                            }
                            else
                            {
                                Test = rd.GetString("testname");
                            }
                            dataList.Add(new GridData
                            {
                                testname = Test,
                                repinv = rd.GetString("repinv"),
                                result = rd.GetString("result")
                            });
                            // Reset to the real name after the row is added, because the branch
                            // above may have left Test empty.
                            Test = rd.GetString("testname");
                        }
                    }
                    
                }
            }

            DataGrid.ItemsSource = dataList;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
        // Reached after success or a caught error, so the busy label is hidden either way.
        lblMessage.IsVisible = false;
    }


    /// <summary>
    /// Collects lab, billing and report data for patientID in four separate queries. It then draws
    /// the whole report on one tall PDF page, saves it and opens it with the device's viewer.
    /// </summary>
    private async void GeneratePDF(object sender, EventArgs e)
    {

        lblMessage.IsVisible = true;
        string labname = "";
        string labaddress = "";
        string patientName = "";
        string doctorName = "";
        int pid = 0;
        DateTime regDate = DateTime.Now;
        string repDate = "";
        int TotalRows = 0;
        string gender = "";
        string age = "";
        // One tuple per report line, in query order: investigation, value, reference range and the
        // test it belongs to.
        var rows = new List<(string Parameter, string Result, string RefRange, string Test)>();

        try
        {
            using (var con = new MySqlConnection(connStr))
            {
                await con.OpenAsync();

                string q = @"SELECT labname,labaddress FROM usermaster WHERE 
                                 labcode = @labcode";

                using (var cmd = new MySqlCommand(q, con))
                {
                    cmd.Parameters.AddWithValue("@labcode", Global.labcode);
                    using (var rd = await cmd.ExecuteReaderAsync())
                    {

                        // If several rows match, the last row's values are kept. With no rows, the
                        // lab name and address stay empty.
                        while (await rd.ReadAsync())
                        {
                            labname = rd.GetString("labname");
                            labaddress = rd.GetString("labaddress");

                        }
                    }
                }
            }
            using (var con1 = new MySqlConnection(connStr))
            {

               
                await con1.OpenAsync();

                string query1 = @"SELECT age,gender FROM billing WHERE labcode = @labcode and recno = @recno";

                using (var cmd1 = new MySqlCommand(query1, con1))
                {
                    cmd1.Parameters.AddWithValue("@labcode", Global.labcode);
                    cmd1.Parameters.AddWithValue("@recno", patientID);
                    using (var rd1 = await cmd1.ExecuteReaderAsync())
                    {

                        // As above, the last matching billing row wins, and with no match age and
                        // gender stay empty.
                        while (await rd1.ReadAsync())
                        {
                            age = rd1.GetString("age");
                            gender = rd1.GetString("gender");

                        }
                    }
                }
            }
            using (var con2 = new MySqlConnection(connStr))
            {

                
                await con2.OpenAsync();

                string query2 = @"SELECT patient,repdoctor,regdid,regddate,repdate FROM report WHERE labcode= @labcode and regdid = @regdid";

                using (var cmd2 = new MySqlCommand(query2, con2))
                {
                    cmd2.Parameters.AddWithValue("@labcode", Global.labcode);
                    cmd2.Parameters.AddWithValue("@regdid", patientID);
                    using (var rd2 = await cmd2.ExecuteReaderAsync())
                    {

                        while (await rd2.ReadAsync())
                        {
                            patientName = rd2.GetString("patient");
                            doctorName = rd2.GetString("repdoctor");
                            // pid comes from the report row, not from patientID, so it stays 0
                            // when the patient has no report rows.
                            pid = rd2.GetInt32("regdid");
                            regDate = rd2.GetDateTime("regddate");
                            try
                            {
                                // Keeps the first ten characters. A value shorter than ten makes
                                // Substring throw, and the whole value is used instead.
                                repDate = rd2.GetString("repdate").Substring(0, 10);
                            }
                            catch (Exception)
                            {
                                repDate = rd2.GetString("repdate");
                            }

                        }
                    }
                }
            }
            using (var con3 = new MySqlConnection(connStr))
            {
                await con3.OpenAsync();

                string query3 = @"SELECT repinv,repres,reprange,testname FROM report WHERE labcode= @labcode and regdid = @regdid";

                using (var cmd3 = new MySqlCommand(query3, con3))
                {
                    cmd3.Parameters.AddWithValue("@labcode", Global.labcode);
                    cmd3.Parameters.AddWithValue("@regdid", patientID);
                    using (var rd3 = await cmd3.ExecuteReaderAsync())
                    {
                        while (await rd3.ReadAsync())
                        {
                            // TotalRows counts the report lines here and is turned into the page
                            // height below.
                            rows.Add((rd3.GetString("repinv"), rd3.GetString("repres"), rd3.GetString("reprange"), rd3.GetString("testname")));
                            TotalRows += 1;

                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            // Any query failure stops the handler here, before a PDF is started.
            await DisplayAlert("Error", ex.Message, "OK");
            lblMessage.IsVisible = false;
            return;
        }
            

            
            try
            {
                // Create PDF Document
                PdfDocument document = new PdfDocument();
                // Page height is 25 points per report line plus 25 per test heading, with 600
                // added for header and footer. A heading is counted where the row is the first one
                // or its test differs from the previous row's. Example: five lines across two
                // tests give (5 + 2) * 25 + 600 = 775.
                TotalRows = ((TotalRows + rows.Where((r, n) => n == 0 || rows[n - 1].Test != r.Test).Count()) * 25) + 600;
                // One page 600 wide holds the whole report, so a long report makes a taller page
                // rather than more pages.
                var pageInfo = new PdfDocument.PageInfo.Builder(600, TotalRows, 1).Create();
                var page = document.StartPage(pageInfo);
                var canvas = page.Canvas;
                // Line Paint
                var linePaint = new Android.Graphics.Paint
                {
                    Color = Android.Graphics.Color.Black,
                    TextSize = 40


                };

                // Start Y position
                int y = 40;

                // Outer box for Lab Name
                var labNameBox = new Android.Graphics.Rect(50, 150, 545, 250);
                // Outer box for Lab Address
                var labAddressBox = new Android.Graphics.Rect(50, 150, 545, 250);

                // Paint object for text
                var labNamePaint = new Android.Graphics.Paint();
                labNamePaint.TextSize = 22;
                labNamePaint.Color = Android.Graphics.Color.Blue;

                // Paint object for text
                var labAddressPaint = new Android.Graphics.Paint();
                labAddressPaint.TextSize = 22;
                labAddressPaint.Color = Android.Graphics.Color.Blue;

                // === Draw Lab Name Centered ===
                float labTextWidth = labNamePaint.MeasureText(labname);

                // Center X horizontally
                float labX = labNameBox.Left + (labNameBox.Width() - labTextWidth) / 2;

                // The text is centred in the 495-wide box that starts at x 50. For example, a name
                // 195 wide starts at 50 + (495 - 195) / 2 = 200. Only the box's horizontal span is
                // used.
                canvas.DrawText(labname, labX, y, labNamePaint);
                // === Draw Lab Address Centered ===
                y += 30;
                // Centred the same way as the lab name, one 30-point step lower.
                float labTextWidth1 = labAddressPaint.MeasureText(labaddress);

                // Center X horizontally
                float labX1 = labAddressBox.Left + (labAddressBox.Width() - labTextWidth1) / 2;

                canvas.DrawText(labaddress, labX1, y, labAddressPaint);

                // Header
                y += 30;
                // linePaint is reused for rules and text, so its colour, stroke and size are set
                // again before each use.
                linePaint.StrokeWidth = 2;
                linePaint.Color = Android.Graphics.Color.Gray;
                canvas.DrawLine(20, y, 580, y, linePaint);
                y += 25;
                string nameText = "NAME  :" + patientName;
                string doctorText = "";
                // A doctor name longer than 24 characters is cut to its first 24, which keeps the
                // line in the left column ahead of the right column at x 360.
                if (doctorName.Length > 24)
                {
                    doctorText = "DR." + doctorName.Substring(0, 24);
                }
                else
                {
                    doctorText = "DR." + doctorName;
                }
                string pidText = "PID : " + pid.ToString();
                string regDateText = "REG DATE :" + regDate.ToString("dd-MM-yyyy");
                string repDateText = "REP.DATE :" + repDate;
            // Needs a gender of at least one character. An empty value throws, and the catch below
            // shows the message without saving a PDF.
            string genderInitial = gender.Substring(0, 1);
                string ageGenderText = "AGE/GENDER :" + age + "/" + genderInitial;

                linePaint.TextSize = 20;
                linePaint.Color = Android.Graphics.Color.Black;
                canvas.DrawText(pidText, 20, y, linePaint);

                linePaint.TextSize = 20;
                linePaint.Color = Android.Graphics.Color.Black;
                canvas.DrawText(regDateText, 360, y, linePaint);

                y += 25;

                linePaint.TextSize = 20;
                linePaint.Color = Android.Graphics.Color.Black;
                canvas.DrawText(nameText, 20, y, linePaint);

                linePaint.TextSize = 20;
                linePaint.Color = Android.Graphics.Color.Black;
                canvas.DrawText(repDateText, 360, y, linePaint);

                y += 25;

                linePaint.TextSize = 20;
                linePaint.Color = Android.Graphics.Color.Black;
                canvas.DrawText(doctorText, 20, y, linePaint);

                linePaint.TextSize = 20;
                linePaint.Color = Android.Graphics.Color.Black;
                canvas.DrawText(ageGenderText, 360, y, linePaint);

                y += 25;
                linePaint.StrokeWidth = 2;
                linePaint.Color = Android.Graphics.Color.Gray;
                canvas.DrawLine(20, y, 580, y, linePaint);
                y += 25;

                // Table Headers
                linePaint.TextSize = 16;
                linePaint.Color = Android.Graphics.Color.Blue;
                canvas.DrawText("PARAMETER", 20, y, linePaint);
                // Column headers are at x 20, 250 and 350, while the values below are drawn at x
                // 280.
                canvas.DrawText("RESULT", 250, y, linePaint);
                canvas.DrawText("RANGE", 350, y, linePaint);
                y += 10;

                linePaint.StrokeWidth = 2;
                linePaint.Color = Android.Graphics.Color.Gray;
                canvas.DrawLine(20, y, 580, y, linePaint);
                y += 20;
                // previousTest carries the test of the last drawn row, so a test heading is drawn
                // once per consecutive run. This matches the heading count used for the page
                // height.
                string previousTest = "";
                int rowHeight = 25;
                foreach (var row in rows)
                {
                    bool hideParameter = row.Parameter == previousTest;
                    string parameter = hideParameter ? "" : row.Parameter;
                    string result = hideParameter ? "" : row.Result;
                    string refRange = row.RefRange;
                    string testName = row.Test;



                    // New paints are built for each row. Only the test paint sets a size and an
                    // underline; the others keep the default text size.
                    var testPaint = new Paint();
                    var parameterPaint = new Paint();
                    var resultPaint = new Paint();
                var rangePaint = new Android.Graphics.Paint();
                testPaint.Color = Android.Graphics.Color.Blue;
                testPaint.TextSize = 15;
                testPaint.Flags = PaintFlags.UnderlineText;
                parameterPaint.Color = Android.Graphics.Color.Black;
                resultPaint.Color = Android.Graphics.Color.Blue;

                rangePaint.Color = Android.Graphics.Color.Maroon;



                    // When the row has the same test as the previous row, only the line is drawn.
                    // Otherwise the underlined test name is drawn first and y moves down one row,
                    // which uses the extra 25 per heading reserved in the page height.
                    if (previousTest == row.Test)
                    {
                        canvas.DrawText(parameter, 20, y, parameterPaint);
                        canvas.DrawText(result, 280, y, resultPaint);
                        canvas.DrawText(refRange, 350, y, rangePaint);
                    }
                    else
                    {
                        canvas.DrawText(testName, 20, y, testPaint);
                        y += rowHeight;
                        canvas.DrawText(parameter, 20, y, parameterPaint);
                        canvas.DrawText(result, 280, y, resultPaint);
                        canvas.DrawText(refRange, 350, y, rangePaint);
                    }
                    y += rowHeight;
                    previousTest = row.Test;
                    
                }
                string line = "------ END OF REPORT ------";
                // Measured with the lab-name paint, so the closing line is centred in the same box
                // and drawn in the same blue at size 22.
                float labTextWidthEnd = labNamePaint.MeasureText(line);

                // Center X horizontally
                float labXEnd = labNameBox.Left + (labNameBox.Width() - labTextWidthEnd) / 2;
                

                canvas.DrawText(line, labXEnd, y, labNamePaint);


                y += 30;

                // The page must be finished before the document is written out.
                document.FinishPage(page);

                // Save PDF
                string path = System.IO.Path.Combine(global::Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, string.Join("_", (patientName + "_" + pid + ".pdf").Split(System.IO.Path.GetInvalidFileNameChars())));
                // The file name is the patient name, an underscore and the pid. Each invalid
                // file-name character is replaced by an underscore through splitting and
                // rejoining, so "A/B" and 7 give A_B_7.pdf. The file goes to the app's external
                // files folder, and File.Create overwrites an earlier report with the same name
                // and pid.
                using (FileStream fs = File.Create(path))
                {
                    document.WriteTo(fs);
                }

                // The document is closed after writing. The saved file stays on disk for the
                // launcher below.
                document.Close();

                // Open the file using MAUI Launcher

                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest
                {
                    File = new Microsoft.Maui.Storage.ReadOnlyFile(path)
                });
                
            }

            catch (Exception ex)
            {
                
                // Failures in drawing, saving or opening land here, and the busy label is still
                // hidden afterwards.
                await DisplayAlert("Error", ex.Message, "OK");
                
            }
        lblMessage.IsVisible = false;

    }
    /// <summary>
    /// Looks up a stored report file path for patientID and hands that path to the system launcher.
    /// </summary>
    private async void PadPDF(object sender, EventArgs e)
    {
        lblMessage.IsVisible = true;
        using (var con = new MySqlConnection(connStr))
        {
            string q = @"SELECT filepath FROM report_pdf WHERE labcode= @labcode and labregdid = @regdid";
           string filepath = "";
            try
            {
                await con.OpenAsync();
                using (var cmd = new MySqlCommand(q, con))
                {
                    cmd.Parameters.AddWithValue("@labcode", Global.labcode);
                    cmd.Parameters.AddWithValue("@regdid", patientID);
                    using (var rd = await cmd.ExecuteReaderAsync())
                    {

                        // Only the last matching row's path is kept. With no rows, filepath stays
                        // empty.
                        while (await rd.ReadAsync())
                        {
                            filepath = rd.GetString("filepath");
                           

                        }
                    }
                }
                // The path string is passed to the launcher as a URI to open.
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(filepath);
            }catch(Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            
        }
        // Hidden after success or after a handled error.
        lblMessage.IsVisible = false;
    }
    /// <summary>
    /// Pads or cuts text to exactly length characters. "AB" with 4 gives "AB  ", "ABCDEF" with 4
    /// gives "ABCD", and null or empty with 4 gives four spaces.
    /// </summary>
    internal static string FitText(string text, int length)
    {
        if (string.IsNullOrEmpty(text)) return new string(' ', length);
        return text.Length > length ? text.Substring(0, length) : text.PadRight(length);
    }
}
