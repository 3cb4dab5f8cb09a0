/*
 * A settings row control that stores header, description, icon and action values as Avalonia
 * styled properties, so markup can set, bind or style them, while the constructor loads the
 * control's layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;

namespace Dorbeza.Client.Linux.Controls
{
    public partial class Setting : UserControl
    {
        public static readonly StyledProperty<string?> HeaderProperty =
            AvaloniaProperty.Register<Setting, string?>(nameof(Header));

        public static readonly StyledProperty<string?> DescriptionProperty =
            AvaloniaProperty.Register<Setting, string?>(nameof(Description));
        
        public static readonly StyledProperty<string?> IconProperty =
            AvaloniaProperty.Register<Setting, string?>(nameof(Icon));
        
        /// <summary>
        /// Typed as object so the action slot can hold any value or control, not just text.
        /// </summary>
        public static readonly StyledProperty<object?> ActionProperty =
            AvaloniaProperty.Register<Setting, object?>(nameof(Action));

        /// <summary>
        /// Setter-only wrapper: writes go to the styled property, and reading must use
        /// GetValue(HeaderProperty).
        /// </summary>
        public string? Header
        {
            set => SetValue(HeaderProperty, value);
        }

        public string? Description
        {
            set => SetValue(DescriptionProperty, value);
        }

        public string? Icon
        {
            set => SetValue(IconProperty, value);
        }

        public object? Action
        {
            set => SetValue(ActionProperty, value);
        }

        public Setting()
        {
            // Loads the paired markup that builds this control's visual content.
            this.InitializeComponent();
        }
    }
}
