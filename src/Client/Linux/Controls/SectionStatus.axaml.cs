/*
 * Shows one of three states for a section: a loading pane, an error pane, or nothing, driven by
 * two boolean styled properties. A change to either flag reruns one visibility calculation, in
 * which an error outranks loading.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;

namespace Dorbeza.Client.Linux.Controls;

/// <summary>
/// Reusable section-level status pane: loading spinner with cancel button,
/// error message with retry button, or hidden.
/// </summary>
public partial class SectionStatus : UserControl
{
    public static readonly StyledProperty<bool> IsLoadingProperty =
        AvaloniaProperty.Register<SectionStatus, bool>(nameof(IsLoading));

    public static readonly StyledProperty<bool> IsErrorProperty =
        AvaloniaProperty.Register<SectionStatus, bool>(nameof(IsError));

    /// <summary>
    /// Only read through the XAML bindings.
    /// </summary>
    public static readonly StyledProperty<string?> ErrorMessageProperty =
        AvaloniaProperty.Register<SectionStatus, string?>("ErrorMessage");

    public static readonly StyledProperty<ICommand?> CancelCommandProperty =
        AvaloniaProperty.Register<SectionStatus, ICommand?>("CancelCommand");

    public static readonly StyledProperty<ICommand?> RefreshCommandProperty =
        AvaloniaProperty.Register<SectionStatus, ICommand?>("RefreshCommand");

    /// <summary>
    /// These getters have no setter, so the flags change only through the styled properties, such
    /// as by a binding or SetValue.
    /// </summary>
    public bool IsLoading => GetValue(IsLoadingProperty);
    public bool IsError => GetValue(IsErrorProperty);
    public string? ErrorMessage { get => GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value); }
    public ICommand? CancelCommand { get => GetValue(CancelCommandProperty); set => SetValue(CancelCommandProperty, value); }
    public ICommand? RefreshCommand { get => GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

    public SectionStatus()
    {
        // Must run before UpdateVisibility, which reads the named panes it assigns.
        InitializeComponent();
        UpdateVisibility();

        // Class handlers receive the changed instance as s, so each control recomputes only its
        // own panes.
        IsLoadingProperty.Changed.AddClassHandler<SectionStatus>((s, _) => s.UpdateVisibility());
        IsErrorProperty.Changed.AddClassHandler<SectionStatus>((s, _) => s.UpdateVisibility());
    }

    /// <summary>
    /// If IsLoading and IsError are both true, the root and error panes show and the loading pane
    /// hides. If both are false, the whole root is hidden.
    /// </summary>
    private void UpdateVisibility()
    {
        RootPane.IsVisible = IsLoading || IsError;
        ErrorPane.IsVisible = IsError;
        LoadingPane.IsVisible = IsLoading && !IsError;
    }
}
