/*
 * Draws an 18-unit square checkbox as a rounded rectangle with NGraphics, filled with CheckedColor
 * when Checked and with BackgroundColor otherwise. Every bindable property has a change callback
 * that calls Redraw. Redraw converts the Xamarin colors into the PenColor and BrushColor fields
 * and invalidates the view, and Draw reads only those fields. OnSizeRequest also calls Redraw, so
 * the fields are filled before layout-driven drawing even if no property has changed.
 */
using System;

using Xamarin.Forms;
using NControl.Abstractions;

using NGraphics;

using FontModel = NGraphics.Font;

using UIColor = Xamarin.Forms.Color;
using Color = Xamarin.Forms.Color;
using Point = NGraphics.Point;
using Rect = NGraphics.Rect;


namespace POEMate
{
  public class RectCheckbox : NControl.Abstractions.NControlView {

    /// <summary>
    /// Each property registers one of the static callbacks below, so any value change, including
    /// one made through a binding, leads to Redraw.
    /// </summary>
    public static BindableProperty CornerRadiusProperty =
      BindableProperty.Create<RectCheckbox, int>(p => p.CornerRadius, 2, BindingMode.OneWay, null, IntValueChanged);
    public static BindableProperty BorderWidthProperty =
      BindableProperty.Create<RectCheckbox, int>(p => p.BorderWidth, 1, BindingMode.OneWay, null, IntValueChanged);
    public static BindableProperty BackgroundColorProperty =
      BindableProperty.Create<RectCheckbox, UIColor>(p => p.BackgroundColor, Color.Transparent, BindingMode.OneWay, null, ColorChanged);
    public static BindableProperty CheckedColorProperty =
      BindableProperty.Create<RectCheckbox, UIColor>(p => p.CheckedColor, Color.Green, BindingMode.OneWay, null, ColorChanged); 
    public static BindableProperty BorderColorProperty =
      BindableProperty.Create<RectCheckbox, UIColor>(p => p.BorderColor, Color.Black, BindingMode.OneWay, null, ColorChanged);   
    /// <summary>
    /// TwoWay, so a bound source follows changes made through the Checked setter.
    /// </summary>
    public static BindableProperty CheckedProperty =
      BindableProperty.Create<RectCheckbox, bool>(p => p.Checked, false, BindingMode.TwoWay, null, CheckedChanged);


    /// <summary>
    /// Cached NGraphics versions of the current colors, written only by Redraw.
    /// </summary>
    public NGraphics.Color BrushColor;
    public NGraphics.Color PenColor;

    public RectCheckbox()
    {
      HeightRequest = 18;
      WidthRequest = 18;
      HorizontalOptions = LayoutOptions.End;
      VerticalOptions = LayoutOptions.Center;

      // Taps pass through to the views beneath, so the control does not react to touch itself.
      InputTransparent = true;
    }


    public int CornerRadius {
      get { return (int)GetValue(CornerRadiusProperty); }
      set {
        // Returning on an equal value skips SetValue and the property-changed event; on a real
        // change, SetValue alone already triggers the Redraw callback.
        if (CornerRadius == value) return;
        SetValue(CornerRadiusProperty, value);
        OnPropertyChanged();
      }
    }
    public int BorderWidth {
      get { return (int)GetValue(BorderWidthProperty); }
      set {
        if (BorderWidth == value) return;
        SetValue(BorderWidthProperty, value);
        OnPropertyChanged();
      }
    }
    public UIColor BackgroundColor {
      get { return (UIColor)GetValue(BackgroundColorProperty); }
      set {
        if (BackgroundColor == value) return;
        SetValue(BackgroundColorProperty, value);  
        OnPropertyChanged();
      }
    }
    public UIColor CheckedColor {
      get { return (UIColor)GetValue(CheckedColorProperty); }
      set {
        if (CheckedColor == value) return;
        SetValue(CheckedColorProperty, value);
        OnPropertyChanged();
      }
    }
    public UIColor BorderColor {
      get { return (UIColor)GetValue(BorderColorProperty); }
      set {
        if (BorderColor == value) return;
        SetValue(BorderColorProperty, value);
        OnPropertyChanged();
      }
    }
    public bool Checked {
      get { return (bool)GetValue(CheckedProperty); }
      set {
        if (Checked == value) return;
        SetValue(CheckedProperty, value);
        OnPropertyChanged();
      }
    }


    private void Redraw()
    {

      PenColor = new NGraphics.Color(BorderColor.R, BorderColor.G, BorderColor.B, BorderColor.A);
      // The fill depends on Checked, while the border pen always uses BorderColor.
      if (Checked) {
        BrushColor = new NGraphics.Color(CheckedColor.R, CheckedColor.G, CheckedColor.B, CheckedColor.A);
      } else {
        BrushColor = new NGraphics.Color(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, BackgroundColor.A);
      }

      Invalidate();
    }

    public override void Draw(ICanvas canvas, Rect rect)
    {
      base.Draw(canvas, rect);

      var brush = new SolidBrush(BrushColor);
      // Half the stroke width, rounded away from zero: BorderWidth 1 gives 1 and BorderWidth 3
      // gives 2. Insetting the path by r keeps the stroke inside rect.
      var r = Math.Round((double)BorderWidth / 2, MidpointRounding.AwayFromZero);
      // Offset where each corner curve starts; with the defaults CornerRadius 2 and BorderWidth 1
      // it is 3, so on an 18x18 rect the straight edges run from 3 to 15.
      var br = CornerRadius + r;
      var w = rect.Width;
      var h = rect.Height;
      var pen = new Pen(PenColor, BorderWidth);

      // The path runs clockwise from the top-left; each edge line is followed by a cubic curve
      // whose middle control point is the inset corner, which bends the path around it.
      canvas.DrawPath(
        new PathOp[] {
            new MoveTo( br, r ),
            new LineTo( w - br, r ),
            new CurveTo( new Point(w - br, r), new Point(w - r, r), new Point(w - r, br) ),
            new LineTo( w - r, h - br ),
            new CurveTo( new Point(w - r, h - br), new Point(w - r, h - r), new Point(w - br, h - r) ),
            new LineTo( br, h - r ),
            new CurveTo( new Point(br, h - r), new Point(r, h - r), new Point(r, h - br) ),
            new LineTo( r, br ),
            new CurveTo( new Point(r, br), new Point(r, r), new Point(br, r) ),
            new ClosePath()
        },
        pen,
        brush
      );
    }

    /// <summary>
    /// The casts assume the bindable is a RectCheckbox, which holds because these properties are
    /// declared on this class.
    /// </summary>
    static void IntValueChanged(BindableObject bindable, int oldValue, int newValue) { (bindable as RectCheckbox).Redraw(); }
    static void ColorChanged(BindableObject bindable, Color oldValue, Color newValue) { (bindable as RectCheckbox).Redraw(); }
    static void CheckedChanged(BindableObject bindable, bool oldValue, bool newValue) { (bindable as RectCheckbox).Redraw(); }
    protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
    {
      Redraw();
      return base.OnSizeRequest(widthConstraint, heightConstraint);
    }
    
  }

}
