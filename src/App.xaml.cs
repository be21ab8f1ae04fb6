/*
 * Creates the settings folder under the user's application data, then loads the records and users
 * tables into static fields at startup. It also holds one shared sound player for short WAV cues.
 */
using System.IO;
using System.Media;

namespace Mul
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App
    {
        public static readonly string SettingsPath = Path.Combine(
            System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.ApplicationData),
                    @"allelor", @"2x2");

        public static SoundPlayer Soundplayer = new SoundPlayer();

        public static void WavPlay(Stream stream)
        {
            // Rewinds the stream first, so the same resource stream can play again after an
            // earlier play moved its position.
            stream.Seek(0, SeekOrigin.Begin);
            Soundplayer.Stream = stream;
            Soundplayer.Play();
        }

        public static RecordTable AppRecordsTable;
        public static UsersTable AppUsersTable;
        public App()
        {
            // The folder has to exist before both Init calls, because their fallback Save writes
            // files into it.
            if (!Directory.Exists(SettingsPath))
            {
                Directory.CreateDirectory(SettingsPath);
            }
            AppRecordsTable = new RecordTable();
            AppRecordsTable.Init();
            AppUsersTable = new UsersTable();
            AppUsersTable.Init();
        }
    }
}
