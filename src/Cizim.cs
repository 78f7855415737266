/*
 * Builds each icon as two GraphicsPath objects on a 24-unit grid, one stroked with a round pen and
 * one filled, then maps both into the target rectangle with one matrix. C appends open polylines,
 * Dondur turns a finished shape about the grid centre and Yay appends an arrowed arc; each only
 * changes the path it is given. KalkanYolu returns a closed outline fitted to any rectangle, which
 * Simge also uses for one icon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DorviVik.Antivirus
{
    /// <summary>Çizgi simgeleri ve kalkan şekli; sanat dosyası yerine kodla çizilir.</summary>
    public static class Cizim
    {
        /// <summary>
        /// Draws icon s fitted (square, centred) into r. Shapes are laid out on a 24x24 grid and
        /// then transformed, so the pen keeps its own width: kalem scaled by Tema.Df.
        /// </summary>
        public static void Simge(Graphics g, SimgeTuru s, RectangleF r, Color renk, float kalem)
        {
            using (GraphicsPath p = new GraphicsPath())
            using (GraphicsPath dolu = new GraphicsPath())
            using (Matrix m = new Matrix())
            using (Pen k = new Pen(renk, Tema.Df(kalem)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            using (SolidBrush b = new SolidBrush(renk))
            {
                switch (s)
                {
                    case SimgeTuru.Ev:
                        // A peak from (3,11.5) up to (12,3.5), an open box below it and a smaller
                        // open box standing on its bottom edge.
                        C(p, 3, 11.5f, 12, 3.5f, 21, 11.5f);
                        C(p, 5.5f, 9.5f, 5.5f, 20.5f, 18.5f, 20.5f, 18.5f, 9.5f);
                        C(p, 10, 20.5f, 10, 14.5f, 14, 14.5f, 14, 20.5f);
                        break;
                    case SimgeTuru.Tara:
                        // The circle's centre is (10,10) with radius 6.5; along the diagonal its
                        // edge is near (14.6,14.6), so the stroke starts just outside it.
                        p.AddEllipse(3.5f, 3.5f, 13, 13);
                        C(p, 14.8f, 14.8f, 20.5f, 20.5f);
                        break;
                    case SimgeTuru.Karantina:
                        p.AddRectangle(new RectangleF(3, 4, 18, 5));
                        C(p, 4.5f, 9, 4.5f, 20, 19.5f, 20, 19.5f, 9);
                        C(p, 10, 13, 14, 13);
                        break;
                    case SimgeTuru.Supurge:
                        // Upright broom, tilted 40 degrees afterwards.
                        C(p, 12, 0.5f, 12, 10);
                        p.AddRectangle(new RectangleF(8.5f, 10, 7, 3));
                        C(p, 8.5f, 13, 6, 23, 18, 23, 15.5f, 13);
                        C(p, 10.7f, 16, 10.2f, 23); C(p, 13.3f, 16, 13.8f, 23);
                        Dondur(p, 40);
                        break;
                    case SimgeTuru.Roket:
                        // Upright rocket, tilted 45 degrees afterwards.
                        p.StartFigure();
                        p.AddBezier(12, 1.5f, 15, 4, 15.5f, 7, 15.5f, 10);
                        // Within one figure GDI+ joins each segment's end to the next one's start,
                        // so the jump from (15.5,17) to (8.5,17) draws the bottom edge.
                        p.AddLine(15.5f, 10, 15.5f, 17); p.AddLine(8.5f, 17, 8.5f, 10);
                        p.AddBezier(8.5f, 10, 8.5f, 7, 9, 4, 12, 1.5f);
                        p.CloseFigure();
                        p.AddEllipse(10.2f, 7.3f, 3.6f, 3.6f);
                        C(p, 8.5f, 12.5f, 5.5f, 16, 5.5f, 19.5f, 8.5f, 17);
                        C(p, 15.5f, 12.5f, 18.5f, 16, 18.5f, 19.5f, 15.5f, 17);
                        C(p, 10.5f, 19.5f, 12, 22.5f, 13.5f, 19.5f);
                        Dondur(p, 45);
                        break;
                    case SimgeTuru.Rapor:
                        // One stroke goes round the outline with its cut corner back to the start
                        // at (14,2.5), then down and right to (19,7.5) to draw the two inner
                        // lines.
                        C(p, 14, 2.5f, 5, 2.5f, 5, 21.5f, 19, 21.5f, 19, 7.5f, 14, 2.5f, 14, 7.5f, 19, 7.5f);
                        C(p, 8.5f, 12, 15.5f, 12); C(p, 8.5f, 15.5f, 15.5f, 15.5f); C(p, 8.5f, 19, 12.5f, 19);
                        break;
                    case SimgeTuru.Kalkan:
                        // For the 16x19 box at (4,2.5) the outline runs from (12,2.5) at the top
                        // to (12,21.5) at the bottom; connect false keeps it a figure of its own.
                        p.AddPath(KalkanYolu(new RectangleF(4, 2.5f, 16, 19)), false);
                        C(p, 12, 6.5f, 12, 17.5f);
                        break;
                    case SimgeTuru.Saat:
                        p.AddEllipse(3, 3, 18, 18);
                        C(p, 12, 7, 12, 12, 15.5f, 14);
                        break;
                    case SimgeTuru.Yenile:
                        // Each arc spans 125 degrees and the two start 180 apart, leaving two
                        // 55-degree gaps: the first ends at 325, 55 short of the second's start at
                        // 20.
                        Yay(p, 200, 125); Yay(p, 20, 125);
                        break;
                    case SimgeTuru.Bilgi:
                        p.AddEllipse(3, 3, 18, 18);
                        C(p, 12, 11, 12, 16.5f);
                        dolu.AddEllipse(10.7f, 6.6f, 2.6f, 2.6f);
                        break;
                    case SimgeTuru.Klasor:
                        C(p, 3, 19.5f, 3, 4.5f, 9.5f, 4.5f, 11.5f, 7.5f, 21, 7.5f, 21, 19.5f);
                        p.CloseFigure();
                        C(p, 3, 10.5f, 21, 10.5f);
                        break;
                    case SimgeTuru.Usb:
                        C(p, 12, 5, 12, 19);
                        dolu.AddPolygon(new[] { new PointF(12, 1.5f), new PointF(14.5f, 5.5f), new PointF(9.5f, 5.5f) });
                        dolu.AddEllipse(10, 18.5f, 4, 4);
                        C(p, 12, 16, 7, 12.5f, 7, 10);
                        p.AddEllipse(5.5f, 7, 3, 3);
                        C(p, 12, 14, 17, 10.5f, 17, 9);
                        dolu.AddRectangle(new RectangleF(15.5f, 6, 3, 3));
                        break;
                    case SimgeTuru.Carpi:
                        C(p, 6, 6, 18, 18); C(p, 18, 6, 6, 18);
                        break;
                    case SimgeTuru.Tamam:
                        C(p, 4.5f, 12.5f, 9.5f, 17.5f, 19.5f, 6.5f);
                        break;
                    case SimgeTuru.Uyari:
                        C(p, 12, 3, 22, 20.5f, 2, 20.5f); p.CloseFigure();
                        C(p, 12, 9.5f, 12, 14);
                        dolu.AddEllipse(10.8f, 16.1f, 2.4f, 2.4f);
                        break;
                    case SimgeTuru.Indir:
                        C(p, 12, 3, 12, 15); C(p, 7, 10, 12, 15, 17, 10);
                        C(p, 4, 15, 4, 20, 20, 20, 20, 15);
                        break;
                }
                // o converts grid units to pixels from the shorter side: a 40x30 rectangle gives o
                // 1.25, a 30x30 drawing, and an x offset of (40-30)/2 = 5.
                float o = Math.Min(r.Width, r.Height) / 24f;
                // Matrix calls prepend by default, so points are scaled first and then moved.
                m.Translate(r.X + (r.Width - 24 * o) / 2f, r.Y + (r.Height - 24 * o) / 2f);
                m.Scale(o, o);
                // The path points are transformed, not the Graphics, so the caller's transform on
                // g is left as it was.
                p.Transform(m); dolu.Transform(m);
                g.DrawPath(k, p);
                g.FillPath(b, dolu);
            }
        }

        // Starts a new open figure through the given x,y pairs.
        static void C(GraphicsPath p, params float[] xy)
        {
            PointF[] n = new PointF[xy.Length / 2];
            for (int i = 0; i < n.Length; i++) n[i] = new PointF(xy[2 * i], xy[2 * i + 1]);
            p.StartFigure();
            p.AddLines(n);
        }

        // Rotates the drawing about the grid centre and shrinks it slightly so the corners stay inside.
        static void Dondur(GraphicsPath p, float aci)
        {
            using (Matrix m = new Matrix())
            {
                // Prepended calls act last-first: points move so (12,12) is the origin, are
                // scaled, rotated and moved back. A point 11.5 from the centre, like (12,0.5),
                // ends 10.35 away, inside the 12-unit half grid.
                m.Translate(12, 12); m.Rotate(aci); m.Scale(0.9f, 0.9f); m.Translate(-12, -12);
                p.Transform(m);
            }
        }

        // One arc of the refresh circle with an arrowhead at its clockwise end.
        static void Yay(GraphicsPath p, float bas, float tarama)
        {
            const float R = 8f;
            p.StartFigure();
            p.AddArc(12 - R, 12 - R, 2 * R, 2 * R, bas, tarama);
            double a = (bas + tarama) * Math.PI / 180;
            float x = 12 + R * (float)Math.Cos(a), y = 12 + R * (float)Math.Sin(a);
            // (dx,dy) is the unit tangent toward increasing angle. For an end angle of 90 degrees
            // the tip is (12,20), the tangent (-1,0), and the barbs end at (15.5,16.5) and
            // (15.5,23.5).
            float dx = -(float)Math.Sin(a), dy = (float)Math.Cos(a), u = 3.5f;
            // The head's two barbs point back along the tangent, one to each side of the arc.
            C(p, x - u * (dx + dy), y - u * (dy - dx), x, y, x - u * (dx - dy), y - u * (dy + dx));
        }

        /// <summary>Kalkan dış çizgisi, r'yi tam dolduracak biçimde.</summary>
        public static GraphicsPath KalkanYolu(RectangleF r)
        {
            // Maps fractions of r to points, so (0.5,0) is r's top centre and (0.5,1) its bottom
            // centre.
            Func<float, float, PointF> n = (x, y) => new PointF(r.X + x * r.Width, r.Y + y * r.Height);
            GraphicsPath p = new GraphicsPath();
            // The top edge curves from the centre down to 13% of the height at the right side; the
            // left half repeats each step with mirrored fractions.
            p.AddBezier(n(0.5f, 0), n(0.66f, 0.09f), n(0.84f, 0.13f), n(1, 0.13f));
            p.AddLine(n(1, 0.13f), n(1, 0.47f));
            p.AddBezier(n(1, 0.47f), n(1, 0.75f), n(0.8f, 0.9f), n(0.5f, 1));
            p.AddBezier(n(0.5f, 1), n(0.2f, 0.9f), n(0, 0.75f), n(0, 0.47f));
            p.AddLine(n(0, 0.47f), n(0, 0.13f));
            p.AddBezier(n(0, 0.13f), n(0.16f, 0.13f), n(0.34f, 0.09f), n(0.5f, 0));
            p.CloseFigure();
            return p;
        }
    }
}
