/*
 * Avalonia user control that loads its markup on construction and exposes a nullable library model
 * as a bindable styled property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Dorbeza.Client.Linux.Models;

namespace Dorbeza.Client.Linux.Controls.Library
{
    public partial class LibraryControl : UserControl
    {
        public LibraryControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Bindings default to one-way, so values flow from the source into the control, and the
        /// value starts as null until set.
        /// </summary>
        public static readonly StyledProperty<LibraryModel?> LibraryProperty =
            AvaloniaProperty.Register<LibraryControl, LibraryModel?>("Library", defaultValue: null, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public LibraryModel? Library
        {
            get => GetValue(LibraryProperty);
            set => SetValue(LibraryProperty, value);
        }
    }
}
