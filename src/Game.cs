/*
 * Runs a timed multiplication or division drill inside a user control. StartGame resets the round
 * and starts a 50 ms timer. Each tick runs on the UI thread and advances a small state machine:
 * while waiting for an answer it fills a progress bar, after a correct answer it pauses one
 * second, and after a timeout it pauses two seconds and costs a life. NextPrimer picks factor
 * pairs at random, favouring pairs with lower per-user statistics, and UpdateStatistics feeds each
 * outcome back into that same table. When the lives run out or the stop button is pressed, the
 * game fills GameResult and calls its owner back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;

namespace Mul
{
    /// <summary>
    /// Holds the values that the XAML binds to through DataContext. Each setter raises
    /// PropertyChanged, so the level, score and progress bar refresh.
    /// </summary>
    public class VisualGameState : INotifyPropertyChanged
    {
        private int _level;
        private int _score;
        private double _progress;

        public int Level
        {
            get { return _level; }
            set { _level = value; OnPropertyChanged(nameof(Level)); }
        }

        public int Score
        {
            get { return _score; }
            set { _score = value; OnPropertyChanged(nameof(Score)); }
        }

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
    public partial class Game : UserControl
    {
        /// <summary>
        /// In WaitingForReply the progress bar counts up. In GoodAnswer and BadAnswer,
        /// _stateTimerCounter counts down before the game moves on. EndGame stops the timer.
        /// </summary>
        private enum States
        {
            None, WaitingForReply, GoodAnswer, BadAnswer, EndGame
        };

        public delegate void GameFinished();

        /// <summary>
        /// Each 50 ms tick adds _speed * SpeedMul to the progress. At the start (1.0 * 0.2) the bar
        /// needs 500 ticks, 25 seconds, to reach 100. Each correct answer adds 0.1 to the speed, so
        /// after ten correct answers a speed of 2.0 fills the bar in 12.5 seconds.
        /// </summary>
        private const double SpeedInit = 1.0;
        private const double SpeedIncrement = 0.1;
        private const double SpeedMul = 0.2;
        public RecordItem GameResult;

        private readonly VisualGameState _visualState;
        private States _state;
        private int _lives;
        private GameType _gameType;
        private UserData _userData;


        private double _speed;
        /// <summary>
        /// Holds the current pair, which is 0 before the first question so that no pair is excluded
        /// then. NextPrimer skips this pair so the same question is not asked twice in a row.
        /// </summary>
        private int _curPrimerMul1;
        private int _curPrimerMul2;
        private int _curPrimerResult;
        private readonly Random _rnd;
        private readonly System.Timers.Timer _statetimer;
        private int _stateTimerCounter;

        public GameFinished GameFinishedCallback;
        public GameFinished GameStoppedCallback;

        private readonly Stream _sndDa;
        private readonly Stream _sndOO;

        public Game()
        {
            _visualState = new VisualGameState()
            {
                Level = 4,
                Progress = 0.0,
                Score = 0
            };
            _state = States.None;
            _rnd = new Random();
            _statetimer = new System.Timers.Timer();

            InitializeComponent();
            DataContext = _visualState;
            _sndDa = GetType().Assembly.GetManifestResourceStream("Mul.wav.da.wav");
            _sndOO = GetType().Assembly.GetManifestResourceStream("Mul.wav.o-o.wav");

            IsVisibleChanged += (sender, e) =>
            {
                // Focus is posted at Input priority instead of being set directly, so it runs
                // after the visibility change has been processed.
                if ((bool)e.NewValue) Dispatcher.BeginInvoke(DispatcherPriority.Input,
                    new Action(() => enteredResult.Focus()));
            };

            _statetimer.Elapsed += StateTimerCallback;
            _statetimer.Interval = 50; //msec
        }

        /// <summary>
        /// The level limits the factors to 2..level. The Statistics array in ud must cover that
        /// level, indexed from factor 2; the 8x8 array from UsersTable covers factors up to 9.
        /// </summary>
        public void StartGame(int level, GameType gt, UserData ud)
        {
            _userData = ud;
            _gameType = gt;
            _visualState.Level = level;
            _visualState.Score = 0;
            _speed = SpeedInit;
            _lives = 5;
            UpdateLives();
            NextPrimer();
            _statetimer.Start();
        }

        private void UpdateLives()
        {
            // Keeps the last _lives hearts; with 3 lives, Substring(2) leaves three. _lives must
            // stay within 0..5.
            txtLives.Text = "❤❤❤❤❤".Substring(5 - _lives);
        }

        private void NextPrimer()
        {
            var WeightOfStat = new SortedDictionary<int, double>();
            var statsoftries = new SortedSet<int>();
            // Collects the distinct statistic values of all candidate pairs in ascending order, so
            // equal values share one weight.
            for (int m1 = 2; m1 <= _visualState.Level; m1++)
                for (int m2 = 2; m2 <= _visualState.Level; m2++)
                    if (m1 != _curPrimerMul1 || m2 != _curPrimerMul2)
                        statsoftries.Add(_userData.Stats.Statistics[m1 - 2, m2 - 2]);

            int n = statsoftries.Count;
            for (int i = 0; i < n; ++i)
            {
                // The rank i of a value maps to (ln(e - i/n*(e-1)))^4 + 0.1. The lowest value (i =
                // 0) gets 1.1 plus a bonus of 1, and the weight falls toward 0.1 as i nears n.
                // With n = 2 the higher value gets about 0.25 against 2.1, so weaker pairs come up
                // far more often.
                var Weight = Math.Pow(Math.Log(Math.E - (double)i / n * (Math.E - 1)), 4) + SpeedIncrement;
                if (i == 0) Weight += 1;
                WeightOfStat.Add(
                    statsoftries.ElementAt(i),
                    Weight
                );
            }
            var pairsByWeightSum = new SortedDictionary<double, Point>();
            double WeightSum = 0.0;
            // Builds running totals, one per pair. Every weight is at least 0.1, so the keys
            // strictly increase and never collide.
            for (int m1 = 2; m1 <= _visualState.Level; m1++)
                for (int m2 = 2; m2 <= _visualState.Level; m2++)
                    if (m1 != _curPrimerMul1 || m2 != _curPrimerMul2)
                    {
                        WeightSum += WeightOfStat[_userData.Stats.Statistics[m1 - 2, m2 - 2]];
                        pairsByWeightSum.Add(WeightSum, new Point(m1, m2));
                    }
            // NextDouble is below 1, so the draw lands in [0, WeightSum), and the first running
            // total above it picks the pair. With totals 2.1 and 2.35, a draw of 2.2 picks the
            // second pair.
            double theLottery = _rnd.NextDouble() * WeightSum;
            // This is reached when WeightSum is zero, meaning no candidate pair was added.
            if (theLottery >= WeightSum) throw new InvalidDataException();
            foreach (var wMul in pairsByWeightSum)
                if (wMul.Key > theLottery)
                {
                    _curPrimerMul1 = (int)wMul.Value.X;
                    _curPrimerMul2 = (int)wMul.Value.Y;
                    break;
                }

            switch (_gameType)
            {
                case GameType.GameMul:
                    _curPrimerResult = _curPrimerMul1 * _curPrimerMul2;
                    textPrimer.Text = _curPrimerMul1.ToString() + " x " + _curPrimerMul2.ToString() + " = ";
                    break;
                // Division shows the product divided by the first factor, so the expected answer
                // becomes the second factor. The pair 6,7 shows 42 : 6 and expects 7.
                case GameType.GameDiv:
                    _curPrimerResult = _curPrimerMul1 * _curPrimerMul2;
                    textPrimer.Text = _curPrimerResult.ToString() + " : " + _curPrimerMul1.ToString() + " = ";
                    _curPrimerResult = _curPrimerMul2;
                    break;
            }
            SetState(States.WaitingForReply);
        }

        /// <summary>
        /// Only a correct number changes the state. Wrong or partial input stays in the box until
        /// the timer runs out, so typing 4 on the way to 42 does no harm.
        /// </summary>
        private void CheckPrimer()
        {
            int ans;
            if (int.TryParse(enteredResult.Text, out ans))
                if (ans == _curPrimerResult)
                {
                    _visualState.Score += 1;
                    SetState(States.GoodAnswer);
                }
        }

        private void SetState(States newstate)
        {
            switch (newstate)
            {
                case States.WaitingForReply:
                    // Clearing the box fires TextChanged and so calls CheckPrimer, which ignores
                    // the empty text.
                    enteredResult.IsEnabled = true; enteredResult.Focus();
                    textPrimerResult.Text = ""; enteredResult.Text = "";
                    _visualState.Progress = 0.0;
                    break;
                case States.GoodAnswer:
                    _speed += SpeedIncrement;
                    UpdateStatistics(_curPrimerMul1, _curPrimerMul2, 1);
                    PrintStatistics();
                    enteredResult.IsEnabled = false;
                    // A count of 20 ticks at 50 ms shows the green answer for one second before
                    // the next question.
                    _stateTimerCounter = 20;
                    textPrimerResult.Text = _curPrimerResult.ToString();
                    textPrimerResult.Foreground = Brushes.LawnGreen;
                    App.WavPlay(_sndDa);
                    break;
                case States.BadAnswer:
                    UpdateStatistics(_curPrimerMul1, _curPrimerMul2, -1);
                    PrintStatistics();
                    enteredResult.IsEnabled = false;
                    // A wrong answer stays on screen twice as long: 40 ticks, or two seconds.
                    _stateTimerCounter = 40;
                    textPrimerResult.Text = _curPrimerResult.ToString();
                    textPrimerResult.Foreground = Brushes.Red;
                    App.WavPlay(_sndOO);
                    break;
                case States.EndGame:
                    _statetimer.Stop();
                    // The owner reads GameResult after the finished or stopped callback in order
                    // to store the score.
                    GameResult = new RecordItem
                    {
                        DateTime = System.DateTime.Now,
                        Score = _visualState.Score,
                        Username = _userData.UserName,

                    };
                    break;
            }
            _state = newstate;
        }

        private void UpdateStatistics(int m1, int m2, int delta)
        {
            // The asked cell moves by 2 for each outcome and its mirror (m2, m1) moves by 1, so
            // the swapped form of the pair also shifts in weight. A square pair such as 3x3 gets
            // only the 2.
            _userData.Stats.Statistics[m1 - 2, m2 - 2] += delta * 2;
            if (m1 != m2) _userData.Stats.Statistics[m2 - 2, m1 - 2] += delta;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread. DoTimer touches controls, so it is
        /// run synchronously on the application's UI dispatcher.
        /// </summary>
        private void StateTimerCallback(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != null)
            {
                this.DoTimer();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => this.DoTimer());
            }
        }

        private void DoTimer()
        {
            switch (_state)
            {
                case States.WaitingForReply:
                    // When the bar reaches 100 it counts as a timeout and is handled like a wrong
                    // answer.
                    _visualState.Progress += _speed * SpeedMul;
                    if (_visualState.Progress >= 100.0)
                        SetState(States.BadAnswer);
                    break;
                case States.GoodAnswer:
                    if (--_stateTimerCounter <= 0)
                        NextPrimer();
                    break;
                case States.BadAnswer:
                    if (--_stateTimerCounter <= 0)
                    {
                        // A life is lost only after the red pause. At zero the game ends before
                        // UpdateLives runs, so the hearts never go below empty.
                        if (--_lives <= 0)
                        {
                            SetState(States.EndGame);
                            Dispatcher.Invoke(GameFinishedCallback);
                        }
                        else
                        {
                            UpdateLives();
                            NextPrimer();
                        }
                    }
                    break;
            }
        }

        private void enteredResult_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string text = textBox.Text;
            // Walks backward, so removing a character does not shift the indexes still to be
            // checked.
            for (int i = text.Length - 1; i >= 0; --i)
            {
                if (!Char.IsDigit(text[i]))
                {
                    text = text.Remove(i, 1);
                }
            }
            if (text.Length > 2) text = text.Substring(text.Length - 1);
            textBox.Text = text;
            // Keeps the caret at the end after the text is replaced.
            textBox.SelectionStart = text.Length;
            CheckPrimer();
        }

        public void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _statetimer.Dispose();
        }

        /// <summary>
        /// Ends the game early. GameResult is filled just as it is on a natural end, and then the
        /// stop callback runs.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.SetState(States.EndGame);
            GameStoppedCallback();
        }

        /// <summary>
        /// Writes the statistics grid for the current level to debug output after each answer.
        /// </summary>
        private void PrintStatistics()
        {
            Debug.WriteLine("");
            Debug.WriteLine("     2   3   4");
            for (int mul1 = 2; mul1 <= _visualState.Level; mul1++)
            {
                // In these format strings, 0 and 00 are digit placeholders and the rest is
                // literal: 3 gives "3:  " and 5 gives "05  ".
                string l = mul1.ToString("0:  ");
                for (int mul2 = 2; mul2 <= _visualState.Level; mul2++)
                {
                    l += _userData.Stats.Statistics[mul1 - 2, mul2 - 2].ToString("00  ");
                }
                Debug.WriteLine(l);
            }
        }

        public GameType GetGameType()
        {
            return _gameType;
        }

        public int GetLevel()
        {
            return _visualState.Level;
        }
    }
}
