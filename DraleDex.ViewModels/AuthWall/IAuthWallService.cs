namespace DraleDex.ViewModels.AuthWall;

public enum AuthWallCopyVariant
{
    TestingGroup1,
    TestingGroup2,
    LoggedOut
}

public interface IAuthWallService
{
    /// <summary>
    /// Determines whether the auth wall should be displayed.
    /// </summary>
    bool ShouldShowAuthWall();

    /// <summary>
    /// Determines whether the skip button should be visible.
    /// </summary>
    bool ShouldShowSkipButton();

    /// <summary>
    /// Returns which copy variant to display.
    /// </summary>
    AuthWallCopyVariant GetCopyVariant();

    /// <summary>
    /// Marks the auth wall as dismissed.
    /// </summary>
    void SkipAuthWall();
}
