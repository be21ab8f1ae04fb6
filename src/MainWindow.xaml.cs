/*
 * Runs the start screen: it fills the player and level pickers, starts a multiplication or
 * division game for the chosen player, and shows one screen at a time inside the Screens panel.
 * StartGame loads the player's profile into _userData and saves it before handing it to the game.
 * The game later calls GameFinished or GameStopped, which save the same profile again. A finished
 * game also enters the result in the records table and opens the records screen at that result's
 * rank.
 */
using System.Windows;

namespace Mul
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The Game works on a copy of this struct, but both share the LastLevel and Statistics
        /// arrays, so saving this copy saves what the game changed.
        /// </summary>
        private UserData _userData;

        public MainWindow()
        {
            InitializeComponent();
            // Offers levels 4 to 9 inclusive, six entries, the same range the records table keeps
            // per game type.
            for (int level = 4; level <= 9; level++)
            {
                CmbLevel.Items.Add(level);
            }
            // Preselects the last player's saved level; the items are boxed ints, so a saved 7
            // matches the item 7 by value.
            CmbLevel.SelectedItem = App.AppUsersTable.GetUserData(App.AppUsersTable.AllUserStats.LastUser).LastLevel[0];
            FillNames(App.AppUsersTable.AllUserStats.LastUser);
            GameScreen.GameFinishedCallback = GameFinished;
            GameScreen.GameStoppedCallback = GameStopped;
            // Closing the records screen refills the name list, so a player first used in the game
            // just played now appears in it.
            RecordsScreen.BtnClose.Click += (sender, e) =>
            {
                FillNames(CmbName.Text);
                ShowScreen(StartPanel);
            };
            // The game screen gets the window's Closing event, so it can react when the window
            // shuts during a game.
            Closing += GameScreen.Closing;
        }

        /// <summary>
        /// A new ItemsSource may clear an editable ComboBox's text, so the name is set after it.
        /// </summary>
        private void FillNames(string name)
        {
            CmbName.ItemsSource = App.AppUsersTable.GetUserList();
            CmbName.Text = name;
        }

        private void ShowScreen(UIElement screen)
        {
            foreach (UIElement child in Screens.Children)
            {
                // Every other child is collapsed rather than hidden, so it takes no layout space.
                child.Visibility = child == screen ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void StartGame(GameType gt)
        {
            // The chosen level and last player are saved before the game begins, so they persist
            // even if the game is stopped at once.
            _userData = App.AppUsersTable.GetUserData(CmbName.Text);
            _userData.LastLevel[0] = (int)CmbLevel.SelectedItem;
            App.AppUsersTable.AllUserStats.LastUser = _userData.UserName;
            App.AppUsersTable.UpdateUserData(_userData);
            ShowScreen(GameScreen);
            // The game receives _userData, whose arrays it shares, so its changes reach this
            // field.
            GameScreen.StartGame(_userData.LastLevel[0], gt, _userData);
        }

        private void GameFinished()
        {
            GameType gt = GameScreen.GetGameType();
            int level = GameScreen.GetLevel();
            // Update returns the rank the new result took; DisplayLast uses it to show that result
            // in the table.
            int rank = App.AppRecordsTable.Update(GameScreen.GameResult, gt, level);
            // Saves the profile statistics the game changed through the shared arrays.
            App.AppUsersTable.UpdateUserData(_userData);
            RecordsScreen.DisplayLast(gt, level, rank);
            ShowScreen(RecordsScreen);
        }

        private void GameStopped()
        {
            // A stopped game skips the records table but still saves the profile.
            App.AppUsersTable.UpdateUserData(_userData);
            ShowScreen(StartPanel);
        }

        private void BtnMul_Click(object sender, RoutedEventArgs e)
        {
            StartGame(GameType.GameMul);
        }

        private void BtnDiv_Click(object sender, RoutedEventArgs e)
        {
            StartGame(GameType.GameDiv);
        }

        private void BtnRecords_Click(object sender, RoutedEventArgs e)
        {
            RecordsScreen.DisplayLevel((int)CmbLevel.SelectedItem);
            ShowScreen(RecordsScreen);
        }
    }
}
