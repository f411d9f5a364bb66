using System;
using System.Drawing;
using System.Windows.Forms;
//Using Syncfusion Library
using Syncfusion;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace QBWebConnector
{
    /// <summary>
    /// Cell model for RTF text; preferred row height is measured in an off-screen RichTextBox that
    /// is never shown, so measuring does not disturb the text being edited.
    /// </summary>
    public class InPlaceRichTextCellModel : GridTextBoxCellModel
    {
        private RichTextBox rtb;
        private InPlaceRichTextCellRenderer renderer;
        
        #region Constructor
        public InPlaceRichTextCellModel(GridModel grid) : base(grid)
        {
            rtb = new RichTextBox();
            rtb.ScrollBars = RichTextBoxScrollBars.None;
            // Parked off-screen and hidden because it is used only for measuring, never for
            // display.
            rtb.Location = new Point(-1000, -1000);
            rtb.Visible = false;
        }
        #endregion
        #region GridCellModelBase overrides
        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            renderer = new InPlaceRichTextCellRenderer(control, this);
            return renderer;
        }
        /// <summary>
        /// Determine preferred Height of Cell
        /// </summary>
        protected override Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            Size size = new Size(
                Grid.ColWidths[colIndex],
                GridCellModelBase.MeasureSampleWString(g, style.GdipFont).Height);

            // Measure at the width the text will really wrap to: column width minus left and right
            // margins and the button bar.
            rtb.Width = size.Width - style.BorderMargins.Left - style.BorderMargins.Right - ButtonBarSize.Width;

            // If cell is the current cell then we want to measure the size of the string entered in the richtextbox control
            if ((Grid.ActiveGridView == null) || !Grid.ActiveGridView.CurrentCell.HasCurrentCellAt(rowIndex, colIndex) || this.Grid.ActiveGridView.CurrentCell.StaticDrawing)
            {
                // A null cell value is measured as a single empty paragraph, so an empty cell
                // still gets one line of height.
                if (style.CellValue != null)
                    rtb.Rtf = style.CellValue.ToString();
                else
                    rtb.Rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\viewkind4\uc1\pard\f0\fs17\par}";
            }
            else
            {
                // While this cell is being edited, measure the live editor text so the row grows
                // as the user types.
                rtb.Rtf = ((RichTextBox)renderer.TextBox).Rtf;
            }

            rtb.SelectionStart = rtb.TextLength;
            rtb.SelectionLength = 0;
            // Add an empty line. This adds at least some space at the bottom of the cell. The renderer holds a separate copy
            // of the text that can be modified by the user
            rtb.SelectedRtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\viewkind4\uc1\pard\f0\fs17\par}";

            // Height is the Y of the position after the last character plus top and bottom margins
            // plus half a line, e.g. Y=34, margins 2+2, font 13 gives 34+4+6=44.
            int h = rtb.GetPositionFromCharIndex(rtb.TextLength).Y + style.BorderMargins.Top + style.BorderMargins.Bottom + rtb.SelectionFont.Height / 2;

            return new Size(Grid.ColWidths[colIndex], h);
        }
        /// <summary>
        /// Determine preferred size of cell
        /// </summary>
        public override Size CalculatePreferredCellSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            Size size = base.CalculatePreferredCellSize(g, rowIndex, colIndex, style, queryBounds);

            // Get the height from the RichTextBox control

            // retrieve RichTextBox control from the RTF text
            // get preferred height
            if (style.CellValue != null)
            {
                // Only the text position is used here; margins and the extra line are not added,
                // so this height is smaller than the client-size result.
                rtb.Rtf = style.CellValue.ToString();

                int h = 0;

                int i = this.rtb.TextLength;
                h = Math.Max(h, rtb.GetPositionFromCharIndex(i).Y);

                size = new Size(size.Width, h);
            }

            return size;
        }
        #endregion
    }
}
