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
    public static readonly AvaloniaProperty<bool> IsLoadingProperty =
        AvaloniaProperty.Register<SectionStatus, bool>(nameof(IsLoading));

    public static readonly AvaloniaProperty<bool> IsErrorProperty =
        AvaloniaProperty.Register<SectionStatus, bool>(nameof(IsError));

    /// <summary>
    /// Only read through the XAML bindings; no CLR wrapper is declared.
    /// </summary>
    public static readonly AvaloniaProperty<string?> ErrorMessageProperty =
        AvaloniaProperty.Register<SectionStatus, string?>("ErrorMessage");

    public static readonly AvaloniaProperty<ICommand?> CancelCommandProperty =
        AvaloniaProperty.Register<SectionStatus, ICommand?>("CancelCommand");

    public static readonly AvaloniaProperty<ICommand?> RefreshCommandProperty =
        AvaloniaProperty.Register<SectionStatus, ICommand?>("RefreshCommand");

    public bool IsLoading => GetValue(IsLoadingProperty);
    public bool IsError => GetValue(IsErrorProperty);

    public SectionStatus()
    {
        InitializeComponent();
        // Applies the initial state, both flags false, so the pane starts hidden before any change
        // notification.
        UpdateVisibility();

        // Class handlers are static per type, so each new instance registers them again; a flag
        // change then calls UpdateVisibility once per instance ever created.
        IsLoadingProperty.Changed.AddClassHandler<SectionStatus>((s, _) => s.UpdateVisibility());
        IsErrorProperty.Changed.AddClassHandler<SectionStatus>((s, _) => s.UpdateVisibility());
    }

    private void UpdateVisibility()
    {
        RootPane.IsVisible = IsLoading || IsError;
        ErrorPane.IsVisible = IsError;
        // Error takes precedence: with both flags set, only the error pane shows and the cancel
        // button is hidden.
        LoadingPane.IsVisible = IsLoading && !IsError;
    }
}
