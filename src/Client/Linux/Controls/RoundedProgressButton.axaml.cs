/*
 * A rounded Avalonia button that shows a product's download lifecycle. From the download state it
 * picks which child button is visible (get, pause/resume or uninstall), sets a localized tooltip
 * and shows a determinate or indeterminate progress ring. Changes to Label, Product or
 * DownloadState rerun the whole state update, while IsIndeterminate and DownloadProgress changes
 * only refresh the ring. Clicks either cancel a running cancellable async command or execute it
 * with CommandParameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using MuseHub.Core.Downloader;

namespace Dorbeza.Client.Linux.Controls;

public partial class RoundedProgressButton : UserControl {
    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<RoundedProgressButton, string>("Label", null, false, BindingMode.OneWay,
            null, null, false);

    public string Label {
        set => SetValue(LabelProperty, value);
    }

    public static readonly StyledProperty<string> ProductProperty =
        AvaloniaProperty.Register<RoundedProgressButton, string>("Product", null, false, BindingMode.OneWay,
            null, null, false);

    public string Product => GetValue(ProductProperty);

    public static readonly StyledProperty<IAsyncRelayCommand> CommandProperty =
        AvaloniaProperty.Register<RoundedProgressButton, IAsyncRelayCommand>("Command", null, false, BindingMode.OneWay,
            null, null, false);

    public IAsyncRelayCommand Command => GetValue(CommandProperty);

    public static readonly StyledProperty<object> CommandParameterProperty =
        AvaloniaProperty.Register<RoundedProgressButton, object>("CommandParameter", null, false, BindingMode.OneWay,
            null, null, false);

    public object CommandParameter {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public static readonly StyledProperty<DownloadState> DownloadStateProperty =
        AvaloniaProperty.Register<RoundedProgressButton, DownloadState>("DownloadState", DownloadState.None,
            false, BindingMode.OneWay, null, null, false);

    public DownloadState DownloadState => GetValue(DownloadStateProperty);

    public static readonly StyledProperty<bool> IsIndeterminateProperty =
        AvaloniaProperty.Register<RoundedProgressButton, bool>("IsIndeterminate", false, false, BindingMode.OneWay,
            null, null, false);

    public bool IsIndeterminate => GetValue(IsIndeterminateProperty);

    public static readonly StyledProperty<double> DownloadProgressProperty =
        AvaloniaProperty.Register<RoundedProgressButton, double>("DownloadProgress", 0.0, false, BindingMode.OneWay,
            null, null, false);

    public double DownloadProgress => GetValue(DownloadProgressProperty);
    /// <summary>
    /// Tooltip text built by UpdateState: for Paused with a product, the localized "Resume" text, a
    /// space, then the product name.
    /// </summary>
    public string DescriptiveString { get; private set; }

    /// <summary>
    /// Class handlers are registered once for the type and fire for every instance whose property
    /// changes.
    /// </summary>
    static RoundedProgressButton() {
        LabelProperty.Changed.AddClassHandler<RoundedProgressButton>((s, e) => s.DownloadStatePropertyChanged(e));
        ProductProperty.Changed.AddClassHandler<RoundedProgressButton>((s, e) => s.DownloadStatePropertyChanged(e));
        DownloadStateProperty.Changed.AddClassHandler<RoundedProgressButton>((s, e) =>
            s.DownloadStatePropertyChanged(e));
        IsIndeterminateProperty.Changed.AddClassHandler<RoundedProgressButton>((s, e) =>
            s.UpdateProgressRing());
        DownloadProgressProperty.Changed.AddClassHandler<RoundedProgressButton>((s, e) => s.UpdateProgressRing());
    }

    public RoundedProgressButton() {
        // Must run before UpdateState, which reads and writes the named child controls created
        // here.
        InitializeComponent();
        // Renders the default state, None, so the get button shows and both rings are hidden
        // before any binding arrives.
        UpdateState();
    }

    /// <summary>
    /// All the child buttons share this one handler. A running command that can be cancelled is
    /// cancelled. Otherwise it runs only if CanExecute allows it. With no command bound, a click
    /// does nothing.
    /// </summary>
    private void ButtonInvoked(object sender, RoutedEventArgs e) {
        if (Command == null) {
            return;
        }

        if (Command.IsRunning && Command.CanBeCanceled) {
            Command.Cancel();
        } else if (Command.CanExecute(CommandParameter)) {
            Command.Execute(CommandParameter);
        }
    }

    private void DownloadStatePropertyChanged(AvaloniaPropertyChangedEventArgs e) {
        // Skips the full redraw when a change event carries an equal value; the static Equals also
        // handles null on either side.
        if (Equals(e.OldValue, e.NewValue)) {
            return;
        }

        UpdateState();
    }

    private void UpdateState() {
        // The space is added only when a product exists, so an empty or null product leaves just
        // the verb with no trailing space.
        var productString = string.IsNullOrEmpty(Product) ? string.Empty : " " + Product;
        // Refreshed on every state change, because ring visibility depends on DownloadState as
        // well as on progress.
        UpdateProgressRing();
        switch (DownloadState) {
            case DownloadState.None:
                DescriptiveString = L.Localized("Download") + productString;
                UninstallButton.IsVisible = false;
                GetButton.IsVisible = true;
                PauseResumeButton.IsVisible = false;
                break;
            case DownloadState.Downloading:
                DescriptiveString = L.Localized("Stop") + productString;
                UninstallButton.IsVisible = false;
                GetButton.IsVisible = false;
                PauseResumeButton.IsVisible = true;
                PauseResumeButtonIcon.Value = "fa-solid fa-stop";
                break;
            case DownloadState.Installing:
                // Installing has no action, so the tooltip is just the product name, taken
                // unformatted.
                DescriptiveString = Product;
                UninstallButton.IsVisible = false;
                GetButton.IsVisible = false;
                PauseResumeButton.IsVisible = false;
                break;
            case DownloadState.Installed:
                DescriptiveString = L.Localized("Uninstall") + productString;
                UninstallButton.IsVisible = true;
                GetButton.IsVisible = false;
                PauseResumeButton.IsVisible = false;
                break;
            case DownloadState.Paused:
                DescriptiveString = L.Localized("Resume") + productString;
                UninstallButton.IsVisible = false;
                GetButton.IsVisible = false;
                PauseResumeButton.IsVisible = true;
                PauseResumeButtonIcon.Value = "fa-solid fa-play";
                break;
        }

        ToolTip.SetTip(this, DescriptiveString);
    }

    private void UpdateProgressRing() {
        // The ring is shown for Downloading, Installing and Paused, and for any other value except
        // None and Installed.
        var showRing = DownloadState is not DownloadState.None and not DownloadState.Installed;
        // Downloading with progress exactly 0 waits on an indeterminate ring; at 0.4 it shows a
        // determinate ring. Installing is always indeterminate, and Paused keeps a determinate
        // ring at its last progress.
        var needsIndeterminate = DownloadState is DownloadState.Downloading
            ? DownloadProgress == 0
            : DownloadState is DownloadState.Installing;
        // IsIndeterminate overrides the state and forces a spinning ring even for None or
        // Installed.
        if (IsIndeterminate) {
            showRing = true;
            needsIndeterminate = true;
        }

        if (!showRing) {
            IndeterminateProgressRing.IsEnabled = false;
            IndeterminateProgressRing.IsVisible = false;
            ProgressRing.IsEnabled = false;
            ProgressRing.IsVisible = false;
            return;
        }

        // The value is set before choosing a ring, so the determinate ring already holds the
        // current progress when it becomes visible.
        ProgressRing.Value = DownloadProgress;

        // Exactly one of the two rings is enabled and visible at a time.
        if (needsIndeterminate) {
            IndeterminateProgressRing.IsEnabled = true;
            IndeterminateProgressRing.IsVisible = true;
            ProgressRing.IsEnabled = false;
            ProgressRing.IsVisible = false;
        } else {
            IndeterminateProgressRing.IsEnabled = false;
            IndeterminateProgressRing.IsVisible = false;
            ProgressRing.IsEnabled = true;
            ProgressRing.IsVisible = true;
        }
    }
}
