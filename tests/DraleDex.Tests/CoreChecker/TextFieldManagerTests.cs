using DraleDex.CoreChecker.Helpers;
using DraleDex.CoreChecker.Helpers.Model;

namespace DraleDex.Tests.CoreChecker;

public class TextFieldManagerTests
{
    [Fact]
    public void KeepsTheTenLatestFieldsAndAnUpdateKeepsAFieldsPlace()
    {
        var manager = new TextFieldManager(10);
        for (var i = 0; i < 10; i++)
        {
            manager.Add(i.ToString(), new TextFieldWrapper(new object()));
        }

        var updated = new TextFieldWrapper(new object());
        manager.Add("0", updated);
        Assert.Same(updated, manager.Get("0"));
        manager.Add("10", new TextFieldWrapper(new object()));

        Assert.Equal(10, manager.Count);
        Assert.False(manager.Has("0"));
        Assert.True(manager.Has("1") && manager.Has("10"));

        // A removed field leaves the others in their order, so the oldest one still goes first.
        manager.Remove("5");
        manager.Add("11", new TextFieldWrapper(new object()));
        manager.Add("12", new TextFieldWrapper(new object()));
        Assert.False(manager.Has("1"));
        Assert.True(manager.Has("2") && manager.Has("11") && manager.Has("12"));
    }
}
