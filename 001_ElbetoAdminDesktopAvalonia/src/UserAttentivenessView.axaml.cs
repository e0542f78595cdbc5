/*
 * Shows a frameless, topmost window with a random addition or subtraction question and a visible
 * countdown. ShowPopup records the shown time in SharedTimer and then builds the window on the UI
 * thread. The constructor finds the controls, fills in the question and starts the timer. A
 * countdown that reaches zero reports a missed check through the view model and closes the window.
 * A parsed answer is compared with the stored result and sent as a log entry with the seconds
 * taken since the shown time.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia;

public partial class UserAttentivenessView : Window
{
    private TextBlock _txtTimer;
    private TextBlock _txtOperator;
    private TextBlock _txtNum1;
    private TextBlock _txtNum2;
    private TextBox _txtAnswer;


    private readonly System.Random _random = new();

    private int _num1;
    private int _num2;
    private int _correctAnswer;
    private int _remainingSeconds;
    private DispatcherTimer _countdownTimer;
    private UserAttentivenessViewModel _viewModel;
    private Elbeto.Admin.Base.Dtos.CreateUserAttentivenessLogDto createUserAttentivenessLogDto = new Elbeto.Admin.Base.Dtos.CreateUserAttentivenessLogDto();

    public UserAttentivenessView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// ResolveControls must run first, because GenerateQuestion and StartCountdown write to
    /// TextBlock fields that stay null until FindControl fills them.
    /// </summary>
    public UserAttentivenessView(UserAttentivenessViewModel viewModel)
        : this()
    {
        _viewModel = viewModel;
        ResolveControls();
        GenerateQuestion();
        StartCountdown();
    }

    public static void ShowPopup(UserAttentivenessViewModel viewModel)
    {
        // The time is stamped before Post, so TimeTaken also counts any delay before the UI thread
        // builds the window.
        SharedTimer.AttentivenessPopupShownAt = DateTime.Now;

        Dispatcher.UIThread.Post(() =>
        {
            var window = new UserAttentivenessView(viewModel)
            {
                DataContext = viewModel,
                CanResize = false,
                Topmost = true
            };
            var owner = global::Avalonia.Application.Current?.ApplicationLifetime
                        as global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;

            // With a desktop lifetime and a main window, the popup opens as a dialog owned by that
            // window; otherwise it opens on its own.
            if (owner != null && owner.MainWindow != null)
            {
                window.ShowDialog(owner.MainWindow);
            }
            else
            {
                window.Show();
            }
        });
    }


    private void ResolveControls()
    {
        _txtTimer = this.FindControl<TextBlock>("TxtTimer");
        _txtOperator = this.FindControl<TextBlock>("TxtOperator");
        _txtNum1 = this.FindControl<TextBlock>("TxtNum1");
        _txtNum2 = this.FindControl<TextBlock>("TxtNum2");
        _txtAnswer = this.FindControl<TextBox>("TxtAnswer");
    }

    private void GenerateQuestion()
    {
        // Upper bounds are exclusive, so _num1 is 10–99 and _num2 is 0–9, and subtraction never
        // goes below 1 (10 - 9).
        _num1 = _random.Next(10, 100);
        _num2 = _random.Next(0, 10);

        if (_random.Next(0, 2) == 0)
        {
            _correctAnswer = _num1 + _num2;
            _txtOperator.Text = "+";
        }
        else
        {
            _correctAnswer = _num1 - _num2;
            _txtOperator.Text = "-";
        }

        _txtNum1.Text = _num1.ToString();
        _txtNum2.Text = _num2.ToString();
        _txtAnswer.Text = string.Empty;
    }

    private void StartCountdown()
    {
        // The cast drops any fraction of the setting; for example, 30 shows 00:30 and closes after
        // thirty one-second ticks.
        _remainingSeconds = (int)SharedTimer._trackerSettings.UserAttentivenessSettings.DisappearQuestionPopupTime;
        UpdateTimerText();

        _countdownTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };

        _countdownTimer.Tick += async (_, _) =>
        {
            _remainingSeconds--;
            UpdateTimerText();

            // Using <= rather than == means a setting of zero or less still ends after the first
            // tick.
            if (_remainingSeconds <= 0)
            {
                _countdownTimer.Stop();
                await _viewModel.SubmitMissedAsync();
                this.Close();
            }
        };

        _countdownTimer.Start();
    }

    private void UpdateTimerText()
    {
        // The format shows only the minute and second parts; for example, 90 seconds renders as
        // 01:30.
        _txtTimer.Text = TimeSpan.FromSeconds(_remainingSeconds).ToString(@"mm\:ss");
    }
    private async void Submit_Click(object sender, RoutedEventArgs e)
    {
        Close();
        // Stopping the timer keeps a later tick from also reporting a missed check.
        _countdownTimer?.Stop();
        AnswerTypeEnum result;
        // Empty or non-numeric text fails TryParse, so no log entry is sent.
        if (int.TryParse(_txtAnswer.Text, out int userAnswer))
        {
            result = userAnswer == _correctAnswer ? AnswerTypeEnum.Correct : AnswerTypeEnum.Wrong;
            LogForEnum resolveAttentiveness = _viewModel.ResolveAttentiveness();
            // TimeTaken truncates to whole seconds; for example, 12.8 s becomes 12.
            var dto = new Elbeto.Admin.Base.Dtos.CreateUserAttentivenessLogDto
            {
                UserId = SharedTimer.userId,
                QuestionShownAt = SharedTimer.AttentivenessPopupShownAt,
                AnswerType = result,
                TimeTaken = (int)(DateTime.Now - SharedTimer.AttentivenessPopupShownAt).TotalSeconds,
                ActivityType = resolveAttentiveness,
            };
            await _viewModel.SubmitAsync(dto);
        }
    }
}
