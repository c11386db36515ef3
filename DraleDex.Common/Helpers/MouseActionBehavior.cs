/*
 * Lets markup bind ICommand objects to six mouse events of any UIElement through attached
 * properties. Setting a property runs its changed callback. The callback detaches the matching
 * static handler and reattaches it only when the new value is a command, so an element holds at
 * most one subscription per property. When the event fires, the handler uses the sender to read
 * that element's current command and executes it if CanExecute allows. The left-button and
 * right-button properties share the MouseDown or MouseUp event and are told apart by
 * ChangedButton.
 */
using System.Windows;
using System.Windows.Input;

namespace DraleDex.Common.Helpers;

public sealed class MouseActionBehavior
{
    /// <summary>
    /// Defaults to null, so no handler is attached until a command is set, and setting null again
    /// detaches it. The other five properties follow the same pattern.
    /// </summary>
    public static readonly DependencyProperty MouseLeftDownCommandProperty = DependencyProperty.RegisterAttached(
        "MouseLeftDownCommand",
        typeof(ICommand),
        typeof(MouseActionBehavior),
        new PropertyMetadata(default, OnMouseLeftDownCommandChanged));

    public static readonly DependencyProperty MouseRightDownCommandProperty = DependencyProperty.RegisterAttached(
        "MouseRightDownCommand",
        typeof(ICommand),
        typeof(MouseActionBehavior),
        new PropertyMetadata(default, OnMouseRightDownCommandChanged));

    public static readonly DependencyProperty MouseLeftUpCommandProperty = DependencyProperty.RegisterAttached(
        "MouseLeftUpCommand",
        typeof(ICommand),
        typeof(MouseActionBehavior),
        new PropertyMetadata(default, OnMouseLeftUpCommandChanged));

    public static readonly DependencyProperty MouseRightUpCommandProperty = DependencyProperty.RegisterAttached(
        "MouseRightUpCommand",
        typeof(ICommand),
        typeof(MouseActionBehavior),
        new PropertyMetadata(default, OnMouseRightUpCommandChanged));

    public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.RegisterAttached(
        "MouseEnterCommand",
        typeof(ICommand),
        typeof(MouseActionBehavior),
        new PropertyMetadata(default, OnMouseEnterCommandChanged));

    public static readonly DependencyProperty MouseLeaveCommandProperty = DependencyProperty.RegisterAttached(
        "MouseLeaveCommand",
        typeof(ICommand),
        typeof(MouseActionBehavior),
        new PropertyMetadata(default, OnMouseLeaveCommandChanged));

    /// <summary>
    /// The accessors accept only UIElement, which matches the changed callbacks: they ignore any
    /// other DependencyObject.
    /// </summary>
    public static void SetMouseLeftDownCommand(UIElement element, ICommand value) =>
        element.SetValue(MouseLeftDownCommandProperty, value);

    public static void SetMouseRightDownCommand(UIElement element, ICommand value) =>
        element.SetValue(MouseRightDownCommandProperty, value);

    /// <summary>
    /// The handlers read the command through these getters when the event fires, so they always run
    /// the element's current value.
    /// </summary>
    public static ICommand GetMouseLeftDownCommand(UIElement element) =>
        (ICommand)element.GetValue(MouseLeftDownCommandProperty);

    public static ICommand GetMouseRightDownCommand(UIElement element) =>
        (ICommand)element.GetValue(MouseRightDownCommandProperty);

    public static void SetMouseLeftUpCommand(UIElement element, ICommand value) =>
        element.SetValue(MouseLeftUpCommandProperty, value);

    public static void SetMouseRightUpCommand(UIElement element, ICommand value) =>
        element.SetValue(MouseRightUpCommandProperty, value);

    public static ICommand GetMouseLeftUpCommand(UIElement element) =>
        (ICommand)element.GetValue(MouseLeftUpCommandProperty);

    public static ICommand GetMouseRightUpCommand(UIElement element) =>
        (ICommand)element.GetValue(MouseRightUpCommandProperty);

    public static void SetMouseEnterCommand(UIElement element, ICommand value) =>
        element.SetValue(MouseEnterCommandProperty, value);

    public static ICommand GetMouseEnterCommand(UIElement element) =>
        (ICommand)element.GetValue(MouseEnterCommandProperty);

    public static void SetMouseLeaveCommand(UIElement element, ICommand value) =>
        element.SetValue(MouseLeaveCommandProperty, value);

    public static ICommand GetMouseLeaveCommand(UIElement element) =>
        (ICommand)element.GetValue(MouseLeaveCommandProperty);

    // --- Changed callbacks ---

    private static void OnMouseLeftDownCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        // Removing first keeps a replacement command from attaching the same static handler twice.
        // Removing a handler that was never attached does nothing.
        el.MouseDown -= Element_MouseLeftDown;
        // Only a non-null ICommand reattaches the handler, which is why the handlers call
        // CanExecute without a null check.
        if (e.NewValue is ICommand) el.MouseDown += Element_MouseLeftDown;
    }

    private static void OnMouseRightDownCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        // Uses the same MouseDown event as the left-button handler. Both handlers may be attached
        // at once, and each filters on ChangedButton.
        el.MouseDown -= Element_MouseRightDown;
        if (e.NewValue is ICommand) el.MouseDown += Element_MouseRightDown;
    }

    private static void OnMouseLeftUpCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        el.MouseUp -= Element_MouseLeftUp;
        if (e.NewValue is ICommand) el.MouseUp += Element_MouseLeftUp;
    }

    private static void OnMouseRightUpCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        el.MouseUp -= Element_MouseRightUp;
        if (e.NewValue is ICommand) el.MouseUp += Element_MouseRightUp;
    }

    private static void OnMouseEnterCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        el.MouseEnter -= Element_MouseEnter;
        if (e.NewValue is ICommand) el.MouseEnter += Element_MouseEnter;
    }

    private static void OnMouseLeaveCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        el.MouseLeave -= Element_MouseLeave;
        if (e.NewValue is ICommand) el.MouseLeave += Element_MouseLeave;
    }

    // --- Event handlers ---

    private static void Element_MouseLeftDown(object sender, MouseButtonEventArgs e)
    {
        // MouseDown also fires for the middle and extra buttons, so only a left press gets past
        // this check.
        if (sender is not UIElement el || e.ChangedButton != MouseButton.Left) return;
        var command = GetMouseLeftDownCommand(el);
        // No parameter is passed: CanExecute and Execute both receive null, so the command must
        // not depend on one.
        if (command.CanExecute(null)) command.Execute(null);
    }

    private static void Element_MouseRightDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not UIElement el || e.ChangedButton != MouseButton.Right) return;
        var command = GetMouseRightDownCommand(el);
        if (command.CanExecute(null)) command.Execute(null);
    }

    private static void Element_MouseLeftUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not UIElement el || e.ChangedButton != MouseButton.Left) return;
        var command = GetMouseLeftUpCommand(el);
        if (command.CanExecute(null)) command.Execute(null);
    }

    private static void Element_MouseRightUp(object sender, MouseButtonEventArgs e)
    {
        // Mirrors the left release handler but accepts only right-button releases arriving through
        // MouseUp.
        if (sender is not UIElement el || e.ChangedButton != MouseButton.Right) return;
        var command = GetMouseRightUpCommand(el);
        if (command.CanExecute(null)) command.Execute(null);
    }

    private static void Element_MouseEnter(object sender, MouseEventArgs e)
    {
        // Enter and leave carry no button, so every such event reaches the command.
        if (sender is not UIElement el) return;
        var command = GetMouseEnterCommand(el);
        if (command.CanExecute(null)) command.Execute(null);
    }

    private static void Element_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is not UIElement el) return;
        var command = GetMouseLeaveCommand(el);
        if (command.CanExecute(null)) command.Execute(null);
    }
}
