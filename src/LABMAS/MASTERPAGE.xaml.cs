/*
 * Home page after sign-in: its constructor copies the lab code, counter and mobile into Global and
 * shows the lab name. Each time it reappears it redisplays Global's selected tests and total, so
 * values set on pushed pages show on return.
 */
namespace LABMAS;

public partial class MASTERPAGE : ContentPage
{
    public MASTERPAGE(string labcode, string counter, string labname, string mobile)
    {
        InitializeComponent();
        Global.labcode = labcode;
        Global.Counter = counter;
        Global.mobileno = mobile;
        lblLabName.Text = labname;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        lblSelected.Text = Global.selectedTest;
        lblAmount.Text = "TOTAL : " + Global.testamt;
    }

    private async void Reporting_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new Reporting());
    }

    private async void ShowALLTest_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ShowALLTest());
    }
}
