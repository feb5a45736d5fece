/*
 * Draws fourteen small circles in a ring on MainCanvas, each fainter than the one before, and
 * spins the ring forever by turning MainTrans in discrete steps. The constructor builds the
 * circles with whatever CircleColor holds at that moment, normally the default. When CircleColor
 * changes later, as when it is set from XAML after construction, the change callback recolors
 * every circle but keeps the alpha each one got at creation, so the fading tail survives.
 */
namespace RennoNia 
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    //キャンバス内に円を指定数だけ配置して、
    //RotateTransform をキーフレームアニメーションで回し続ける。
    /// <summary>
    /// Interaction logic for BusyIndicator.xaml
    /// </summary>
    /// <example>
    /// <code title="XAMLでの使い方" description=" " language="xml">
    /// <![CDATA[
    /// <BusyIndicator Height="100"
    ///   Width="100"
    ///   CircleColor="{DynamicResource SamplCtrl_BusyIndicator_BorderCircle}"/>
    /// ]]>
    /// </code>
    /// </example>
	public partial class BusyIndicator
	{
		public BusyIndicator()
		{
			this.InitializeComponent();
            // Insert code required on object creation below this point.

            double centreX = 50;
            double centreY = 50;
            double circleRadius = 35;
            int noOfCircles = 14;
            // With 14 circles each step is 360/14 ≈ 25.71 degrees, and the offset added below is a
            // fifth of that, about 5.14 degrees.
            double anglePerCircle = 360.0 / noOfCircles;
            double angleCoveredByCircle = anglePerCircle * 0.2;
            double endX;
            double endY;
            double startX;
            double startY;

            for (int thePoint = 0; thePoint < (noOfCircles); thePoint++)
            {
                startY = Math.Sin((270 - (thePoint * anglePerCircle)) / 180 * Math.PI);
                startX = Math.Cos((270 - (thePoint * anglePerCircle)) / 180 * Math.PI);

                endY = Math.Sin((270 - ((thePoint + 1) * anglePerCircle)
                                + angleCoveredByCircle) / 180 * Math.PI);
                endX = Math.Cos((270 - ((thePoint + 1) * anglePerCircle)
                                + angleCoveredByCircle) / 180 * Math.PI);

                // Each centre sits on a radius of 35 around (50,50) at the angle held in endX and
                // endY. For the first circle that angle is 270 − 25.71 + 5.14 ≈ 249.4 degrees,
                // which puts the centre near (37.7, 17.2), since y grows downward in WPF.
                startX = (circleRadius * endX) + centreX;
                startY = (circleRadius * endY) + centreY;

                Path circle = new Path();
                EllipseGeometry ellipse = new EllipseGeometry();
                ellipse.Center = new Point(startX, startY);
                ellipse.RadiusX = 2;
                ellipse.RadiusY = 2;

                //どうということのない幾何図形 Ellipse
                circle.Data = ellipse;

                // Alpha falls with the index. Circle 0 gets 255, and circle 13 gets 255 −
                // 13·256/14 = 255 − 237 = 18 with integer division, so the ring fades from the
                // first circle to the last.
                circle.Stroke = new SolidColorBrush(
                    Color.FromArgb((byte)(255 - (thePoint * 256 / noOfCircles)),
                        CircleColor.R, CircleColor.G, CircleColor.B));
                circle.StrokeThickness = 5;
                MainCanvas.Children.Add(circle);
            }

            //幾何図形Ellipseを回転させる アニメーションフィールド
            DoubleAnimationUsingKeyFrames anim
                = new DoubleAnimationUsingKeyFrames();
            anim.RepeatBehavior = RepeatBehavior.Forever;
            // A cycle lasts one step past the last key time, so the last step is shown too.
            anim.Duration = TimeSpan.FromMilliseconds(noOfCircles * 80);

            // Discrete key frames make the angle jump rather than glide. Every 80 ms it advances
            // by one circle spacing (0, 25.71, … 334.29 degrees), so the dots seem to step around
            // the ring. At 1120 ms the cycle restarts at 0, which looks the same as 360.
            for (int thePoint = 0; thePoint < (noOfCircles); thePoint++)
            {
                anim.KeyFrames.Add(new DiscreteDoubleKeyFrame()
                {
                    KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(thePoint * 80)),
                    Value = thePoint * anglePerCircle,
                });
            }

            //楕円を回転させるアニメを開始
            MainTrans.BeginAnimation(RotateTransform.AngleProperty, anim);
		}

        public Color CircleColor
        {
            get { return (Color)GetValue(CircleColorProperty); }
            set { SetValue(CircleColorProperty, value); }
        }

        //依存プロパティ実装
        public static readonly DependencyProperty CircleColorProperty =
            DependencyProperty.Register("CircleColor", typeof(Color),
            typeof(BusyIndicator), new UIPropertyMetadata(
                Color.FromRgb(0x5A, 0x75, 0x99),
                (d, e) => (d as BusyIndicator).OnCircleColorPropertyChanged(e)));

        //依存プロパティ実装
        public void OnCircleColorPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            //XAMLビルド時にギリ。。
            if (MainCanvas == null) { return; }

            //XAMLビルド時にギリ。。
            if (MainCanvas.Children == null) { return; }

            // Each child is taken to be a Shape with a SolidColorBrush stroke, which is what the
            // constructor adds; only the RGB is replaced, and each stored alpha is kept.
            foreach (Object x in MainCanvas.Children)
            {
                //Canvasの子要素

                //型asで変換可能なら変換する
                Shape s = x as Shape;

                SolidColorBrush c = s.Stroke as SolidColorBrush;

                System.Windows.Media.Color mColor = c.Color;
                byte mAlpha = mColor.A; 
                s.Stroke = new SolidColorBrush(Color.FromArgb(
                    mAlpha,
                    CircleColor.R, CircleColor.G, CircleColor.B));
                    
            }
        }
	}
}
