// Stand-in for the Android platform: starts the app through MauiProgram.CreateMauiApp(), shows the current page as
// text and takes typed taps, one command a line, until the end of input.
namespace Host;

public static class Program
{
    public static void Main()
    {
        var phone = Phone.Start();
        Console.Write(phone.Command(""));
        string line;
        while ((line = Console.ReadLine()) != null)
            Console.Write(phone.Command(line));
    }
}
