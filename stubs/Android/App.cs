// Stand-in for Android's API: Application.Context.GetExternalFilesDir, the app's files folder, here a folder on this machine.
namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// Ignores type, unlike Android, which returns a subfolder named by a non-null type.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "LABMAS", "files");
            return new Java.IO.File(Directory.CreateDirectory(dir).FullName);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }

        public string AbsolutePath { get; }
    }
}
