/*
 * Exposes the injected writing studio view model as Studio so the tab's content can bind to it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.ViewModels.WritingStudio;

namespace DraleDex.ViewModels.HostApp.Components.TabContent;

public class WritingStudioTabContentViewModel : ObservableObject
{
    public WritingStudioViewModel Studio { get; }

    public WritingStudioTabContentViewModel(WritingStudioViewModel studio)
    {
        Studio = studio;
    }
}
