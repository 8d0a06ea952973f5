/*
 * Paints one simple shape, chosen by Type, across its whole client rectangle on every paint.
 * Background painting is suppressed, so each case lays down its own background in BackColor. It
 * then draws the shape's outline in ForeColor and any interior in FillColor. Setting Type or
 * FillColor, or resizing, invalidates the control so the new look is repainted. Several inherited
 * properties are hidden from the designer, and a few of them discard assigned values.
 */
namespace eldanix
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class DrawingPrimitive : System.Windows.Forms.Control
    {
        #region Variables

        /// <summary>
        /// Shape painted by default; it matches the DefaultValue declared on Type.
        /// </summary>
        private Primitive         _type = Primitive.RECTANGLE;
        private Color             _fill_color = Color.White;
        /// <summary>
        /// Pen width for outlines and points; no property exposes it.
        /// </summary>
        private float             _pen_width = 1;

        #endregion

        #region Event Handling Code

        // This method is required to keep the control redrawn
        // in the same way as the standard Windows Forms controls do
        protected override void OnResize(System.EventArgs e)
        {
            // Without this, a resize would repaint only the newly exposed strip and leave the old
            // shape's edges behind.
            this.Invalidate();
            base.OnResize(e);
        }

        // Handles painting events on the control
        protected override void OnPaint(PaintEventArgs pe)
        {
            // The pen and brushes are created on each paint and disposed when the using blocks
            // exit.
            using (Pen p = new Pen(this.ForeColor, _pen_width)) {
                using (Brush b_bg = new SolidBrush(this.BackColor)) {
                    using (Brush b_fill = new SolidBrush(this.FillColor)) {
                        Rectangle r = this.ClientRectangle;

                        switch (Type) {
                        // Each edge-line case draws its line first, then fills the rest offset by
                        // one pixel so the fill does not cover the line.
                        case Primitive.LINE_LEFT_VERTICAL:
                            pe.Graphics.DrawLine(p, r.Left, r.Top, r.Left, r.Bottom);
                            r.Offset(1, 0);
                            pe.Graphics.FillRectangle(b_bg, r);
                            break;

                        case Primitive.LINE_CENTER_VERTICAL:
                            pe.Graphics.FillRectangle(b_bg, r);
                            // The midpoint uses integer division: a client area 9 pixels wide,
                            // with Left 0 and Right 9, puts the line at x = 4.
                            pe.Graphics.DrawLine(p, (r.Left+r.Right)/2, r.Top, (r.Left+r.Right)/2, r.Bottom);
                            break;

                        case Primitive.LINE_RIGHT_VERTICAL:
                            // Right and Bottom are one past the last pixel, so the right line uses
                            // Right - 1 and the fill shifts left.
                            pe.Graphics.DrawLine(p, r.Right-1, r.Top, r.Right-1, r.Bottom);
                            r.Offset(-1, 0);
                            pe.Graphics.FillRectangle(b_bg, r);
                            break;

                        case Primitive.LINE_TOP_HORIZONTAL:
                            pe.Graphics.DrawLine(p, r.Left, r.Top, r.Right, r.Top);
                            r.Offset(0, 1);
                            pe.Graphics.FillRectangle(b_bg, r);
                            break;

                        case Primitive.LINE_CENTER_HORIZONTAL:
                            pe.Graphics.FillRectangle(b_bg, r);
                            pe.Graphics.DrawLine(p, r.Left, (r.Top+r.Bottom)/2, r.Right, (r.Top+r.Bottom)/2);
                            break;

                        case Primitive.LINE_BOTTOM_HORIZONTAL:
                            // Bottom - 1 is the last pixel row.
                            pe.Graphics.DrawLine(p, r.Left, r.Bottom-1, r.Right, r.Bottom-1);
                            r.Offset(0, -1);
                            pe.Graphics.FillRectangle(b_bg, r);
                            break;

                        // Diagonals run corner to corner of the full client area over a cleared
                        // background.
                        case Primitive.LINE_LEFT_TO_RIGHT_DIAGONAL:
                            pe.Graphics.FillRectangle(b_bg, r);
                            pe.Graphics.DrawLine(p, r.Left, r.Top, r.Right, r.Bottom);
                            break;

                        case Primitive.LINE_RIGHT_TO_LEFT_DIAGONAL:
                            pe.Graphics.FillRectangle(b_bg, r);
                            pe.Graphics.DrawLine(p, r.Right, r.Top, r.Left, r.Bottom);
                            break;

                        case Primitive.POINT_TOP_LEFT:
                            pe.Graphics.FillRectangle(b_bg, r);
                            // Draws a one-pixel diagonal stroke in the fore colour, then a stroke
                            // in the back colour that starts where the first one ends.
                            pe.Graphics.DrawLine(p, r.Left, r.Top, r.Left+1, r.Top+1);
                            using (Pen np = new Pen(BackColor, _pen_width))
                                pe.Graphics.DrawLine(np, r.Left+1, r.Top+1, r.Left+2, r.Top+2);
                            break;

                        case Primitive.POINT_CENTER:
                            pe.Graphics.FillRectangle(b_bg, r);
                            // The same two strokes as POINT_TOP_LEFT, starting at the centre point
                            // found by integer division.
                            pe.Graphics.DrawLine(p, (r.Left+r.Right)/2, (r.Top+r.Bottom)/2, (r.Left+r.Right)/2+1, (r.Top+r.Bottom)/2+1);
                            using (Pen np = new Pen(BackColor, _pen_width))
                                pe.Graphics.DrawLine(np, (r.Left+r.Right)/2+1, (r.Top+r.Bottom)/2+1, (r.Left+r.Right)/2+2, (r.Top+r.Bottom)/2+2);
                            break;

                        case Primitive.RECTANGLE:
                            // Shrinking by one keeps the outline's right and bottom edges inside
                            // the client area. The fill is then inset one pixel further so it
                            // stays inside the outline.
                            r.Width -= 1; r.Height -= 1;
                            pe.Graphics.DrawRectangle(p, r);
                            r.Inflate(-1, -1);
                            pe.Graphics.FillRectangle(b_fill, r);
                            break;

                        case Primitive.SUNK_RECTANGLE:
                            ControlPaint.DrawBorder3D(pe.Graphics, r, Border3DStyle.Sunken);
                            // The 3D border is two pixels wide, so the fill is inset by two.
                            r.Inflate(-2, -2);
                            pe.Graphics.FillRectangle(b_fill, r);
                            break;

                        case Primitive.ETCHED_RECTANGLE:
                            // The same two-pixel inset as the sunken style, with an etched border.
                            ControlPaint.DrawBorder3D(pe.Graphics, r, Border3DStyle.Etched);
                            r.Inflate(-2, -2);
                            pe.Graphics.FillRectangle(b_fill, r);
                            break;

                        case Primitive.TRIANGLE_PEAK_LEFT:
                            pe.Graphics.FillRectangle(b_bg, r);
                            // After clearing, the rectangle shrinks by one so the outline fits.
                            // For an 11x21 client area, r becomes 10x20 and the points are (10,0),
                            // (10,20) and (0,10). The array is captured inside the call so the
                            // outline reuses the fill's points.
                            r.Width -= 1; r.Height -= 1;
                            Point[] pa;
                            pe.Graphics.FillPolygon(b_fill,
                                pa = new Point[] {
                                new Point(r.Right, r.Top),
                                new Point(r.Right, r.Bottom),
                                new Point(r.Left, (r.Top+r.Bottom)/2) });
                            pe.Graphics.DrawPolygon(p, pa);
                            break;

                        case Primitive.TRIANGLE_PEAK_RIGHT:
                            pe.Graphics.FillRectangle(b_bg, r);
                            r.Width -= 1; r.Height -= 1;
                            Point[] pb;
                            // Mirror of the left triangle: the base is on the left edge and the
                            // peak is at the right middle.
                            pe.Graphics.FillPolygon(b_fill,
                                pb = new Point[] {
                                new Point(r.Left, r.Bottom),
                                new Point(r.Left, r.Top),
                                new Point(r.Right, (r.Top+r.Bottom)/2) });
                            pe.Graphics.DrawPolygon(p, pb);
                            break;

                        case Primitive.TRIANGLE_PEAK_TOP:
                            pe.Graphics.FillRectangle(b_bg, r);
                            r.Width -= 1; r.Height -= 1;
                            Point[] pc;
                            // The base runs along the bottom edge, with the peak at the top
                            // centre.
                            pe.Graphics.FillPolygon(b_fill,
                                pc = new Point[] {
                                new Point(r.Left, r.Bottom),
                                new Point(r.Right, r.Bottom),
                                new Point((r.Left+r.Right)/2, r.Top) });
                            pe.Graphics.DrawPolygon(p, pc);
                            break;

                        case Primitive.TRIANGLE_PEAK_BOTTOM:
                            pe.Graphics.FillRectangle(b_bg, r);
                            r.Width -= 1; r.Height -= 1;
                            Point[] pd;
                            // The base runs along the top edge, with the peak at the bottom
                            // centre.
                            pe.Graphics.FillPolygon(b_fill,
                                pd = new Point[] {
                                new Point(r.Right, r.Top),
                                new Point(r.Left, r.Top),
                                new Point((r.Left+r.Right)/2, r.Bottom) });
                            pe.Graphics.DrawPolygon(p, pd);
                            break;
                                                
                        case Primitive.ELLIPSE:
                            pe.Graphics.FillRectangle(b_bg, r);
                            // The fill goes first so the outline drawn after it stays visible at
                            // the edge.
                            r.Width -= 1; r.Height -= 1;
                            pe.Graphics.FillEllipse(b_fill, r);
                            pe.Graphics.DrawEllipse(p, r);
                            break;
                        }
                    }
                }
            }
        }

        // The background is painted in OnPaint, so that flicker would be
        // avoided when control is repainted
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pe)
        {
        }
        #endregion

        #region Design-Time Properties

        [
        DefaultValue(Primitive.RECTANGLE),
        Category("Appearance"),
        Description("Type of the drawn primitive.")
        ]
        public Primitive Type
        {
            get { return this._type; }
            // Invalidate makes a new type show at once.
            set { this._type = value; this.Invalidate(); }
        }

        [
        Category("Appearance"),
        DefaultValue(typeof(Color), "White"),
        Description("A color the primitive will be filled with.")
        ]
        public Color FillColor
        {
            get { return this._fill_color; }
            // Invalidate repaints with the new fill colour.
            set { this._fill_color = value; this.Invalidate(); }
        }

        #region Hidden Properties

        /// <summary>
        /// Browsable(false) hides the property from the designer's property grid, and
        /// EditorBrowsable Advanced hides it from default code completion. The value still passes
        /// through to the base control.
        /// </summary>
        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new ImeMode ImeMode
        {
            get { return base.ImeMode; }
            set { base.ImeMode = value; }
        }

        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new int TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new bool TabStop
        {
            get { return base.TabStop; }
            set { base.TabStop = value; }
        }

        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new bool CausesValidation
        {
            get { return base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        /// <summary>
        /// The setter discards the value, so the base background image stays as it was; OnPaint
        /// never draws it anyway.
        /// </summary>
        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced),
        ]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { }
        }

        /// <summary>
        /// Assignments are ignored; OnPaint draws no text, so the font is never used.
        /// </summary>
        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced),
        ]
        public override Font Font
        {
            get { return base.Font; }
            set { }
        }

        /// <summary>
        /// Assignments are ignored, and the getter reports the base value.
        /// </summary>
        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced),
        ]
        public override RightToLeft RightToLeft
        {
            get { return base.RightToLeft; }
            set { }
        }

        /// <summary>
        /// Hidden from the designer but, unlike Font, still stores what is assigned.
        /// </summary>
        [
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Advanced),
        ]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }
        #endregion
        #endregion

        /// <summary>
        /// The shapes OnPaint knows. Any other value paints nothing, not even the background.
        /// </summary>
        [ComVisible(false)]
        public enum Primitive
        {
            LINE_LEFT_VERTICAL,
            LINE_CENTER_VERTICAL,
            LINE_RIGHT_VERTICAL,
            LINE_TOP_HORIZONTAL,
            LINE_CENTER_HORIZONTAL,
            LINE_BOTTOM_HORIZONTAL,
            LINE_LEFT_TO_RIGHT_DIAGONAL,
            LINE_RIGHT_TO_LEFT_DIAGONAL,
            POINT_TOP_LEFT,
            POINT_CENTER,
            RECTANGLE,
            SUNK_RECTANGLE,
            ETCHED_RECTANGLE,
            /// <summary>
            /// Triangles are named for the direction their peak points.
            /// </summary>
            TRIANGLE_PEAK_LEFT,
            TRIANGLE_PEAK_RIGHT,
            TRIANGLE_PEAK_TOP,
            TRIANGLE_PEAK_BOTTOM,
            ELLIPSE
        }
    }
}
