/*
 * Shows an image with rounded corners, taken either from a directly set Source or loaded from the
 * primary image URI of an ImageSet. Setting ImageSet starts an asynchronous load through the
 * ImageManager service, and the loaded stream becomes a Bitmap assigned to Source. Changes to
 * Source, Stretch and StretchDirection invalidate measure and render, so layout sizes the control
 * from the image's dimensions and Render fills a centered rounded rectangle with an image brush. A
 * load that finishes after a newer ImageSet was assigned is discarded, so only the latest set can
 * change Source.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Avalonia.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Services;

namespace Dorbeza.Client.Linux.Controls;

/// <summary>
/// A control that displays an image.
/// </summary>
public class MuseImage : Control
{
    /// <summary>
    /// Defines the <see cref="CornerRadius"/> property.
    /// </summary>
    public static readonly StyledProperty<float> CornerRadiusProperty =
        AvaloniaProperty.Register<MuseImage, float>(nameof(CornerRadius));

    /// <summary>
    /// Defines the ImageSet property.
    /// </summary>
    public static readonly StyledProperty<ImageSet> ImageSetProperty =
        AvaloniaProperty.Register<MuseImage, ImageSet>(nameof(ImageSet));

    public ImageSet ImageSet
    {
        get => GetValue(ImageSetProperty);
        set => SetValue(ImageSetProperty, value);
    }
    
    /// <summary>
    /// Defines the <see cref="Source"/> property.
    /// </summary>
    public static readonly StyledProperty<IImage?> SourceProperty =
        AvaloniaProperty.Register<MuseImage, IImage?>(nameof(Source));

    /// <summary>
    /// Defines the <see cref="Stretch"/> property.
    /// </summary>
    public static readonly StyledProperty<Stretch> StretchProperty =
        AvaloniaProperty.Register<MuseImage, Stretch>(nameof(Stretch), Stretch.Uniform);

    /// <summary>
    /// Defines the <see cref="StretchDirection"/> property.
    /// </summary>
    public static readonly StyledProperty<StretchDirection> StretchDirectionProperty =
        AvaloniaProperty.Register<MuseImage, StretchDirection>(
            nameof(StretchDirection),
            defaultValue: StretchDirection.Both);

    /// <summary>
    /// Used as both corner radii of the rectangle filled in Render.
    /// </summary>
    public float CornerRadius
    {
        get
        {
            return this.GetValue(CornerRadiusProperty);
        }
        set
        {
            SetValue(CornerRadiusProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the image that will be displayed.
    /// </summary>
    [Content]
    public IImage? Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>
    /// Gets or sets a value controlling how the image will be stretched.
    /// </summary>
    public Stretch Stretch
    {
        get => GetValue(StretchProperty);
        set => SetValue(StretchProperty, value);
    }

    /// <summary>
    /// Gets a value controlling in what scaling scenarios the image will be
    /// stretched.
    /// </summary>
    public StretchDirection StretchDirection => GetValue(StretchDirectionProperty);
    /// <summary>
    /// Runs once for the type, so the property effects and the ImageSet subscription cover every
    /// instance.
    /// </summary>
    static MuseImage()
    {
        AffectsRender<MuseImage>(SourceProperty, StretchProperty, StretchDirectionProperty);
        AffectsMeasure<MuseImage>(SourceProperty, StretchProperty, StretchDirectionProperty);
        AutomationProperties.ControlTypeOverrideProperty.OverrideDefaultValue<MuseImage>(AutomationControlType.Image);
        // The handler fires for every MuseImage whose ImageSet changes and starts a
        // fire-and-forget load on that instance; failures are handled inside LoadImageAsync.
        ImageSetProperty.Changed.Subscribe(x =>
        {
            ((MuseImage)x.Sender).LoadImageAsync(x.NewValue.Value);
        });
    }
    public MuseImage()
    {
        // Smooths bitmaps that Render scales up or down to fit the bounds.
        RenderOptions.SetBitmapInterpolationMode(this, BitmapInterpolationMode.HighQuality);
    }
    /// <inheritdoc/>
    public override void Render(DrawingContext context)
    {
        var source = Source;

        if (source != null)
        {
            // Nothing is drawn when either dimension of the bounds is zero.
            if (Bounds.Width > 0)
            {
                if (Bounds.Height > 0)
                {
                    var viewPort = new Rect(Bounds.Size);
                    var sourceSize = source.Size;

                    // Example: bounds 200x100 with a 400x400 source under Uniform and Both gives a
                    // scale of min(0.5, 0.25) = 0.25, so the scaled size is 100x100, centered at x
                    // = 50, y = 0.
                    var scale    = Stretch.CalculateScaling(Bounds.Size, sourceSize, StretchDirection);
                    var scaledSize = sourceSize * scale;
                    // The intersection clips the destination to the control when the scaled image
                    // is larger than the bounds, as with UniformToFill.
                    var destRect = viewPort
                        .CenterRect(new Rect(scaledSize))
                        .Intersect(viewPort);
                    // Source must be a Bitmap here; any other IImage makes this cast throw.
                    var imgBrush = new ImageBrush((Bitmap)source);
                    context.FillRectangle(imgBrush, destRect, CornerRadius);   
                }
            }
        }
    }
    /// <summary>
    /// A default ImageSet clears the image. The first attempt may use the cache; any exception
    /// triggers one retry with noCache set, and Source is cleared if that retry also throws.
    /// </summary>
    async void LoadImageAsync(ImageSet imageSet)
    {
        if (imageSet == default)
        {
            Source = null;
            return;
        }
        // The service is resolved from the application container on each load.
        var imageManager = CoreApp.Instance.Services.GetRequiredService<ImageManager>();
        try
        {
            await SetImageAsync(imageManager, imageSet, false);
        }
        catch (Exception)
        {
            try
            {
                await SetImageAsync(imageManager, imageSet, true);
            }
            catch (Exception)
            {
                Source = null;
            }
        }
    }
    async Task SetImageAsync(ImageManager imageManager, ImageSet imageSet, bool noCache)
    {
        // The stream is disposed when the block ends, after the Bitmap has been built from it.
        await using (Stream? imageStream =
                     (await imageManager.LoadImageStreamAsync(imageSet.PrimaryImageUri, noCache)))
        {
            // A newer ImageSet was set while this one loaded; only its own load sets Source.
            if (imageSet != ImageSet)
                return;

            // A null stream from the manager means no image, so any previous one is cleared.
            if (imageStream is null)
            {
                Source = null;
                return;
            }

            Source = new Bitmap(imageStream);
        }
    }
    /// <inheritdoc/>
    protected override Size MeasureOverride(Size availableSize)
    {
        var source = Source;
        var result = new Size();

        if (source != null)
        {
            // With unbounded available space this returns the image's natural size; otherwise the
            // size follows Stretch and StretchDirection.
            result = Stretch.CalculateSize(availableSize, source.Size, StretchDirection);
        }

        return result;
    }

    /// <inheritdoc/>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var source = Source;

        if (source != null)
        {
            var sourceSize = source.Size;

            // Arrange always uses StretchDirection.Both, whatever the StretchDirection property
            // holds.
            return Stretch.CalculateSize(
                finalSize,
                sourceSize,
                StretchDirection.Both);
        }
        else
        {
            return default;
        }
    }

    /// <summary>
    /// Returning true keeps the image from being mirrored in right-to-left layouts.
    /// </summary>
    protected override bool BypassFlowDirectionPolicies => true;
}
