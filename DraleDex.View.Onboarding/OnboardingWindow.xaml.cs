/*
 * Binds the window to the onboarding view model and ties their lifetimes together. Closes
 * requested by the view model set a flag so the Closing handler skips OnWindowClosing, while user
 * closes still notify it. The view model is disposed once the window has closed.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using DraleDex.ViewModels.OnBoarding;

namespace DraleDex.View.Onboarding;

public partial class OnboardingWindow : System.Windows.Window
{
    private readonly OnboardingViewModel _viewModel;
    private bool _closingProgrammatically = false;

    public OnboardingWindow(OnboardingViewModel onboardingViewModel)
    {
        InitializeComponent();
        _viewModel = onboardingViewModel;
        DataContext = onboardingViewModel;

        onboardingViewModel.OnRequestClose += (_, _) => CloseProgrammatically();

        Closing += OnWindowClosing;
        Closed += (_, _) => _viewModel.Dispose();

        Loaded += async (_, _) => await BringToFront();
    }

    private async Task BringToFront()
    {
        Topmost = true;
        // Keeping Topmost on for 100 ms raises the window above others, then clearing it lets them
        // cover it again.
        await Task.Delay(100);
        Topmost = false;
    }

    private void CloseProgrammatically()
    {
        // Set before Close, because Close raises Closing synchronously and the handler reads this
        // flag.
        _closingProgrammatically = true;
        GetWindow(this)!.Close();
    }

    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        if (!_closingProgrammatically)
        {
            _viewModel.OnWindowClosing();
        }
    }
}
