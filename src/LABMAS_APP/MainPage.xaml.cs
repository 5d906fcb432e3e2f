/*
 * Checks the entered username and password against an active row in the usermaster table, then
 * either shows an alert or opens MASTERPAGE with the lab code, counter and lab name from that row
 * and the mobile number from the form. The matching row also sets Global.scanlink. lblMessage is
 * shown only while a login check runs, and the close button ends the app process.
 */
using System.Diagnostics;
using LABMAS;

namespace LABMAS_APP
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            // Stays hidden until a login attempt starts; OnNextPageClicked shows it and hides it
            // again.
            lblMessage.IsVisible = false;

        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {

            // Asks the main window to close, then kills the process whether or not it closed.
            Process.GetCurrentProcess().CloseMainWindow();
            Process.GetCurrentProcess().Kill();
        }
        private async void OnNextPageClicked(object sender, EventArgs e)
        {
            try

            {
                using (var connection = new MySqlConnector.MySqlConnection(Global.connStr))
                {
                    lblMessage.IsVisible = true;
                    int len = 0;
                    String labcode = "";
                    String counter = "";
                    String labname = "";
                    String mobile = "";
                    await connection.OpenAsync();
                    string username = UsernameEntry.Text;
                    string password = PasswordEntry.Text;
                    string sql = "SELECT labcode,counter,labname,scanlink FROM usermaster where username = @username and password = @password and status = 1 ;";
                    using (var cmd = new MySqlConnector.MySqlCommand(sql, connection))
                    {
                        // A null entry is sent as an empty string, so the parameter always has a
                        // value.
                        cmd.Parameters.AddWithValue("@username", username ?? "");
                        cmd.Parameters.AddWithValue("@password", password ?? "");
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            // If several rows match, the values from the last row read are the
                            // ones kept.
                            while (await reader.ReadAsync())
                            {
                                labcode = reader.GetString(0);
                                counter = reader.GetString(1);
                                labname = reader.GetString(2);
                                Global.scanlink = reader.GetString(3);
                                mobile = MobileEntry.Text;
                                // The mobile entry text can be null, in which case reading Length
                                // throws and len falls back to 0.
                                try
                                {
                                    len = mobile.Length;
                                }
                                catch (Exception)
                                {
                                    len = 0;
                                }
                            }
                        }
                    }
                    // labcode stays empty when no row matched, which marks a failed login.
                    if (labcode == "")
                    {
                        await DisplayAlert("Alert", "Please enter valid user and password...", "OK");
                    }
                    else if (counter == "SELF" && len != 10)
                    {
                        await DisplayAlert("Alert", "Please enter valid Mobile Number...", "OK");
                    }
                    else
                    {

                       // Reached when the counter is not SELF, or when it is SELF and the mobile
                       // entry has exactly 10 characters; for example, a 5-character entry on SELF
                       // shows the mobile alert instead.
                       await Navigation.PushAsync(new MASTERPAGE(labcode,counter,labname,mobile));

                    }
                    lblMessage.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Also hides the busy label when opening the connection, querying or navigating
                // throws, then shows the exception message.
                lblMessage.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

    }
}
