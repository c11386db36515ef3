/*
 * Holds one running process's name, window title, description, icon string and check flag as a
 * view model, calling OnPropertyChanged with the property's name whenever ProcessName,
 * ProcessTitle, Description or IsAllowToCheck is assigned.
 */
namespace DesktopErrorFinder.UIOverlay.ViewModels;

public class RunningProcess : ViewModelBase
{
    private string _processName;

    private string _processTitle;

    private string _description;

    private bool _isAllowToCheck;

    public string ProcessName
    {
        get
        {
            return _processName;
        }
        // ProcessName can be assigned only during object initialization, so it stays fixed
        // afterwards.
        init
        {
            _processName = value;
            OnPropertyChanged("ProcessName");
        }
    }

    public string ProcessTitle
    {
        get
        {
            return _processTitle;
        }
        set
        {
            _processTitle = value;
            OnPropertyChanged("ProcessTitle");
        }
    }

    public string Description
    {
        get
        {
            return _description;
        }
        set
        {
            _description = value;
            OnPropertyChanged("Description");
        }
    }

    /// <summary>
    /// Auto-property that calls no OnPropertyChanged, unlike the others.
    /// </summary>
    public string ProcessIcon { get; set; }

    public bool IsAllowToCheck
    {
        get
        {
            return _isAllowToCheck;
        }
        set
        {
            // Assigns and notifies even when the value is unchanged.
            _isAllowToCheck = value;
            OnPropertyChanged("IsAllowToCheck");
        }
    }
}
