using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MimeNex.Windows.Drawing
{
    /// <summary>
    /// Draws the <see cref="FontIcon"/> icons with GDI+ shapes, in one colour, at any size.
    /// </summary>
    public class FontIconRenderer
    {
        private static readonly FontIconRenderer instance = new FontIconRenderer();

        private FontIconRenderer()
        {
        }

        /// <summary>
        /// Gets the shared renderer.
        /// </summary>
        public static FontIconRenderer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Draws an icon centred in the given bounds.
        /// </summary>
        /// <param name="graphics">The graphics device.</param>
        /// <param name="icon">The icon; <see cref="FontIcon.None"/> draws nothing.</param>
        /// <param name="size">The width and height of the icon, in pixels.</param>
        /// <param name="bounds">The bounds the icon is centred in.</param>
        /// <param name="color">The icon colour.</param>
        public void DrawIcon(Graphics graphics, FontIcon icon, int size, Rectangle bounds, Color color)
        {
            if (graphics == null)
                throw new ArgumentNullException("graphics");

            if (icon == FontIcon.None || size <= 0)
                return;

            // The shapes are laid out on a unit square that is scaled to the icon size. Example: a
            // 16 pixel icon in (0,0,20,30) covers (2,7)-(18,23).
            RectangleF square = new RectangleF(
                bounds.X + (bounds.Width - size) / 2f,
                bounds.Y + (bounds.Height - size) / 2f,
                size,
                size);

            GraphicsState state = graphics.Save();
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (Brush brush = new SolidBrush(color))
                {
                    switch (icon)
                    {
                        case FontIcon.Check:
                            using (Pen pen = new Pen(color, size * 0.15f))
                            {
                                pen.StartCap = LineCap.Round;
                                pen.EndCap = LineCap.Round;
                                pen.LineJoin = LineJoin.Round;
                                graphics.DrawLines(pen, new[]
                                {
                                    Map(square, 0.14f, 0.54f),
                                    Map(square, 0.40f, 0.80f),
                                    Map(square, 0.86f, 0.24f)
                                });
                            }
                            break;

                        case FontIcon.Times:
                            graphics.FillPolygon(brush, Cross(square, 0.40f, 0.08f));
                            break;

                        case FontIcon.ExclamationTriangle:
                            using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
                            {
                                // The mark is added as holes: the alternate fill mode leaves the
                                // areas inside both the triangle and the mark empty.
                                path.AddPolygon(new[]
                                {
                                    Map(square, 0.50f, 0.04f),
                                    Map(square, 0.98f, 0.92f),
                                    Map(square, 0.02f, 0.92f)
                                });
                                path.AddRectangle(Map(square, 0.43f, 0.32f, 0.14f, 0.34f));
                                path.AddEllipse(Map(square, 0.43f, 0.71f, 0.14f, 0.14f));
                                graphics.FillPath(brush, path);
                            }
                            break;

                        case FontIcon.InfoCircle:
                            using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
                            {
                                path.AddEllipse(Map(square, 0.02f, 0.02f, 0.96f, 0.96f));
                                path.AddEllipse(Map(square, 0.42f, 0.18f, 0.16f, 0.16f));
                                path.AddRectangle(Map(square, 0.42f, 0.40f, 0.16f, 0.42f));
                                graphics.FillPath(brush, path);
                            }
                            break;

                        case FontIcon.TimesCircle:
                            using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
                            {
                                path.AddEllipse(Map(square, 0.02f, 0.02f, 0.96f, 0.96f));
                                path.AddPolygon(Cross(square, 0.26f, 0.08f));
                                graphics.FillPath(brush, path);
                            }
                            break;
                    }
                }
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        private static PointF Map(RectangleF square, float x, float y)
        {
            return new PointF(square.X + x * square.Width, square.Y + y * square.Height);
        }

        private static RectangleF Map(RectangleF square, float x, float y, float width, float height)
        {
            return new RectangleF(Map(square, x, y), new SizeF(width * square.Width, height * square.Height));
        }

        /// <summary>
        /// Builds the outline of a diagonal cross centred in the square, as one polygon so that it
        /// can also be cut out of a shape.
        /// </summary>
        /// <param name="square">The icon square.</param>
        /// <param name="arm">The length of each arm from the centre, relative to the square.</param>
        /// <param name="halfWidth">Half the width of the arms, relative to the square.</param>
        private static PointF[] Cross(RectangleF square, float arm, float halfWidth)
        {
            // A plus sign, turned by 45 degrees.
            float[,] plus =
            {
                { -halfWidth, -arm }, { halfWidth, -arm }, { halfWidth, -halfWidth },
                { arm, -halfWidth }, { arm, halfWidth }, { halfWidth, halfWidth },
                { halfWidth, arm }, { -halfWidth, arm }, { -halfWidth, halfWidth },
                { -arm, halfWidth }, { -arm, -halfWidth }, { -halfWidth, -halfWidth }
            };
            float cos = (float)Math.Cos(Math.PI / 4);
            PointF[] points = new PointF[plus.GetLength(0)];
            for (int i = 0; i < points.Length; i++)
            {
                float x = plus[i, 0] * cos - plus[i, 1] * cos;
                float y = plus[i, 0] * cos + plus[i, 1] * cos;
                points[i] = Map(square, 0.5f + x, 0.5f + y);
            }
            return points;
        }
    }
}
