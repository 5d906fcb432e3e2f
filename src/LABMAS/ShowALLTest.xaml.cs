/*
 * Lists the tests of the lab in Global.labcode from MySQL and lets the user tick some of them,
 * then passes the ticked names and their amount total back through Global. loadALLTests builds one
 * grid row per test: a checkbox in column 0, the name in column 1 and the amount in column 2.
 * OnNavigatingFrom reads that layout back by matching row indexes, and writes the result to
 * Global.selectedTest and Global.testamt.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Graphics.Text;
using MySqlConnector;
namespace LABMAS;

public partial class ShowALLTest : ContentPage
{
    public ObservableCollection<TestInfo> Tests { get; set; } = new ObservableCollection<TestInfo>();

    private string connStr = Global.connStr;
    private decimal testAMT;
    public ShowALLTest()
	{
		InitializeComponent();
        lblMessage.IsVisible = false;
        // loadALLTests is async void, so the constructor returns once it reaches its first await
        // and does not wait for the rows.
        loadALLTests();
    }


    protected override void OnNavigatingFrom(NavigatingFromEventArgs args)
    {
        base.OnNavigatingFrom(args);

        try
        {
            var selectedItems = new List<string>();

            // A checked box is linked to its name and amount only by sharing a Grid row index, so
            // the columns set in loadALLTests must not change.
            foreach (var cb in TestGrid.Children.OfType<CheckBox>())
            {
                if (cb.IsChecked)
                {
                    int row = Grid.GetRow(cb);

                    var testNameLabel = TestGrid.Children
                        .OfType<Label>()
                        .FirstOrDefault(x => Grid.GetRow(x) == row && Grid.GetColumn(x) == 1);

                    var amountLabel = TestGrid.Children
                        .OfType<Label>()
                        .FirstOrDefault(x => Grid.GetRow(x) == row && Grid.GetColumn(x) == 2);

                    if (testNameLabel != null && amountLabel != null)
                    {
                        // Each ticked row becomes one line such as "A:150*", and the lines are
                        // joined with newlines into lblSelected.
                        selectedItems.Add($"{testNameLabel.Text}:{amountLabel.Text}*");
                        // If TryParse fails it leaves amount at 0, so an amount label that cannot
                        // be parsed adds nothing; ticked amounts "150" and "200" add 350.
                        decimal.TryParse(amountLabel.Text, out decimal amount);
                        testAMT = testAMT + amount;
                    }
                }
            }

            if (selectedItems.Count == 0)
                lblSelected.Text = "No tests selected.";
            else
                lblSelected.Text = string.Join("\n", selectedItems);
        }
        catch
        {
            
        }
        // These run after the try block, so Global still gets the current lblSelected text even if
        // the collection above threw.
        Global.selectedTest = lblSelected.Text;
        Global.testamt = testAMT;
    }


    private async void Submit_Clicked(object sender, EventArgs e)
    {
        Global.selectedTest = lblSelected.Text;
        Global.testamt = testAMT;
        await Navigation.PopAsync();
    }
    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void loadALLTests()
    {
        // The delay makes the method yield, so lblMessage is shown and the query runs after the
        // constructor has returned.
        await Task.Delay(10);
        lblMessage.IsVisible = true;
        try
        {
            using(MySqlConnection con=new MySqlConnection(connStr))
            {
                string query = @"
SELECT testname, testamount FROM testmaster WHERE labcode=@lab ORDER BY testname";
                await con.OpenAsync();
                var cmd = new MySqlCommand(query, con);
                // The lab code is sent as a parameter rather than joined into the SQL text.
                cmd.Parameters.AddWithValue("@lab", Global.labcode);

                var rd = await cmd.ExecuteReaderAsync();
                // row starts at 0 and goes up by one per record, so each test's three controls
                // share the grid row that OnNavigatingFrom looks up.
                int row = 0;
                while (await rd.ReadAsync())
                {
                    TestGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    CheckBox cb = new CheckBox
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    TestGrid.Children.Add(cb);
                    Grid.SetRow(cb, row);
                    Grid.SetColumn(cb, 0);

                    Label lblTestName = new Label
                    {
                        Text = rd["testname"].ToString(),
                        FontSize = 14,
                        VerticalOptions = LayoutOptions.Center
                    };
                    TestGrid.Children.Add(lblTestName);
                    Grid.SetRow(lblTestName, row);
                    Grid.SetColumn(lblTestName, 1);

                    Label lblTestAmount = new Label
                    {
                        Text = rd["testamount"].ToString(),
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    };
                    TestGrid.Children.Add(lblTestAmount);
                    Grid.SetRow(lblTestAmount, row);
                    Grid.SetColumn(lblTestAmount, 2);


                    row++;
                }
            }
        }
        catch (Exception ex)
        {
            // A failed connection or query shows its message, and rows already added stay on the
            // grid.
            await DisplayAlert("Error", ex.Message, "OK");
        }
        lblMessage.IsVisible = false;
    }

    public class TestInfo
    {
        public bool IsChecked { get; set; }
        public string TestName { get; set; }
        public decimal TestAmount { get; set; }
    }
}



internal class Test
{
    public DateTime billdate { get; set; }
    public string testname { get; set; }
    public int total { get; set; }
}
