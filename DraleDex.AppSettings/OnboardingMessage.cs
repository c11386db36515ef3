namespace DraleDex.AppSettings;

/// <summary>
/// Onboarding messages, numbered as the onboarding pages track their steps (SetOnBoardingTracked):
/// 1 terms, 2 supported apps, 3 tutorial, 4 final page, which invites the user to start.
/// </summary>
public enum OnboardingMessage
{
    InvitationToEnhanceMyHow = 4
}
