/*
 * Renders the library's abstract drawing calls onto a SkiaSharp canvas. An instance either owns an
 * SKSurface of its own size, made by the public constructor, or draws onto a GcSkiaBitmap's
 * SKBitmap through the internal constructor, and the export and font-cache members branch on which
 * of the two it has. Shapes, paths and images each build a short-lived SKPaint from the current
 * blend mode, antialias flag and resize quality, then call the matching canvas method. Text
 * layouts are drawn run by run, with strikethrough and underline merged across runs. Clips and
 * transparency layers share the canvas save stack, so they must be removed in reverse order, and
 * after each restore the stored transform is reapplied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Skia.Localization;
using GrapeCity.Documents.SkiaInterop;
using GrapeCity.Documents.Text;
using SkiaSharp;

#nullable disable
namespace GrapeCity.Documents.Imaging.Skia
{
  /// <summary>
  /// Implements <see cref="T:GrapeCity.Documents.Drawing.GcGraphics" /> for the <see cref="T:SkiaSharp.SKCanvas" />.
  /// </summary>
  public partial class GcSkiaGraphics : GcGraphics
  {
    /// <summary>
    /// Surface created by the public constructor; it stays null when drawing onto a GcSkiaBitmap,
    /// which is why every export method checks bitmap before reading from it.
    /// </summary>
    private SKSurface surface;
    /// <summary>
    /// Target of all drawing: either the surface's own canvas or a new SKCanvas wrapping the
    /// bitmap's pixels. Dispose disposes it and sets it to null.
    /// </summary>
    private SKCanvas canvas;
    /// <summary>
    /// Set only by the internal constructor; while non-null, exports and the font cache are
    /// delegated to this bitmap.
    /// </summary>
    private GcSkiaBitmap bitmap;
    /// <summary>
    /// Font cache used only when there is no bitmap. The FontCache setter adds a reference on
    /// assignment and releases the previous one, and Dispose releases it.
    /// </summary>
    private SkiaFontCache ownFontCache;
    private LicenseState license;
    /// <summary>
    /// One entry per PushTransparencyLayer, removed last-in first-out by PopTransparencyLayer; each
    /// entry holds the blend mode to restore and the canvas save count expected at pop time.
    /// </summary>
    private readonly List<GcSkiaGraphics.LayerState> layers = new List<GcSkiaGraphics.LayerState>();
    /// <summary>
    /// Mirror of the canvas matrix. Canvas.Restore resets the matrix to its value at the matching
    /// save, so PopTransparencyLayer and InternalRemoveClip push this value back onto the canvas.
    /// </summary>
    private Matrix3x2 transform = Matrix3x2.Identity;
    /// <summary>
    /// Library-level blend mode reported by GetBlendMode; SetBlendMode keeps it in step with
    /// skBlendMode.
    /// </summary>
    private BlendMode blendMode;
    /// <summary>
    /// Starts at Medium, which GetInterpolationMode reports as Linear; InternalDrawImage casts it
    /// straight to SKFilterQuality.
    /// </summary>
    private ResizeQuality resizeQuality = ResizeQuality.Medium;
    /// <summary>
    /// Skia blend mode copied into every paint this class creates, so a change applies to all later
    /// drawing.
    /// </summary>
    private SKBlendMode skBlendMode = SKBlendMode.SrcOver;
    private readonly int width;
    private readonly int height;
    private readonly bool opaque;
    /// <summary>
    /// When true, paints are left without antialiasing; InternalDrawTextLayoutAsPath clears it for
    /// the duration of the call.
    /// </summary>
    private bool aliased;
    /// <summary>
    /// Lookup from a BlendMode value, used as an array index, to the Skia blend mode used in
    /// paints.
    /// </summary>
    private static readonly SKBlendMode[] BlendModeMap;

    static GcSkiaGraphics()
    {
      // Sized by the number of BlendMode names and indexed by casting the enum to int in
      // SetBlendMode, so each slot must match the numeric value of the enum member it stands for.
      SKBlendMode[] map = new SKBlendMode[Enum.GetNames(typeof (BlendMode)).Length];
      map[0] = SKBlendMode.SrcOver;
      map[1] = SKBlendMode.Multiply;
      map[2] = SKBlendMode.Screen;
      map[3] = SKBlendMode.Overlay;
      map[4] = SKBlendMode.Darken;
      map[5] = SKBlendMode.Lighten;
      map[6] = SKBlendMode.ColorDodge;
      map[7] = SKBlendMode.ColorBurn;
      map[8] = SKBlendMode.HardLight;
      map[9] = SKBlendMode.SoftLight;
      map[10] = SKBlendMode.Difference;
      map[11] = SKBlendMode.Exclusion;
      map[12] = SKBlendMode.Hue;
      map[13] = SKBlendMode.Saturation;
      map[14] = SKBlendMode.Color;
      map[15] = SKBlendMode.Luminosity;
      GcSkiaGraphics.BlendModeMap = map;
    }

    /// <summary>
    /// NoInlining keeps this method as a real stack frame, so Assembly.GetCallingAssembly returns
    /// the assembly that called it rather than one further up the stack.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetLicenseKey(string key)
    {
      // The calling assembly is analyzed first, the key format is checked, and only then is the
      // key registered for every instance in the process.
      bool generatingDocument = LicenseValidator.AnalyzeLicenseRuntime(Assembly.GetCallingAssembly(), false);
      LicenseValidator.CheckKeyFormat(generatingDocument, key, true);
      LicenseManager.AddGlobalLicense(key, generatingDocument);
    }

    /// <summary>
    /// Unlike SetLicenseKey, the result is stored on this instance only and is later copied onto
    /// the bitmaps and images it exports.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyLicenseKey(string key)
    {
      bool generatingDocument = LicenseValidator.AnalyzeLicenseRuntime(Assembly.GetCallingAssembly(), false);
      LicenseValidator.CheckKeyFormat(generatingDocument, key, true);
      this.license = LicenseManager.TweakLicense(key, generatingDocument);
    }

    [Browsable(false), DebuggerBrowsable(DebuggerBrowsableState.Never), EditorBrowsable(EditorBrowsableState.Never)]
    public bool IsLicensed => LicenseManager.IsValid(this.license);

    internal LicenseState LicenseHandle
    {
      get => this.license;
      set => this.license = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:GrapeCity.Documents.Imaging.Skia.GcSkiaGraphics" /> class.
    /// </summary>
    /// <param name="width">The width of the surface in pixels.</param>
    /// <param name="height">The height of the surface in pixels.</param>
    /// <param name="opaque">True to create an opaque surface. The default value is False.</param>
    /// <param name="backColor">The background color used to clear the surface.</param>
    public GcSkiaGraphics(int width, int height, bool opaque = false, Color? backColor = null)
    {
      // A zero or negative dimension is rejected before any Skia allocation is attempted.
      if (width <= 0 || height <= 0)
        throw new Exception(Strings.ZeroImageSize);
      // Multiplied as long so the product cannot wrap: 50000 × 50000 is 2,500,000,000, which
      // overflows int but is caught here and rejected by the limit check.
      long pixelCount = (long) width * height;
      if (pixelCount > 536870911L)
        throw new Exception(string.Format(Strings.TooManyPixels, pixelCount, 536870911, nameof (GcSkiaGraphics)));
      // An opaque surface uses the Opaque alpha type and ignores alpha; otherwise pixels are
      // premultiplied. The platform's native color type is used rather than a fixed byte order.
      SKSurface skSurface = SKSurface.Create(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, opaque ? SKAlphaType.Opaque : SKAlphaType.Premul));
      this.surface = skSurface;
      this.canvas = skSurface.Canvas;
      this.width = width;
      this.height = height;
      this.opaque = opaque;
      // Without a background color the surface is left as Skia created it.
      if (!backColor.HasValue)
        return;
      this.canvas.Clear(SkiaConverters.ToSkiaColor(backColor.Value));
    }

    /// <summary>
    /// Binds to an existing bitmap: the license is taken from the bitmap, the bitmap is pointed
    /// back at this graphics, and drawing goes straight into its SKBitmap. No surface is created.
    /// </summary>
    internal GcSkiaGraphics(GcSkiaBitmap bitmap)
    {
      LicenseManager.b(bitmap.License);
      this.bitmap = bitmap;
      this.license = bitmap.License;
      // Back link that Dispose clears, so the bitmap no longer refers to a disposed graphics.
      bitmap.Graphics = this;
      this.canvas = new SKCanvas(bitmap.SKBitmap);
      this.width = bitmap.PixelWidth;
      this.height = bitmap.PixelHeight;
      this.opaque = bitmap.Opaque;
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      // Managed resources are released only on an explicit Dispose, not from a finalizer.
      if (!disposing)
        return;
      // In bitmap mode the font cache belongs to the bitmap, so only the back link is cleared; in
      // surface mode the graphics holds its own cache reference and releases it.
      if (this.bitmap != null)
      {
        this.bitmap.Graphics = null;
        this.bitmap = null;
      }
      else
      {
        this.ownFontCache?.ReleaseReference();
        this.ownFontCache = null;
      }
      // The canvas is disposed in both modes; the surface exists only in surface mode, and the
      // null-conditional calls make a second Dispose harmless.
      this.canvas?.Dispose();
      this.canvas = null;
      this.surface?.Dispose();
      this.surface = null;
    }

    /// <summary>Gets the canvas that this <see cref="T:GrapeCity.Documents.Imaging.Skia.GcSkiaGraphics" /> is drawing on.</summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public SKCanvas SKCanvas => this.canvas;

    /// <summary>Gets the width of the graphics.</summary>
    public int Width => this.width;

    /// <summary>Gets the height of the graphics.</summary>
    public int Height => this.height;

    /// <summary>Gets a value indicating whether the surface is opaque.</summary>
    public bool Opaque => this.opaque;

    /// <summary>
    /// Gets or sets the resolution (in pixels/inch) to use for this <see cref="T:GrapeCity.Documents.Imaging.Skia.GcSkiaGraphics" /> object.
    /// Note: this value is meaningless and cannot be changed.
    /// </summary>
    public override float Resolution
    {
      // The resolution is fixed at 96 pixels per inch; the setter accepts only 96 and throws on
      // any other value.
      get => 96f;
      set
      {
        if (value != 96f)
          throw new Exception(string.Format(GrapeCity.Documents.Imaging.Localization.Strings.gn, (object) nameof (GcSkiaGraphics)));
      }
    }

    /// <summary>
    /// Gets the horizontal and vertical resolution (in pixels/inch) of the underlying surface onto which this <see cref="T:GrapeCity.Documents.Imaging.Skia.GcSkiaGraphics" /> draws.
    /// The value is NULL if the underlying surface does not support resolution.
    /// </summary>
    public override float? SurfaceResolution => new float?(96f);

    /// <summary>Gets or sets the transform matrix in graphical units.</summary>
    public override Matrix3x2 Transform
    {
      get => this.transform;
      set
      {
        // Returns before the disposed check, so assigning the current matrix is a no-op even after
        // Dispose.
        if (this.transform == value)
          return;
        this.CheckDisposed();
        // The matrix is validated before the canvas is touched, so a rejected value leaves both
        // the canvas and the stored transform unchanged.
        NumberChecks.CheckMatrix(value);
        this.canvas.SetMatrix(SkiaConverters.ToSkiaMatrix(value));
        this.transform = value;
      }
    }

    /// <summary>
    /// Read by every paint factory here; true leaves IsAntialias at its default.
    /// </summary>
    public bool Aliased
    {
      get => this.aliased;
      set => this.aliased = value;
    }

    /// <summary>
    /// Also changed by SetInterpolationMode, which maps interpolation modes onto these levels.
    /// </summary>
    public ResizeQuality ResizeQuality
    {
      get => this.resizeQuality;
      set => this.resizeQuality = value;
    }

    /// <summary>
    /// In bitmap mode the cache is read from and written to the bitmap; otherwise ownFontCache is
    /// used.
    /// </summary>
    public SkiaFontCache FontCache
    {
      get => this.bitmap?.FontCache ?? this.ownFontCache;
      set
      {
        this.CheckDisposed();
        if (this.bitmap != null)
        {
          this.bitmap.FontCache = value;
        }
        else
        {
          // Reference swap: assigning the same cache returns early so its count is not released
          // and re-added. Otherwise the old cache is released and the new one gets a reference;
          // null is allowed.
          SkiaFontCache current = this.ownFontCache;
          if (current == value)
            return;
          current?.ReleaseReference();
          this.ownFontCache = value;
          value?.AddRef();
        }
      }
    }

    /// <summary>Clears the bitmap.</summary>
    /// <param name="color">The background color.</param>
    public void Clear(Color color)
    {
      // Replaces every pixel, including alpha, regardless of the current clip or transform state
      // recorded here.
      this.CheckDisposed();
      this.canvas.Clear(SkiaConverters.ToSkiaColor(color));
    }

    /// <summary>
    /// Copies pixels into a new GcBitmap. An optional clip rectangle limits the copy; the bitmap
    /// mode delegates to the bitmap's own export.
    /// </summary>
    public GcBitmap ToGcBitmap(Rectangle? clipRect = null)
    {
      this.CheckDisposed();
      if (this.bitmap != null)
        return this.bitmap.ToGcBitmap(clipRect);
      int srcX = 0;
      int srcY = 0;
      int pixelWidth = this.width;
      int pixelHeight = this.height;
      // The clip is cut to the surface size and then shifted by its origin. With a 100×80 surface
      // and clip (10, 20, 50, 200): width min(100, 60) − 10 = 50, height min(80, 220) − 20 = 60,
      // and the read starts at (10, 20).
      if (clipRect.HasValue)
      {
        Rectangle rectangle = clipRect.Value;
        pixelWidth = Math.Min(pixelWidth, rectangle.Right);
        pixelHeight = Math.Min(pixelHeight, rectangle.Bottom);
        if (rectangle.X >= 0)
        {
          pixelWidth -= rectangle.X;
          srcX = rectangle.X;
        }
        if (rectangle.Y >= 0)
        {
          pixelHeight -= rectangle.Y;
          srcY = rectangle.Y;
        }
        // A clip lying wholly outside the surface leaves a zero or negative size and throws
        // instead of producing an empty bitmap.
        if (pixelWidth <= 0 || pixelHeight <= 0)
          throw new Exception(Strings.ZeroImageSize);
      }
      LicenseManager.b(this.license);
      // The new bitmap carries this instance's license state.
      GcBitmap gcBitmap = new GcBitmap(pixelWidth, pixelHeight, this.opaque, 96f, 96f, false)
      {
        License = this.license
      };
      // Bgra8888 is 4 bytes per pixel, so the row stride is pixelWidth << 2 (50 pixels → 200
      // bytes). Unpremul asks ReadPixels to convert from the surface's premultiplied data for
      // non-opaque output.
      SKImageInfo dstInfo = new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Bgra8888, this.opaque ? SKAlphaType.Opaque : SKAlphaType.Unpremul);
      this.surface.ReadPixels(dstInfo, gcBitmap.RawData, pixelWidth << 2, srcX, srcY);
      return gcBitmap;
    }

    /// <summary>
    /// Draws the surface data onto a <see cref="T:GrapeCity.Documents.Imaging.GcBitmap" />.
    /// </summary>
    /// <param name="bmp">The bitmap to draw to. The bitmap data will be (re)created if necessary.</param>
    /// <param name="clipRect">The region to draw in the surface. The default value is Null, which means the entire surface is drawn.</param>
    public void ToGcBitmap(GcBitmap bmp, Rectangle? clipRect = null)
    {
      // Same clip arithmetic as the overload above, but fills the caller's bitmap, re-creating its
      // storage at the clipped size.
      if (bmp == null)
        throw new ArgumentNullException(nameof (bmp));
      this.CheckDisposed();
      if (this.bitmap != null)
      {
        this.bitmap.ToGcBitmap(bmp, clipRect);
      }
      else
      {
        int srcX = 0;
        int srcY = 0;
        int pixelWidth = this.width;
        int pixelHeight = this.height;
        if (clipRect.HasValue)
        {
          Rectangle rectangle = clipRect.Value;
          pixelWidth = Math.Min(pixelWidth, rectangle.Right);
          pixelHeight = Math.Min(pixelHeight, rectangle.Bottom);
          if (rectangle.X >= 0)
          {
            pixelWidth -= rectangle.X;
            srcX = rectangle.X;
          }
          if (rectangle.Y >= 0)
          {
            pixelHeight -= rectangle.Y;
            srcY = rectangle.Y;
          }
          if (pixelWidth <= 0 || pixelHeight <= 0)
            throw new Exception(Strings.ZeroImageSize);
        }
        // This instance's license state is used, or the target bitmap's license when this one has
        // none.
        LicenseManager.b(this.license ?? bmp.License);
        bmp.CreateImage(pixelWidth, pixelHeight, this.opaque, 96f, 96f);
        SKImageInfo dstInfo = new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Bgra8888, this.opaque ? SKAlphaType.Opaque : SKAlphaType.Unpremul);
        this.surface.ReadPixels(dstInfo, bmp.RawData, pixelWidth << 2, srcX, srcY);
      }
    }

    /// <summary>
    /// Returns a GcSkiaImage snapshot of the surface, or of a clipped part of it, tagged with this
    /// instance's license.
    /// </summary>
    public GcSkiaImage ToSkiaImage(Rectangle? clipRect = null)
    {
      this.CheckDisposed();
      if (this.bitmap != null)
        return this.bitmap.ToSkiaImage(clipRect);
      LicenseManager.b(this.license);
      SKSurface skSurface = this.surface;
      SKImage snapshot;
      if (!clipRect.HasValue)
      {
        // With no clip the whole surface is snapshotted.
        snapshot = skSurface.Snapshot();
      }
      else
      {
        Rectangle rectangle = clipRect.Value;
        int x = 0;
        int y = 0;
        int clipWidth = Math.Min(this.width, rectangle.Right);
        int clipHeight = Math.Min(this.height, rectangle.Bottom);
        if (rectangle.X >= 0)
        {
          clipWidth -= rectangle.X;
          x = rectangle.X;
        }
        if (rectangle.Y >= 0)
        {
          clipHeight -= rectangle.Y;
          y = rectangle.Y;
        }
        if (clipWidth <= 0 || clipHeight <= 0)
          throw new Exception(Strings.ZeroImageSize);
        // SKRectI takes left, top, right and bottom, so the clipped size is added back to the
        // origin: origin (10, 20) with size 50×60 gives (10, 20, 60, 80).
        snapshot = skSurface.Snapshot(new SKRectI(x, y, x + clipWidth, y + clipHeight));
      }
      return new GcSkiaImage(snapshot)
      {
        License = this.license
      };
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override GcGraphicsFeatures Features => GcGraphicsFeatures.TransparencyLayers | GcGraphicsFeatures.Path;

    /// <summary>
    /// Specifies whether a blend mode is supported for this <see cref="T:GrapeCity.Documents.Imaging.Skia.GcSkiaGraphics" />.
    /// </summary>
    /// <param name="blendMode">The <see cref="T:GrapeCity.Documents.Drawing.BlendMode" />.</param>
    /// <returns>
    /// True if the specified <see cref="T:GrapeCity.Documents.Drawing.BlendMode" /> is supported and false if it is not.
    /// If blend modes are not supported, PushTransparencyLayer is either ignored or can be used to render group objects, using the Opacity.
    /// </returns>
    public override bool IsBlendModeSupported(BlendMode blendMode) => true;

    /// <summary>
    /// Returns the library-level value kept by SetBlendMode, not a reverse lookup of the Skia mode.
    /// </summary>
    protected override BlendMode GetBlendMode() => this.blendMode;

    /// <summary>
    /// The enum is cast straight to an index into BlendModeMap, so both fields change together and
    /// every paint created afterwards uses the new Skia mode.
    /// </summary>
    protected override void SetBlendMode(BlendMode value)
    {
      this.skBlendMode = GcSkiaGraphics.BlendModeMap[(int) value];
      this.blendMode = value;
    }

    /// <summary>
    /// Only the three modes that SetInterpolationMode maps to a distinct ResizeQuality are reported
    /// as supported.
    /// </summary>
    public override bool IsInterpolationModeSupported(InterpolationMode interpolationMode) => interpolationMode == InterpolationMode.NearestNeighbor || interpolationMode == InterpolationMode.Linear || interpolationMode == InterpolationMode.Cubic;

    /// <summary>
    /// NearestNeighbor maps to None and Cubic to High; Linear and any other value fall to Medium.
    /// </summary>
    protected override void SetInterpolationMode(InterpolationMode value)
    {
      switch (value)
      {
        case InterpolationMode.NearestNeighbor:
          this.resizeQuality = ResizeQuality.None;
          break;
        case InterpolationMode.Cubic:
          this.resizeQuality = ResizeQuality.High;
          break;
        default:
          this.resizeQuality = ResizeQuality.Medium;
          break;
      }
    }

    /// <summary>
    /// Inverse of SetInterpolationMode: Medium, and any level other than None or High, reads back
    /// as Linear, so the three supported modes round-trip.
    /// </summary>
    protected override InterpolationMode GetInterpolationMode()
    {
      switch (this.resizeQuality)
      {
        case ResizeQuality.None:
          return InterpolationMode.NearestNeighbor;
        case ResizeQuality.High:
          return InterpolationMode.Cubic;
        default:
          return InterpolationMode.Linear;
      }
    }

    /// <summary>
    /// Opens an offscreen layer whose paint carries the current blend mode and the opacity; both
    /// are applied only when the layer is composited back at pop time.
    /// </summary>
    public override void PushTransparencyLayer(RectangleF? contentBounds, float opacity)
    {
      SKCanvas canvas = this.canvas;
      SKPaint skPaint = new SKPaint();
      skPaint.BlendMode = this.skBlendMode;
      using (SKPaint paint = skPaint)
      {
        // Opacity becomes an alpha byte rounded to nearest: 0.5 gives 255 × 0.5 + 0.5 = 128. A
        // value of 1 or more, or a negative one, leaves the paint's default alpha.
        if (opacity >= 0f && opacity < 1f)
          paint.Color = paint.Color.WithAlpha((byte) (255f * opacity + 0.5f));
        // Without bounds the layer spans the whole clip. With bounds the layer is limited to that
        // rectangle and a matching clip is added, so content drawn inside cannot spill outside it.
        if (!contentBounds.HasValue)
        {
          canvas.SaveLayer(paint);
        }
        else
        {
          SKRect rect = SkiaConverters.ToSkiaRect(contentBounds.Value);
          canvas.SaveLayer(rect, paint);
          canvas.ClipRect(rect, SKClipOperation.Intersect);
        }
      }
      // The save count is recorded after SaveLayer and any clip, so PopTransparencyLayer can tell
      // whether other saves were left open since this push.
      this.layers.Add(new GcSkiaGraphics.LayerState()
      {
        BlendMode = this.blendMode,
        SaveCount = canvas.SaveCount
      });
      // Content inside the layer composes normally; the saved blend mode is restored at pop, and
      // the layer's own paint applies the original mode when it is composited.
      this.BlendMode = BlendMode.Normal;
    }

    /// <summary>
    /// With no open layer the call does nothing.
    /// </summary>
    public override void PopTransparencyLayer()
    {
      SKCanvas canvas = this.canvas;
      List<GcSkiaGraphics.LayerState> layers = this.layers;
      int index = layers.Count - 1;
      if (index < 0)
        return;
      GcSkiaGraphics.LayerState layer = layers[index];
      layers.RemoveAt(index);
      // A mismatch means a save made after the push, such as a clip set and never removed, is
      // still open. The entry has already been removed when this throws.
      if (layer.SaveCount != canvas.SaveCount)
        throw new Exception(Strings.ClipRegionRemovedInWrongOrder);
      // Restore composites the layer and drops its clip, but also resets the canvas matrix, so the
      // stored transform is reapplied and the blend mode saved at push is restored.
      canvas.Restore();
      canvas.SetMatrix(SkiaConverters.ToSkiaMatrix(this.transform));
      this.BlendMode = layer.BlendMode;
    }

    /// <summary>
    /// Draws a laid-out text block at the given location in two passes: backgrounds for every line
    /// first, then glyphs and decorations line by line.
    /// </summary>
    protected override void InternalDrawTextLayout(TextLayout layout, PointF location)
    {
      // Truncate returning false means there is nothing to draw.
      if (!layout.Truncate(TrimmingGranularity.None))
        return;
      float x = location.X;
      float y = location.Y;
      if (NumberChecks.IsNotFinite(x) || NumberChecks.IsNotFinite(y))
        return;
      // Converts layout units to the graphics' 96 dpi; a layout at 72 dpi gives a scale of 96 / 72
      // ≈ 1.333.
      float scale = 96f / layout.Resolution;
      // Content rectangle in graphics units; it becomes the brush bounds when glyphs are filled
      // with a non-solid brush.
      RectangleF contentBounds = new RectangleF(layout.ContentX * scale + x, layout.ContentY * scale + y, layout.ContentWidth * scale, layout.ContentHeight * scale);
      // All backgrounds are painted before any glyphs, so a line's background never covers text
      // from the line above it.
      foreach (TextLine line in layout.Lines)
      {
        if (line.GlyphRuns != null)
          this.InternalDrawTextLineBackground(layout, scale, line, x, y);
      }
      // Span lists are shared across all lines to avoid reallocation; DrawTextLineLeftToRight
      // clears them at the start of each line.
      List<GcGraphics.SU> strikeouts = new List<GcGraphics.SU>();
      List<GcGraphics.SU> underlines = new List<GcGraphics.SU>();
      // Left-to-right layouts use the routine below; any other flow direction uses
      // DrawTextLineRightToLeft.
      if (layout.FlowDirection == FlowDirection.LeftToRight)
      {
        foreach (TextLine line in layout.Lines)
        {
          if (line.GlyphRuns != null)
            this.DrawTextLineLeftToRight(layout, scale, line, x, y, contentBounds, strikeouts, underlines);
        }
      }
      else
      {
        foreach (TextLine line in layout.Lines)
        {
          if (line.GlyphRuns != null)
            this.DrawTextLineRightToLeft(layout, scale, line, x, y, contentBounds, strikeouts, underlines);
        }
      }
    }

    /// <summary>
    /// Outlines are drawn by the base class with antialiasing forced on; the caller's Aliased
    /// setting is put back afterwards.
    /// </summary>
    protected override void InternalDrawTextLayoutAsPath(TextLayout layout, PointF location)
    {
      if (NumberChecks.IsNotFinite(location.X) || NumberChecks.IsNotFinite(location.Y))
        return;
      bool aliased = this.aliased;
      this.aliased = false;
      base.InternalDrawTextLayoutAsPath(layout, location);
      this.aliased = aliased;
    }

    /// <summary>
    /// Only SkiaPath is accepted; any other path type, as well as null, throws
    /// ArgumentNullException.
    /// </summary>
    protected override IClipRegion InternalCreateClipRegion(IPath graphicsPath)
    {
      SkiaPath path = graphicsPath as SkiaPath;
      if (path == null)
        throw new ArgumentNullException(nameof (graphicsPath));
      return new GcSkiaGraphics.ClipRegion(path);
    }

    /// <summary>
    /// Non-finite bounds yield a region with an empty rectangle, which clips away all drawing
    /// instead of throwing.
    /// </summary>
    protected override IClipRegion InternalCreateClipRegion(RectangleF bounds)
    {
      return NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height) ? new GcSkiaGraphics.ClipRegion(RectangleF.Empty) : new GcSkiaGraphics.ClipRegion(bounds);
    }

    protected override IPath InternalCreatePath() => new SkiaPath();

    /// <summary>
    /// Saves the canvas, records the resulting save count on the region, then intersects the clip.
    /// The SavedLevel setter throws if the region is already applied.
    /// </summary>
    protected override void InternalSetClip(IClipRegion clipRegion)
    {
      GcSkiaGraphics.ClipRegion region = clipRegion as GcSkiaGraphics.ClipRegion;
      if (region == null)
        throw new ArgumentNullException(nameof (clipRegion));
      SKCanvas canvas = this.canvas;
      canvas.Save();
      region.SavedLevel = canvas.SaveCount;
      // A region built from a rectangle has no path and clips by rectangle; otherwise the native
      // path is used.
      if (region.ClipPath == null)
        canvas.ClipRect(SkiaConverters.ToSkiaRect(region.ClipBounds), SKClipOperation.Intersect);
      else
        canvas.ClipPath(region.ClipPath.NativePath, SKClipOperation.Intersect);
    }

    /// <summary>
    /// Removal must happen in reverse order of setting: the region's save count must equal the
    /// current one, or a later clip or layer is still open and this throws.
    /// </summary>
    protected override void InternalRemoveClip(IClipRegion clipRegion)
    {
      if (!(clipRegion is GcSkiaGraphics.ClipRegion region))
        throw new ArgumentNullException(nameof (clipRegion));
      SKCanvas canvas = this.canvas;
      if (region.SavedLevel != canvas.SaveCount)
        throw new Exception(Strings.ClipRegionRemovedInWrongOrder);
      // Restore resets the canvas matrix as well as the clip, so the stored transform is pushed
      // back. SavedLevel is reset to 0 so the region can be applied again.
      canvas.Restore();
      canvas.SetMatrix(SkiaConverters.ToSkiaMatrix(this.transform));
      region.SavedLevel = 0;
    }

    /// <summary>
    /// Strokes a path; only SkiaPath is accepted. The pen paint is disposed right after the draw.
    /// </summary>
    protected override void InternalDrawPath(IPath path, Pen pen)
    {
      if (!(path is SkiaPath skiaPath))
        throw new ArgumentNullException(nameof (path));
      using (SKPaint paint = this.CreatePenPaint(pen))
        this.canvas.DrawPath(skiaPath.NativePath, paint);
    }

    /// <summary>
    /// Fills a path with any brush. Solid brushes take the cheaper color overload; other brushes
    /// need brush bounds to place their shader.
    /// </summary>
    protected override void InternalFillPath(
      IPath path,
      Brush brush,
      RectangleF? brushBounds,
      Matrix3x2? brushTransform)
    {
      if (brush is SolidBrush solidBrush)
      {
        this.InternalFillPath(path, solidBrush.Color);
      }
      else
      {
        if (!(path is SkiaPath skiaPath))
          throw new ArgumentNullException(nameof (path));
        // Missing brush bounds default to the path's bounds, except for hatch brushes, which
        // CreateBrushPaint places by the graphics transform instead of by bounds.
        if (!brushBounds.HasValue && !(brush is HatchBrush))
          brushBounds = new RectangleF?(skiaPath.GetBounds());
        using (SKPaint paint = this.CreateBrushPaint(brush, brushBounds, brushTransform))
        {
          // A null paint means there is nothing to fill with, so the draw is skipped.
          if (paint == null)
            return;
          this.canvas.DrawPath(skiaPath.NativePath, paint);
        }
      }
    }

    /// <summary>
    /// Solid fill of a path; only SkiaPath is accepted.
    /// </summary>
    protected override void InternalFillPath(IPath path, Color color)
    {
      if (!(path is SkiaPath skiaPath))
        throw new ArgumentNullException(nameof (path));
      using (SKPaint paint = this.CreateColorPaint(color))
        this.canvas.DrawPath(skiaPath.NativePath, paint);
    }

    /// <summary>
    /// Any non-finite coordinate skips the line rather than throwing.
    /// </summary>
    protected override void InternalDrawLine(PointF p1, PointF p2, Pen pen)
    {
      if (NumberChecks.IsNotFinite(p1.X) || NumberChecks.IsNotFinite(p1.Y) || NumberChecks.IsNotFinite(p2.X) || NumberChecks.IsNotFinite(p2.Y))
        return;
      using (SKPaint paint = this.CreatePenPaint(pen))
        this.canvas.DrawLine(p1.X, p1.Y, p2.X, p2.Y, paint);
    }

    /// <summary>
    /// Fewer than two points, or any non-finite point, draws nothing. Two points become a single
    /// line; more become an open path (not closed, unlike a polygon) stroked in one call so joins
    /// are applied.
    /// </summary>
    protected override void InternalDrawLines(PointF[] points, Pen pen)
    {
      int length = points.Length;
      if (length < 2 || !GcSkiaGraphics.AllPointsValid(points, length))
        return;
      using (SKPaint paint = this.CreatePenPaint(pen))
      {
        if (length == 2)
        {
          PointF point1 = points[0];
          PointF point2 = points[1];
          this.canvas.DrawLine(point1.X, point1.Y, point2.X, point2.Y, paint);
        }
        else
        {
          using (SKPath skPath = new SKPath())
          {
            PointF point = points[0];
            skPath.MoveTo(point.X, point.Y);
            for (int index = 1; index < length; ++index)
            {
              point = points[index];
              skPath.LineTo(point.X, point.Y);
            }
            this.canvas.DrawPath(skPath, paint);
          }
        }
      }
    }

    /// <summary>
    /// Like InternalDrawLines, but the path is closed back to the first point. A two-point polygon
    /// is drawn as a plain line.
    /// </summary>
    protected override void InternalDrawPolygon(PointF[] points, Pen pen)
    {
      int length = points.Length;
      if (length < 2 || !GcSkiaGraphics.AllPointsValid(points, length))
        return;
      using (SKPaint paint = this.CreatePenPaint(pen))
      {
        if (length == 2)
        {
          PointF point1 = points[0];
          PointF point2 = points[1];
          this.canvas.DrawLine(point1.X, point1.Y, point2.X, point2.Y, paint);
        }
        else
        {
          using (SKPath path = GcSkiaGraphics.CreatePolygonPath(points, length))
            this.canvas.DrawPath(path, paint);
        }
      }
    }

    /// <summary>
    /// A polygon needs at least three points. A single pass both rejects non-finite points and
    /// collects the bounding box used as default brush bounds.
    /// </summary>
    protected override void InternalFillPolygon(
      PointF[] points,
      Brush brush,
      FillMode fillMode,
      RectangleF? brushBounds,
      Matrix3x2? brushTransform)
    {
      if (brush is SolidBrush solidBrush)
      {
        this.InternalFillPolygon(points, solidBrush.Color, fillMode);
      }
      else
      {
        int length = points.Length;
        if (length < 3)
          return;
        PointF point = points[0];
        if (NumberChecks.IsNotFinite(point.X) || NumberChecks.IsNotFinite(point.Y))
          return;
        float minX = point.X;
        float maxX = point.X;
        float minY = point.Y;
        float maxY = point.Y;
        for (int index = 1; index < length; ++index)
        {
          point = points[index];
          if (NumberChecks.IsNotFinite(point.X) || NumberChecks.IsNotFinite(point.Y))
            return;
          minX = Math.Min(minX, point.X);
          maxX = Math.Max(maxX, point.X);
          minY = Math.Min(minY, point.Y);
          maxY = Math.Max(maxY, point.Y);
        }
        if (!brushBounds.HasValue)
          brushBounds = new RectangleF?(new RectangleF(minX, minY, maxX - minX, maxY - minY));
        using (SKPaint paint = this.CreateBrushPaint(brush, brushBounds, brushTransform))
        {
          if (paint == null)
            return;
          using (SKPath path = GcSkiaGraphics.CreatePolygonPath(points, length))
          {
            // Alternate maps to even-odd filling; any other fill mode uses non-zero winding.
            path.FillType = fillMode == FillMode.Alternate ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            this.canvas.DrawPath(path, paint);
          }
        }
      }
    }

    /// <summary>
    /// Solid polygon fill with the same three-point minimum and finiteness check as the brush
    /// overload.
    /// </summary>
    protected override void InternalFillPolygon(
      PointF[] points,
      Color color,
      FillMode fillMode)
    {
      int length = points.Length;
      if (length < 3 || !GcSkiaGraphics.AllPointsValid(points, length))
        return;
      using (SKPaint paint = this.CreateColorPaint(color))
      {
        using (SKPath path = GcSkiaGraphics.CreatePolygonPath(points, length))
        {
          path.FillType = fillMode == FillMode.Alternate ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
          this.canvas.DrawPath(path, paint);
        }
      }
    }

    /// <summary>
    /// Non-finite bounds skip the call. Skia's DrawRect overload used here takes x, y, width and
    /// height.
    /// </summary>
    protected override void InternalDrawRectangle(RectangleF bounds, Pen pen)
    {
      if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height))
        return;
      using (SKPaint paint = this.CreatePenPaint(pen))
        this.canvas.DrawRect(bounds.X, bounds.Y, bounds.Width, bounds.Height, paint);
    }

    /// <summary>
    /// Non-solid brushes use the rectangle itself as brush bounds unless the caller supplied
    /// bounds.
    /// </summary>
    protected override void InternalFillRectangle(
      RectangleF bounds,
      Brush brush,
      RectangleF? brushBounds,
      Matrix3x2? brushTransform)
    {
      if (brush is SolidBrush solidBrush)
      {
        this.InternalFillRectangle(bounds, solidBrush.Color);
      }
      else
      {
        if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height))
          return;
        if (!brushBounds.HasValue)
          brushBounds = new RectangleF?(bounds);
        using (SKPaint paint = this.CreateBrushPaint(brush, brushBounds, brushTransform))
        {
          if (paint == null)
            return;
          this.canvas.DrawRect(bounds.X, bounds.Y, bounds.Width, bounds.Height, paint);
        }
      }
    }

    /// <summary>
    /// Solid fill of a rectangle; non-finite bounds skip the call.
    /// </summary>
    protected override void InternalFillRectangle(RectangleF bounds, Color color)
    {
      if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height))
        return;
      using (SKPaint paint = this.CreateColorPaint(color))
        this.canvas.DrawRect(bounds.X, bounds.Y, bounds.Width, bounds.Height, paint);
    }

    /// <summary>
    /// Skia's oval call takes a center and radii: bounds (10, 10, 40, 20) become center (30, 20)
    /// with radii 20 and 10.
    /// </summary>
    protected override void InternalDrawEllipse(RectangleF bounds, Pen pen)
    {
      if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height))
        return;
      using (SKPaint paint = this.CreatePenPaint(pen))
      {
        float radiusX = bounds.Width * 0.5f;
        float radiusY = bounds.Height * 0.5f;
        this.canvas.DrawOval(bounds.X + radiusX, bounds.Y + radiusY, radiusX, radiusY, paint);
      }
    }

    /// <summary>
    /// Brush fill of an ellipse; the rectangle doubles as brush bounds when none are given, and the
    /// oval uses the same center and radii arithmetic.
    /// </summary>
    protected override void InternalFillEllipse(
      RectangleF bounds,
      Brush brush,
      RectangleF? brushBounds,
      Matrix3x2? brushTransform)
    {
      if (brush is SolidBrush solidBrush)
      {
        this.InternalFillEllipse(bounds, solidBrush.Color);
      }
      else
      {
        if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height))
          return;
        if (!brushBounds.HasValue)
          brushBounds = new RectangleF?(bounds);
        using (SKPaint paint = this.CreateBrushPaint(brush, brushBounds, brushTransform))
        {
          if (paint == null)
            return;
          float radiusX = bounds.Width * 0.5f;
          float radiusY = bounds.Height * 0.5f;
          this.canvas.DrawOval(bounds.X + radiusX, bounds.Y + radiusY, radiusX, radiusY, paint);
        }
      }
    }

    /// <summary>
    /// Solid fill of an ellipse with the same bounds-to-oval conversion.
    /// </summary>
    protected override void InternalFillEllipse(RectangleF bounds, Color color)
    {
      if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height))
        return;
      using (SKPaint paint = this.CreateColorPaint(color))
      {
        float radiusX = bounds.Width * 0.5f;
        float radiusY = bounds.Height * 0.5f;
        this.canvas.DrawOval(bounds.X + radiusX, bounds.Y + radiusY, radiusX, radiusY, paint);
      }
    }

    /// <summary>
    /// Non-finite bounds or radii skip the call; the radii go to Skia unchanged.
    /// </summary>
    protected override void InternalDrawRoundRect(
      RectangleF bounds,
      float radiusX,
      float radiusY,
      Pen pen)
    {
      if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height) || NumberChecks.IsNotFinite(radiusX) || NumberChecks.IsNotFinite(radiusY))
        return;
      using (SKPaint paint = this.CreatePenPaint(pen))
        this.canvas.DrawRoundRect(bounds.X, bounds.Y, bounds.Width, bounds.Height, radiusX, radiusY, paint);
    }

    /// <summary>
    /// Brush fill of a rounded rectangle; the outer rectangle doubles as brush bounds when none are
    /// given.
    /// </summary>
    protected override void InternalFillRoundRect(
      RectangleF bounds,
      float radiusX,
      float radiusY,
      Brush brush,
      RectangleF? brushBounds,
      Matrix3x2? brushTransform)
    {
      if (brush is SolidBrush solidBrush)
      {
        this.InternalFillRoundRect(bounds, radiusX, radiusY, solidBrush.Color);
      }
      else
      {
        if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height) || NumberChecks.IsNotFinite(radiusX) || NumberChecks.IsNotFinite(radiusY))
          return;
        if (!brushBounds.HasValue)
          brushBounds = new RectangleF?(bounds);
        using (SKPaint paint = this.CreateBrushPaint(brush, brushBounds, brushTransform))
        {
          if (paint == null)
            return;
          this.canvas.DrawRoundRect(bounds.X, bounds.Y, bounds.Width, bounds.Height, radiusX, radiusY, paint);
        }
      }
    }

    /// <summary>
    /// Solid fill of a rounded rectangle; non-finite values skip the call.
    /// </summary>
    protected override void InternalFillRoundRect(
      RectangleF bounds,
      float radiusX,
      float radiusY,
      Color color)
    {
      if (NumberChecks.IsNotFinite(bounds.X) || NumberChecks.IsNotFinite(bounds.Y) || NumberChecks.IsNotFinite(bounds.Width) || NumberChecks.IsNotFinite(bounds.Height) || NumberChecks.IsNotFinite(radiusX) || NumberChecks.IsNotFinite(radiusY))
        return;
      using (SKPaint paint = this.CreateColorPaint(color))
        this.canvas.DrawRoundRect(bounds.X, bounds.Y, bounds.Width, bounds.Height, radiusX, radiusY, paint);
    }

    /// <summary>
    /// Draws an image stretched into dstRect with the current blend mode, resize quality and
    /// opacity.
    /// </summary>
    protected override void InternalDrawImage(RectangleF dstRect, IImage image, float opacity)
    {
      if (NumberChecks.IsNotFinite(dstRect.X) || NumberChecks.IsNotFinite(dstRect.Y) || NumberChecks.IsNotFinite(dstRect.Width) || NumberChecks.IsNotFinite(dstRect.Height) || NumberChecks.IsNotFinite(opacity))
        return;
      // A destination narrower or shorter than 0.0001 draws nothing.
      if (dstRect.Width >= 0.0001f && dstRect.Height >= 0.0001f)
      {
        using (SKPaint paint = new SKPaint())
        {
          if (opacity >= 0f && opacity < 1f)
          {
            paint.Color = paint.Color.WithAlpha((byte) (255f * opacity + 0.5f));
          }
          paint.BlendMode = this.skBlendMode;
          // Cast directly between the two enums, so the numeric order of ResizeQuality must line
          // up with SKFilterQuality.
          paint.FilterQuality = (SKFilterQuality) this.resizeQuality;
          // Native Skia images and bitmaps are drawn directly; any other image is first converted
          // to a GcBitmap and wrapped in a temporary Skia image.
          if (image is GcSkiaImage gcSkiaImage)
          {
            this.canvas.DrawImage(gcSkiaImage.SKImage, SkiaConverters.ToSkiaRect(dstRect), paint);
          }
          else
          {
            if (image is GcSkiaBitmap gcSkiaBitmap)
            {
              this.canvas.DrawBitmap(gcSkiaBitmap.SKBitmap, SkiaConverters.ToSkiaRect(dstRect), paint);
              return;
            }
            bool disposeResult;
            // The converted bitmap is disposed only when the conversion reports that the caller
            // owns the result.
            GcBitmap gcBitmap = image.ToGcBitmap(out disposeResult);
            using (GcSkiaImage tempImage = new GcSkiaImage(gcBitmap))
              this.canvas.DrawImage(tempImage.SKImage, SkiaConverters.ToSkiaRect(dstRect), paint);
            if (disposeResult)
              gcBitmap.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// True only if every point among the first count has finite coordinates.
    /// </summary>
    private static bool AllPointsValid(PointF[] points, int count)
    {
      for (int index = 0; index < count; ++index)
      {
        PointF pointF = points[index];
        if (NumberChecks.IsNotFinite(pointF.X) || NumberChecks.IsNotFinite(pointF.Y))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Builds a closed path through the first count points; callers ensure there are at least two.
    /// </summary>
    private static SKPath CreatePolygonPath(PointF[] points, int count)
    {
      SKPath skPath = new SKPath();
      PointF pointF = points[0];
      skPath.MoveTo(pointF.X, pointF.Y);
      for (int index = 1; index < count; ++index)
      {
        pointF = points[index];
        skPath.LineTo(pointF.X, pointF.Y);
      }
      skPath.Close();
      return skPath;
    }

    /// <summary>
    /// Turns a library Pen into a stroke paint: color, width, cap, join, miter limit and dash
    /// pattern, with the current blend mode.
    /// </summary>
    private SKPaint CreatePenPaint(Pen pen)
    {
      float width = pen.Width;
      SKPaint skPaint = new SKPaint()
      {
        Style = SKPaintStyle.Stroke,
        Color = SkiaConverters.ToSkiaColor(pen.Color),
        BlendMode = this.skBlendMode,
        StrokeWidth = width
      };
      if (!this.aliased)
        skPaint.IsAntialias = true;
      // Round and Square map directly; any other cap becomes Butt.
      switch (pen.LineCap)
      {
        case PenLineCap.Round:
          skPaint.StrokeCap = SKStrokeCap.Round;
          break;
        case PenLineCap.Square:
          skPaint.StrokeCap = SKStrokeCap.Square;
          break;
        default:
          skPaint.StrokeCap = SKStrokeCap.Butt;
          break;
      }
      switch (pen.LineJoin)
      {
        case PenLineJoin.Round:
          skPaint.StrokeJoin = SKStrokeJoin.Round;
          break;
        case PenLineJoin.Bevel:
          skPaint.StrokeJoin = SKStrokeJoin.Bevel;
          break;
        // The miter limit is copied only for miter joins, the only join that uses it.
        default:
          skPaint.StrokeJoin = SKStrokeJoin.Miter;
          skPaint.StrokeMiter = pen.MiterLimit;
          break;
      }
      // Named dash styles pick a static pattern; any other non-solid style uses the pen's own
      // DashPattern.
      if (pen.DashStyle != DashStyle.Solid)
      {
        float[] pattern;
        switch (pen.DashStyle)
        {
          case DashStyle.Dash:
            pattern = GraphicsPath.a;
            break;
          case DashStyle.Dot:
            pattern = GraphicsPath.b;
            break;
          case DashStyle.DashDot:
            pattern = GraphicsPath.c;
            break;
          case DashStyle.DashDotDot:
            pattern = GraphicsPath.d;
            break;
          default:
            pattern = pen.DashPattern;
            break;
        }
        // A null or empty pattern leaves the line solid.
        int length = pattern == null ? 0 : pattern.Length;
        if (length > 0)
        {
          // Patterns are in units of pen width. An odd-length pattern is written twice because
          // Skia's dash effect needs an even number of intervals: [3, 1, 1] at width 2 becomes [6,
          // 2, 2, 6, 2, 2].
          List<float> intervals = new List<float>((length & 1) != 0 ? length << 1 : length);
          for (int index = 0; index < length; ++index)
            intervals.Add(pattern[index] * width);
          if ((length & 1) != 0)
          {
            for (int index = 0; index < length; ++index)
              intervals.Add(pattern[index] * width);
          }
          // The dash offset is also scaled by the pen width.
          skPaint.PathEffect = SKPathEffect.CreateDash(intervals.ToArray(), pen.DashOffset * width);
        }
      }
      return skPaint;
    }

    /// <summary>
    /// Plain fill paint for a single color with the current blend mode and antialias setting.
    /// </summary>
    private SKPaint CreateColorPaint(Color color)
    {
      SKPaint skPaint = new SKPaint()
      {
        Style = SKPaintStyle.Fill,
        Color = SkiaConverters.ToSkiaColor(color),
        BlendMode = this.skBlendMode
      };
      if (!this.aliased)
        skPaint.IsAntialias = true;
      return skPaint;
    }

    /// <summary>
    /// Builds a fill paint whose shader comes from the brush. Bounds and transform are passed
    /// through NumberChecks before use, and missing bounds become an empty rectangle.
    /// </summary>
    private SKPaint CreateBrushPaint(
      Brush brush,
      RectangleF? brushBounds,
      Matrix3x2? brushTransform)
    {
      RectangleF bounds = RectangleF.Empty;
      if (brushBounds.HasValue)
      {
        bounds = brushBounds.Value;
        NumberChecks.CheckRectangle(bounds);
      }
      if (brushTransform.HasValue)
        NumberChecks.CheckMatrix(brushTransform.Value);
      SKPaint skPaint = new SKPaint()
      {
        Style = SKPaintStyle.Fill,
        BlendMode = this.skBlendMode
      };
      if (!this.aliased)
        skPaint.IsAntialias = true;
      // Brush types not listed here get no shader.
      if (brush is LinearGradientBrush linearBrush)
        GcSkiaGraphics.ApplyLinearGradient(skPaint, linearBrush, bounds, brushTransform);
      else if (brush is RadialGradientBrush radialBrush)
        GcSkiaGraphics.ApplyRadialGradient(skPaint, radialBrush, bounds, brushTransform);
      else if (brush is HatchBrush hatchBrush)
        GcSkiaGraphics.ApplyHatchBrush(skPaint, hatchBrush, this.transform);
      else if (brush is ImageBrush imageBrush)
        GcSkiaGraphics.ApplyImageBrush(skPaint, imageBrush, bounds.X, bounds.Y, brushTransform);
      return skPaint;
    }

    /// <summary>
    /// Builds a linear gradient shader: StartColor at 0, the brush's stops in their given order,
    /// then EndColor at 1.
    /// </summary>
    private static void ApplyLinearGradient(SKPaint paint, LinearGradientBrush brush, RectangleF bounds, Matrix3x2? brushTransform)
    {
      IList<GradientStop> stops = brush.GradientStops;
      int stopCount = stops == null ? 0 : stops.Count;
      // Two extra slots hold the implicit start and end stops, so no stops gives a plain two-color
      // gradient.
      float[] positions = new float[stopCount + 2];
      SKColor[] colors = new SKColor[stopCount + 2];
      positions[0] = 0.0f;
      colors[0] = SkiaConverters.ToSkiaColor(brush.StartColor);
      int next = 1;
      for (int i = 0; i < stopCount; ++i)
      {
        GradientStop gradientStop = stops[i];
        positions[next] = gradientStop.Offset;
        colors[next] = SkiaConverters.ToSkiaColor(gradientStop.Color);
        ++next;
      }
      positions[next] = 1f;
      colors[next] = SkiaConverters.ToSkiaColor(brush.EndColor);
      // Start and end points are fractions of the bounds: bounds (10, 20, 100, 50) with StartPoint
      // (0, 0.5) and EndPoint (1, 0.5) give (10, 45) to (110, 45).
      float startX = bounds.Width * brush.StartPoint.X + bounds.X;
      float startY = bounds.Height * brush.StartPoint.Y + bounds.Y;
      SKPoint start = new SKPoint(startX, startY);
      float endX = bounds.Width * brush.EndPoint.X + bounds.X;
      float endY = bounds.Height * brush.EndPoint.Y + bounds.Y;
      SKPoint end = new SKPoint(endX, endY);
      // Clamp repeats the end colors beyond the gradient line. The brush transform, when present,
      // becomes the shader's local matrix.
      if (!brushTransform.HasValue)
        paint.Shader = SKShader.CreateLinearGradient(start, end, colors, positions, SKShaderTileMode.Clamp);
      else
        paint.Shader = SKShader.CreateLinearGradient(start, end, colors, positions, SKShaderTileMode.Clamp, SkiaConverters.ToSkiaMatrix(brushTransform.Value));
    }

    /// <summary>
    /// Builds a radial gradient from the same start/stops/end color list, either from circles
    /// supplied by the brush or from a center and radius derived from the bounds.
    /// </summary>
    private static void ApplyRadialGradient(SKPaint paint, RadialGradientBrush brush, RectangleF bounds, Matrix3x2? brushTransform)
    {
      IList<GradientStop> stops = brush.GradientStops;
      int stopCount = stops == null ? 0 : stops.Count;
      float[] positions = new float[stopCount + 2];
      SKColor[] colors = new SKColor[stopCount + 2];
      positions[0] = 0.0f;
      colors[0] = SkiaConverters.ToSkiaColor(brush.StartColor);
      int next = 1;
      for (int i = 0; i < stopCount; ++i)
      {
        GradientStop gradientStop = stops[i];
        positions[next] = gradientStop.Offset;
        colors[next] = SkiaConverters.ToSkiaColor(gradientStop.Color);
        ++next;
      }
      positions[next] = 1f;
      colors[next] = SkiaConverters.ToSkiaColor(brush.EndColor);
      // Number of filled entries, which equals the array length, since both end slots are always
      // set.
      int positionCount = next + 1;
      // With ExtendEndCircle the end colors continue outward; otherwise Decal leaves everything
      // outside the gradient transparent.
      SKShaderTileMode tileMode = brush.ExtendEndCircle ? SKShaderTileMode.Clamp : SKShaderTileMode.Decal;
      if (brush.HasCircles)
      {
        PointF point1;
        PointF point2;
        float r1;
        float r2;
        bool reverse;
        bool swap;
        brush.a(bounds, out point1, out point2, out r1, out r2, out reverse, out swap);
        // When reverse is set, colors and positions are reversed and then mirrored, so the
        // gradient runs from the outer circle inward: positions [0, 0.3, 1] become [0, 0.7, 1].
        if (reverse)
        {
          Array.Reverse(colors);
          Array.Reverse(positions);
          for (int i = 0; i < positionCount; ++i)
            positions[i] = 1f - positions[i];
        }
        // Concentric circles with a zero inner radius reduce to a simple radial gradient; any
        // other pair uses a two-point conical gradient.
        if (point2 == point1 && r1 == 0f)
        {
          if (!brushTransform.HasValue)
            paint.Shader = SKShader.CreateRadialGradient(SkiaConverters.ToSkiaPoint(point2), r2, colors, positions, tileMode);
          else
            paint.Shader = SKShader.CreateRadialGradient(SkiaConverters.ToSkiaPoint(point2), r2, colors, positions, tileMode, SkiaConverters.ToSkiaMatrix(brushTransform.Value));
        }
        else if (!brushTransform.HasValue)
          paint.Shader = SKShader.CreateTwoPointConicalGradient(SkiaConverters.ToSkiaPoint(point1), r1, SkiaConverters.ToSkiaPoint(point2), r2, colors, positions, tileMode);
        else
          paint.Shader = SKShader.CreateTwoPointConicalGradient(SkiaConverters.ToSkiaPoint(point1), r1, SkiaConverters.ToSkiaPoint(point2), r2, colors, positions, tileMode, SkiaConverters.ToSkiaMatrix(brushTransform.Value));
      }
      else
      {
        // Without circles the gradient is centered on the bounds.
        float width = bounds.Width;
        float height = bounds.Height;
        float centerX = width * 0.5f + bounds.X;
        float centerY = height * 0.5f + bounds.Y;
        SKPoint center = new SKPoint(centerX, centerY);
        float radius;
        // CoverRectangle uses half the diagonal so corners are reached; otherwise half the longer
        // side. For 30×40 bounds that is 25 versus 20.
        if (brush.CoverRectangle)
          radius = (float) (Math.Sqrt((double) (width * width + height * height)) / 2.0);
        else
          radius = Math.Max(width, height) / 2f;
        PointF gradientOrigin = brush.GradientOrigin;
        // An origin at the exact center gives a plain radial gradient.
        if (gradientOrigin.X == 0.5f && gradientOrigin.Y == 0.5f)
        {
          if (!brushTransform.HasValue)
            paint.Shader = SKShader.CreateRadialGradient(center, radius, colors, positions, tileMode);
          else
            paint.Shader = SKShader.CreateRadialGradient(center, radius, colors, positions, tileMode, SkiaConverters.ToSkiaMatrix(brushTransform.Value));
        }
        else
        {
          // An off-center origin becomes a zero-radius start circle at that fraction of the
          // bounds: origin (0.25, 0.5) on bounds (0, 0, 40, 20) starts at (10, 10) and spreads to
          // the circle around the center.
          float originX = bounds.Width * gradientOrigin.X + bounds.X;
          float originY = bounds.Height * gradientOrigin.Y + bounds.Y;
          SKPoint start = new SKPoint(originX, originY);
          if (!brushTransform.HasValue)
            paint.Shader = SKShader.CreateTwoPointConicalGradient(start, 0.0f, center, radius, colors, positions, tileMode);
          else
            paint.Shader = SKShader.CreateTwoPointConicalGradient(start, 0.0f, center, radius, colors, positions, tileMode, SkiaConverters.ToSkiaMatrix(brushTransform.Value));
        }
      }
    }

    /// <summary>
    /// Tiles the brush image from the brush-bounds origin. With System.Numerics row vectors,
    /// brushTransform * translation applies the brush transform first and then moves the tiles to
    /// the origin.
    /// </summary>
    private static void ApplyImageBrush(SKPaint paint, ImageBrush brush, float offsetX, float offsetY, Matrix3x2? brushTransform)
    {
      Matrix3x2 shaderMatrix = Matrix3x2.CreateTranslation(offsetX, offsetY);
      if (brushTransform.HasValue)
        shaderMatrix = brushTransform.Value * shaderMatrix;
      IImage image = brush.Image;
      if (image is GcSkiaImage gcSkiaImage)
      {
        // Repeat tiling in both directions.
        paint.Shader = SKShader.CreateImage(gcSkiaImage.SKImage, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, SkiaConverters.ToSkiaMatrix(shaderMatrix));
      }
      else
      {
        if (image is GcSkiaBitmap gcSkiaBitmap)
        {
          paint.Shader = SKShader.CreateBitmap(gcSkiaBitmap.SKBitmap, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, SkiaConverters.ToSkiaMatrix(shaderMatrix));
        }
        else
        {
          bool disposeResult;
          // Non-Skia images are converted and wrapped in a temporary Skia image; the converted
          // bitmap is disposed only when the conversion says the caller owns it.
          GcBitmap gcBitmap = image.ToGcBitmap(out disposeResult);
          using (GcSkiaImage tempImage = new GcSkiaImage(gcBitmap))
            paint.Shader = SKShader.CreateImage(tempImage.SKImage, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, SkiaConverters.ToSkiaMatrix(shaderMatrix));
          if (disposeResult)
            gcBitmap.Dispose();
        }
      }
    }

    /// <summary>
    /// Draws one line of a left-to-right layout. The first pass groups consecutive runs into
    /// strikethrough and underline spans; the second draws each run's glyphs, then its part of each
    /// span.
    /// </summary>
    private void DrawTextLineLeftToRight(
      TextLayout layout,
      float scale,
      TextLine line,
      float originX,
      float originY,
      RectangleF contentBounds,
      List<GcGraphics.SU> strikeouts,
      List<GcGraphics.SU> underlines)
    {
      // A cache is created on first use. After the FontCache setter has stored it (adding a
      // reference when there is no bitmap), the local reference is released.
      SkiaFontCache fontCache = this.FontCache;
      if (fontCache == null)
      {
        SkiaFontCache skiaFontCache = new SkiaFontCache();
        this.FontCache = skiaFontCache;
        fontCache = skiaFontCache;
        skiaFontCache.ReleaseReference();
      }
      // Saved because each glyph run temporarily replaces the transform with its own run matrix.
      Matrix3x2 transform = this.Transform;
      GcGraphics.SU strikeSpan = null;
      GcGraphics.SU underlineSpan = null;
      strikeouts.Clear();
      underlines.Clear();
      LineSection lineSection = null;
      SKCanvas canvas = this.canvas;
      float baselineOffset = 0.0f;
      GlyphRun[] glyphRuns = line.GlyphRuns;
      // First pass: only builds the span lists; nothing is drawn here.
      for (int runIndex = 0; runIndex < glyphRuns.Length; ++runIndex)
      {
        GlyphRun glyphRun = glyphRuns[runIndex];
        // Runs with zero or negative length are skipped without ending the current spans.
        if (!(0.0f >= glyphRun.Length))
        {
          TextFormat format = glyphRun.Format;
          // Runs that fail this test end both spans, so decoration on either side of them is drawn
          // as separate spans.
          if (format.aa && !glyphRun.p)
          {
            Font font = format.Font;
            // Factor from font design units to graphics units for this run.
            float unitsToSize = glyphRun.FontUnitsToSize * scale;
            if (!format.Strikethrough)
            {
              strikeSpan = null;
            }
            else if (strikeSpan == null || glyphRun.LineSection != lineSection || Math.Abs(glyphRun.BaselineOffset - baselineOffset) >= 0.5f)
            {
              // A new span covers only this run and takes this run's scaled position and thickness
              // together with its length.
              strikeSpan = new GcGraphics.SU()
              {
                a = runIndex,
                b = runIndex,
                c = font.StrikethroughPosition * unitsToSize,
                d = font.StrikethroughThickness * unitsToSize,
                e = glyphRun.Length
              };
              strikeouts.Add(strikeSpan);
            }
            else
            {
              // Merging weights position and thickness by run length: an open span of length 10 at
              // position 2 merged with a run of length 30 at position 4 gives (2×10 + 4×30) / 40 =
              // 3.5.
              float spanLength = strikeSpan.e;
              float runLength = glyphRun.Length;
              float invTotalLength = 1f / (spanLength + runLength);
              strikeSpan.c = (strikeSpan.c * spanLength + font.StrikethroughPosition * unitsToSize * runLength) * invTotalLength;
              strikeSpan.d = (strikeSpan.d * spanLength + font.StrikethroughThickness * unitsToSize * runLength) * invTotalLength;
              strikeSpan.e = spanLength + runLength;
              // Field b is moved to the latest merged run index; the second pass relies on this to
              // find a run's span.
              strikeSpan.b = runIndex;
            }
            if (!format.UnderlineOrDoubleUnderline)
            {
              underlineSpan = null;
            }
            else if (underlineSpan == null || glyphRun.LineSection != lineSection || Math.Abs(glyphRun.BaselineOffset - baselineOffset) >= 0.5f)
            {
              underlineSpan = new GcGraphics.SU()
              {
                a = runIndex,
                b = runIndex,
                c = font.UnderlinePosition * unitsToSize,
                d = font.UnderlineThickness * unitsToSize,
                e = glyphRun.Length
              };
              underlines.Add(underlineSpan);
            }
            else
            {
              float spanLength = underlineSpan.e;
              float runLength = glyphRun.Length;
              float invTotalLength = 1f / (spanLength + runLength);
              underlineSpan.c = (underlineSpan.c * spanLength + font.UnderlinePosition * unitsToSize * runLength) * invTotalLength;
              underlineSpan.d = (underlineSpan.d * spanLength + font.UnderlineThickness * unitsToSize * runLength) * invTotalLength;
              underlineSpan.e = spanLength + runLength;
              underlineSpan.b = runIndex;
            }
            // Remembered so the next run can be compared for span continuity.
            baselineOffset = glyphRun.BaselineOffset;
            lineSection = glyphRun.LineSection;
          }
          else
          {
            strikeSpan = null;
            underlineSpan = null;
          }
        }
      }
      // Second pass: the span cursors advance in step with the run index.
      int strikeIndex = 0;
      int underlineIndex = 0;
      strikeSpan = strikeouts.Count > 0 ? strikeouts[0] : null;
      underlineSpan = underlines.Count > 0 ? underlines[0] : null;
      for (int runIndex = 0; runIndex < glyphRuns.Length; ++runIndex)
      {
        GlyphRun glyphRun = glyphRuns[runIndex];
        if (!(0.0f >= glyphRun.Length))
        {
          TextFormat format = glyphRun.Format;
          Font font = format.Font;
          Brush fillBrush = format.FillBrush;
          Pen strokePen = format.StrokePen;
          // A fully transparent stroke pen is treated as no stroke.
          if (strokePen != null && strokePen.Color.A == 0)
            strokePen = null;
          Color color = format.ForeColor;
          // foreArgb becomes 0 for a transparent fore color; later that 0 suppresses tab leaders
          // and decorations.
          uint foreArgb = (uint) color.ToArgb();
          bool fillWithColor = false;
          if (color.A != 0)
            fillWithColor = true;
          else
            foreArgb = 0U;
          // Color-font rendering is considered only when the format has a palette and the font is
          // a color font.
          bool drawAsColorFont = format.Palette != null && font.IsColorFont;
          // A solid fill brush is used as a color: a visible brush color replaces the fore color,
          // and the brush is dropped so only non-solid brushes take the path route below.
          if (fillBrush is SolidBrush solidBrush)
          {
            if (solidBrush.Color.A != 0)
            {
              color = solidBrush.Color;
              fillWithColor = true;
            }
            drawAsColorFont = false;
            fillBrush = null;
          }
          // Hollow text is drawn only as an outline: the format's stroke pen, or, when there is
          // none, a pen in the fore color whose width comes from
          // NumberChecks.HollowTextOutlineWidth.
          if (format.Hollow)
          {
            drawAsColorFont = false;
            if (strokePen == null)
            {
              // Hollow text with neither a stroke pen nor a visible fore color has nothing to
              // draw, and the continue also skips its decorations.
              if (foreArgb == 0U)
                continue;
              strokePen = new Pen(format.ForeColor, format.StrokePen != null ? format.StrokePen.Width : NumberChecks.HollowTextOutlineWidth(format, layout));
            }
          }
          else
          {
            if (fillBrush != null)
            {
              drawAsColorFont = false;
            }
            else
            {
              // A run with no visible color, no color-font palette and no stroke is skipped,
              // decorations included.
              if (!fillWithColor && !drawAsColorFont && strokePen == null)
                continue;
            }
          }
          InlineObject inlineObject = glyphRun.InlineObject;
          float runLength = glyphRun.Length * scale;
          float unitsToSize = glyphRun.FontUnitsToSize * scale;
          // Run origin and baseline in graphics units, offset by the layout's location.
          float runX = glyphRun.Offset * scale + originX;
          float baselineY = (line.Position + glyphRun.BaselineOffset) * scale + originY;
          // Italic is synthesized by skewing only when the format asks for italic and font.cc is
          // false.
          bool syntheticItalic = format.FontItalic && !font.cc;
          // Bold is synthesized by an extra outline stroke only when there is no stroke pen, the
          // format asks for bold, and the font is neither bold nor of weight 600 or more.
          bool syntheticBold = strokePen == null && format.FontBold && !font.FontBold && font.WeightClass < 600;
          bool rightToLeft = glyphRun.RightToLeft;
          // Tab runs draw only their leader, and only when the fore color is visible.
          if (glyphRun.IsTab)
          {
            TabStopLeader tabStopLeader = glyphRun.TabStopLeader;
            if (tabStopLeader != TabStopLeader.None && foreArgb != 0U)
              this.DrawTabLeader(font, tabStopLeader, format.ForeColor, rightToLeft, unitsToSize, runLength, runX, baselineY);
          }
          else if (inlineObject == null)
          {
            // Run matrix order is character-width scale, then italic skew, then translation to the
            // run origin, so glyph positions can be in run-local coordinates.
            Matrix3x2 runMatrix = Matrix3x2.CreateTranslation(runX, baselineY);
            if (format.ad)
              runMatrix = Matrix3x2.CreateScale(format.CharWidthFactor, 1f) * runMatrix;
            if (syntheticItalic)
              runMatrix = Matrix3x2.CreateSkew(font.ItalicAngle * ((float) Math.PI / 180f), 0.0f) * runMatrix;
            // Composed with the saved transform so the run is still placed by the caller's
            // transform; the saved value is restored after the run.
            this.Transform = runMatrix * transform;
            Pen pen = null;
            if (syntheticBold)
            {
              // Synthetic bold pen is 2% of the font size in graphics units: 12 pt at resolution
              // 96 with factor 1 is 12 × 96 / 72 = 16, giving a 0.32-wide pen.
              float fontSize = format.FontSize * layout.FontScaleFactor;
              if (!format.FontSizeInGraphicUnits)
                fontSize *= layout.Resolution / 72f;
              pen = new Pen(color, fontSize * 0.02f);
            }
            IPath path = null;
            if (!format.Hollow)
            {
              // Fast path: a plain color or color-font fill with no brush, stroke or synthetic
              // bold is drawn as one positioned text blob instead of outlines.
              if ((fillWithColor | drawAsColorFont) && fillBrush == null && strokePen == null && !syntheticBold)
              {
                ushort[] glyphs;
                SKPoint[] points;
                GcSkiaGraphics.GetGlyphPositions(glyphRun, unitsToSize, out glyphs, out points);
                SKTypeface skTypeface = fontCache.GetTypeface(font);
                // Font size in graphics units, converted from points by Resolution / 72 unless the
                // format already gives it in graphic units.
                float size = format.FontSize * layout.FontScaleFactor * scale;
                if (!format.FontSizeInGraphicUnits)
                  size *= layout.Resolution / 72f;
                using (SKFont skFont = new SKFont(skTypeface, size, 1f, 0.0f))
                {
                  using (SKTextBlobBuilder skTextBlobBuilder = new SKTextBlobBuilder())
                  {
                    skTextBlobBuilder.AddPositionedRun(new ReadOnlySpan<ushort>(glyphs), skFont, new ReadOnlySpan<SKPoint>(points));
                    using (SKTextBlob text = skTextBlobBuilder.Build())
                    {
                      SKPaint skPaint = new SKPaint();
                      skPaint.Style = SKPaintStyle.Fill;
                      skPaint.Color = SkiaConverters.ToSkiaColor(color);
                      skPaint.BlendMode = this.skBlendMode;
                      using (SKPaint paint = skPaint)
                        canvas.DrawText(text, 0.0f, 0.0f, paint);
                    }
                  }
                }
              }
              else if (!drawAsColorFont)
              {
                // Outline route for color or brush fills when the run is not drawn as a color
                // font.
                if (fillWithColor || fillBrush != null)
                {
                  path = this.GetGlyphRunOutline(glyphRun, font, unitsToSize);
                  if (fillBrush == null)
                  {
                    this.FillPath(path, color);
                  }
                  else
                  {
                    Matrix3x2 invert;
                    // The inverse run matrix cancels the per-run transform for the brush, so one
                    // brush spans all runs across contentBounds instead of restarting at each run.
                    Matrix3x2.Invert(runMatrix, out invert);
                    this.FillPath(path, fillBrush, new RectangleF?(contentBounds), new Matrix3x2?(invert));
                  }
                  if (syntheticBold && strokePen == null)
                    this.DrawPath(path, pen);
                }
              }
              else if (!font.PostScript)
                this.DrawColorGlyphRun(glyphRun, font, unitsToSize, color, format.Palette, pen);
              else
                this.DrawCffColorGlyphRun(glyphRun, font, unitsToSize, color, format.Palette, pen);
            }
            // The stroke reuses the outline built for the fill when there is one, and builds it
            // otherwise.
            if (strokePen != null)
            {
              if (path == null)
                path = this.GetGlyphRunOutline(glyphRun, font, unitsToSize);
              this.DrawPath(path, strokePen);
            }
            if (path != null)
              path.Dispose();
            // Decorations below are drawn in layout space, so the caller's transform is restored
            // first.
            this.Transform = transform;
          }
          // Decorations need a visible fore color; runs with flag p set get none.
          if (foreArgb != 0U && !glyphRun.p)
          {
            // Right-to-left runs extend leftward from their offset, so the start moves back by the
            // run length.
            if (rightToLeft)
              runX -= runLength;
            if (format.Strikethrough)
            {
              // Spans are in run order, so the cursor only moves forward until it reaches the span
              // whose last run index covers this run.
              while (strikeSpan.b < runIndex)
                strikeSpan = strikeouts[++strikeIndex];
              // Decoration positions are measured upward from the baseline, hence the subtraction.
              float strikeY = baselineY - strikeSpan.c;
              float lineThickness = strikeSpan.d;
              float runEndX = runX + runLength;
              // Depending on run flags q and r the line is drawn per span or per run by the helper
              // routines; otherwise a straight antialiased line covers the run.
              if (glyphRun.q)
                this.DrawDecorationSpan(strikeSpan, runIndex, glyphRun, lineThickness, strikeY, runX, runEndX, unitsToSize);
              else if (glyphRun.r)
              {
                this.DrawRunDecoration(glyphRun, lineThickness, strikeY, runX, runEndX, unitsToSize);
              }
              else
              {
                SKPaint skPaint = new SKPaint();
                skPaint.Style = SKPaintStyle.Stroke;
                skPaint.Color = new SKColor(foreArgb);
                skPaint.BlendMode = this.skBlendMode;
                skPaint.StrokeWidth = lineThickness;
                skPaint.IsAntialias = true;
                using (SKPaint paint = skPaint)
                  canvas.DrawLine(new SKPoint(runX, strikeY), new SKPoint(runEndX, strikeY), paint);
              }
            }
            if (format.UnderlineOrDoubleUnderline)
            {
              while (underlineSpan.b < runIndex)
                underlineSpan = underlines[++underlineIndex];
              float underlineY = baselineY - underlineSpan.c;
              float underlineThickness = underlineSpan.d;
              float runEndX = runX + runLength;
              if (!format.DoubleUnderline)
              {
                if (glyphRun.q)
                  this.DrawDecorationSpan(underlineSpan, runIndex, glyphRun, underlineThickness, underlineY, runX, runEndX, unitsToSize);
                else if (glyphRun.r)
                {
                  this.DrawRunDecoration(glyphRun, underlineThickness, underlineY, runX, runEndX, unitsToSize);
                }
                else
                {
                  SKPaint skPaint = new SKPaint();
                  skPaint.Style = SKPaintStyle.Stroke;
                  skPaint.Color = new SKColor(foreArgb);
                  skPaint.BlendMode = this.skBlendMode;
                  skPaint.StrokeWidth = underlineThickness;
                  skPaint.IsAntialias = true;
                  using (SKPaint paint = skPaint)
                    canvas.DrawLine(new SKPoint(runX, underlineY), new SKPoint(runEndX, underlineY), paint);
                }
              }
              else
              {
                // A double underline is two lines of half thickness set 0.75 thickness above and
                // below: thickness 2 at y = 10 gives 1-wide lines at 8.5 and 11.5.
                float halfThickness = underlineThickness * 0.5f;
                float upperY = underlineY - halfThickness * 1.5f;
                float lowerY = underlineY + halfThickness * 1.5f;
                if (glyphRun.q)
                {
                  this.DrawDecorationSpan(underlineSpan, runIndex, glyphRun, halfThickness, upperY, runX, runEndX, unitsToSize);
                  this.DrawDecorationSpan(underlineSpan, runIndex, glyphRun, halfThickness, lowerY, runX, runEndX, unitsToSize);
                }
                else if (glyphRun.r)
                {
                  this.DrawRunDecoration(glyphRun, halfThickness, upperY, runX, runEndX, unitsToSize);
                  this.DrawRunDecoration(glyphRun, halfThickness, lowerY, runX, runEndX, unitsToSize);
                }
                else
                {
                  SKPaint skPaint = new SKPaint();
                  skPaint.Style = SKPaintStyle.Stroke;
                  skPaint.Color = new SKColor(foreArgb);
                  skPaint.BlendMode = this.skBlendMode;
                  skPaint.StrokeWidth = halfThickness;
                  skPaint.IsAntialias = true;
                  using (SKPaint paint = skPaint)
                  {
                    canvas.DrawLine(new SKPoint(runX, upperY), new SKPoint(runEndX, upperY), paint);
                    canvas.DrawLine(new SKPoint(runX, lowerY), new SKPoint(runEndX, lowerY), paint);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>Draws a collection of glyphs.</summary>
    /// <param name="font">The <see cref="T:GrapeCity.Documents.Text.Font" />.</param>
    /// <param name="glyphs">The text rendered as glyphs.</param>
    /// <param name="glyphAdvances">The glyph advance widths in points.</param>
    /// <param name="glyphUtf16">Optinal. One or more UTF-16 representations of UTF-16 source for a glyph. The UTF-16 start indexes are aligned with Glyphs start indexes. Please refer to the <see cref="T:GrapeCity.Documents.Imaging.GcBitmap" /> class for more information.</param>
    /// <param name="length">The length of glyphs array to draw.</param>
    /// <param name="color">The color to draw the glyphs.</param>
    /// <param name="matrix">The transform to apply.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void DrawGlyphs(
      Font font,
      ushort[] glyphs,
      float[] glyphAdvances,
      string[] glyphUtf16,
      int length,
      Color color,
      Matrix3x2 matrix)
    {
      // Draws raw glyphs with per-glyph advances; outline drawing, or a font with no Skia
      // typeface, falls back to the base implementation.
      if (this.DrawTextAsPath)
      {
        base.DrawGlyphs(font, glyphs, glyphAdvances, glyphUtf16, length, color, matrix);
      }
      else
      {
        // Same lazy cache creation as in text-line drawing.
        SkiaFontCache fontCache = this.FontCache;
        if (fontCache == null)
        {
          SkiaFontCache skiaFontCache = new SkiaFontCache();
          this.FontCache = skiaFontCache;
          fontCache = skiaFontCache;
          skiaFontCache.ReleaseReference();
        }
        SKTypeface skTypeface = fontCache.GetTypeface(font);
        if (skTypeface == null)
        {
          base.DrawGlyphs(font, glyphs, glyphAdvances, glyphUtf16, length, color, matrix);
        }
        else
        {
          GcGraphics.SanitizeGlyphs(font, glyphs, length);
          Matrix3x2 transform = this.Transform;
          // Negating the second row flips the matrix's y axis before it becomes the canvas
          // transform.
          matrix.M21 = -matrix.M21;
          matrix.M22 = -matrix.M22;
          this.Transform = matrix;
          // Glyph x positions are running sums of the advances: advances [5, 6, 4] give positions
          // [0, 5, 11].
          float[] positions = new float[length];
          float penX = 0.0f;
          for (int index = 0; index < length; ++index)
          {
            positions[index] = penX;
            penX += glyphAdvances[index];
          }
          // Font size 1, so the supplied matrix alone scales the glyphs.
          using (SKFont skFont = new SKFont(skTypeface, 1f, 1f, 0.0f))
          {
            using (SKTextBlobBuilder skTextBlobBuilder = new SKTextBlobBuilder())
            {
              skTextBlobBuilder.AddHorizontalRun(new ReadOnlySpan<ushort>(glyphs, 0, length), skFont, new ReadOnlySpan<float>(positions), 0.0f);
              using (SKTextBlob text = skTextBlobBuilder.Build())
              {
                SKPaint skPaint = new SKPaint();
                skPaint.Style = SKPaintStyle.Fill;
                skPaint.Color = SkiaConverters.ToSkiaColor(color);
                skPaint.BlendMode = this.skBlendMode;
                using (SKPaint paint = skPaint)
                  this.canvas.DrawText(text, 0.0f, 0.0f, paint);
              }
            }
          }
          // The caller's transform is restored after drawing.
          this.Transform = transform;
        }
      }
    }

    /// <summary>
    /// Clip region that remembers either a rectangle or a closed path, plus the canvas save count
    /// it was applied at; 0 means not applied.
    /// </summary>
    private class ClipRegion : IClipRegion, IDisposable
    {
      private SkiaPath path;
      private RectangleF bounds;
      private int savedLevel;

      internal ClipRegion(RectangleF bounds) => this.bounds = bounds;

      internal ClipRegion(SkiaPath path)
      {
        // Closes the caller's path in place before storing it.
        path.Close();
        this.path = path;
      }

      /// <summary>
      /// Holds no native resource; the path is neither owned nor disposed here.
      /// </summary>
      public void Dispose()
      {
      }

      internal SkiaPath ClipPath
      {
        get => this.path;
        set => this.path = value;
      }

      internal RectangleF ClipBounds
      {
        get => this.bounds;
        set => this.bounds = value;
      }

      /// <summary>
      /// Nonzero while the region is applied to the canvas; InternalRemoveClip resets it to 0.
      /// </summary>
      internal int SavedLevel
      {
        get => this.savedLevel;
        set
        {
          // Applying a region that is already applied throws; only clearing to 0 or setting from 0
          // is allowed.
          if (value != 0 && this.savedLevel != 0)
            throw new Exception(Strings.ClipRegionIsInUse);
          this.savedLevel = value;
        }
      }
    }

    /// <summary>
    /// Snapshot pushed by PushTransparencyLayer: the blend mode to restore and the canvas save
    /// count expected when the layer is popped.
    /// </summary>
    private struct LayerState
    {
      public BlendMode BlendMode;
      public int SaveCount;
    }
  }
}
