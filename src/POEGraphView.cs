using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace POEMate
{
    public class POEGraphView : View
    {
        public static readonly BindableProperty CTXProperty =
            BindableProperty.Create(nameof(CTX), typeof(float), typeof(POEGraphView), 0f);
        public static readonly BindableProperty CTYProperty =
            BindableProperty.Create(nameof(CTY), typeof(float), typeof(POEGraphView), 0f);
        public static readonly BindableProperty ScaleFactorProperty =
            BindableProperty.Create(nameof(ScaleFactor), typeof(float), typeof(POEGraphView), 1.5f);
        public static readonly BindableProperty MasterWidthProperty =
            BindableProperty.Create(nameof(MasterWidth), typeof(int), typeof(POEGraphView), 0);
        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create(nameof(SearchText), typeof(string), typeof(POEGraphView), "", BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                App.skilltree?.SearchNodes((string)newvalue);
                ((POEGraphView)bindable).Redraw();
            });
        public static readonly BindableProperty AscendancyClassProperty =
            BindableProperty.Create(nameof(AscendancyClass), typeof(string), typeof(POEGraphView), "");
        public static readonly BindableProperty Ascendancy2ClassProperty =
            BindableProperty.Create(nameof(Ascendancy2Class), typeof(string), typeof(POEGraphView), "");
        public static readonly BindableProperty ShouldRedrawProperty =
            BindableProperty.Create(nameof(ShouldRedraw), typeof(bool), typeof(POEGraphView), false);
        public static readonly BindableProperty ShouldReloadProperty =
            BindableProperty.Create(nameof(ShouldReload), typeof(bool), typeof(POEGraphView), false);

        public SkillTree skilltree;
        public List<byte[]> Textures = new List<byte[]>();
        public byte[] AscendancyBackgroundTextureData;
        public byte[] Ascendancy2BackgroundTextureData;
        public bool AscendancyPanelOpen;
        public bool Ascendancy2PanelOpen;

        public float CTX
        {
            get { return (float)GetValue(CTXProperty); }
            set { SetValue(CTXProperty, value); }
        }

        public float CTY
        {
            get { return (float)GetValue(CTYProperty); }
            set { SetValue(CTYProperty, value); }
        }

        public float ScaleFactor
        {
            get { return (float)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        public int MasterWidth
        {
            get { return (int)GetValue(MasterWidthProperty); }
            set { SetValue(MasterWidthProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public string AscendancyClass
        {
            get { return (string)GetValue(AscendancyClassProperty); }
            set { SetValue(AscendancyClassProperty, value); }
        }

        public string Ascendancy2Class
        {
            get { return (string)GetValue(Ascendancy2ClassProperty); }
            set { SetValue(Ascendancy2ClassProperty, value); }
        }

        public bool ShouldRedraw
        {
            get { return (bool)GetValue(ShouldRedrawProperty); }
            set { SetValue(ShouldRedrawProperty, value); }
        }

        public bool ShouldReload
        {
            get { return (bool)GetValue(ShouldReloadProperty); }
            set { SetValue(ShouldReloadProperty, value); }
        }

        public void Redraw()
        {
            ShouldRedraw = !ShouldRedraw;
        }

        public void Reload()
        {
            ShouldReload = !ShouldReload;
        }

        // The view's centre (px) shows the tree point (-CTX, -CTY); ScaleFactor is tree units per pixel.
        public Point ScreenToTree(double x, double y)
        {
            return new Point((x - StaticDimensions.AndroidWidth / 2) * ScaleFactor - CTX, (y - StaticDimensions.AndroidHeight / 2) * ScaleFactor - CTY);
        }

        public void MoveToChar(int classIndex)
        {
            if (App.skilltree == null || !App.skilltree.StartNodes.ContainsKey(classIndex))
            {
                return;
            }
            Point start = App.skilltree.StartNodes[classIndex].Position;
            CTX = -(float)start.X;
            CTY = -(float)start.Y;
            Redraw();
        }

        public void TapOnCoords(double x, double y)
        {
            Point tree = ScreenToTree(x, y);
            if (!TapOnAscendancyButton(tree))
            {
                App.skilltree.TapOnCoords(tree.X, tree.Y);
                if (App.skilltree.LastTappedNode != null)
                {
                    App.UI.ShowNodeTooltip(App.skilltree.LastTappedNode, x.DP(), y.DP());
                }
                else
                {
                    App.UI.HideNodeTooltip();
                }
            }
            Redraw();
        }

        bool TapOnAscendancyButton(Point tree)
        {
            if (string.IsNullOrEmpty(AscendancyClass))
            {
                return false;
            }
            if (IsOnButton(App.skilltree.AscendancyButtonCenter, App.skilltree.AscendancyButtonOff, tree))
            {
                AscendancyPanelOpen = !AscendancyPanelOpen;
                return true;
            }
            if (!string.IsNullOrEmpty(Ascendancy2Class) && IsOnButton(App.skilltree.Ascendancy2ButtonCenter, App.skilltree.Ascendancy2ButtonOff, tree))
            {
                Ascendancy2PanelOpen = !Ascendancy2PanelOpen;
                return true;
            }
            return false;
        }

        bool IsOnButton(Dictionary<string, Point> centers, POEBitmap button, Point tree)
        {
            Point center;
            if (button == null || !centers.TryGetValue(AscendancyClass, out center))
            {
                return false;
            }
            double r = Math.Max(button.Width, button.Height) * button.Scale / 2;
            return Math.Pow(tree.X - center.X, 2) + Math.Pow(tree.Y - center.Y, 2) <= r * r;
        }

        public bool IsNodeClickable(SkillNode node)
        {
            if (!node.IsAscendancy)
            {
                return true;
            }
            if (node.IsAscendancy2)
            {
                return Ascendancy2PanelOpen && node.Ascendancy == Ascendancy2Class;
            }
            return AscendancyPanelOpen && node.Ascendancy == AscendancyClass;
        }

        public void InitGL()
        {
        }

        public void InitTree()
        {
        }

        public void UpdateGL()
        {
        }

        public void DrawGL()
        {
        }

        public void ClearTextures()
        {
            Textures = new List<byte[]>();
        }

        public void InitGLProjection()
        {
        }

        public void SetAscendancyBackground(string Ascendancy, bool Secondary)
        {
        }
    }
}
