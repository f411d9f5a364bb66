/*
 * Edits and paints a grid cell whose value is RTF text. While the cell is current and being
 * edited, the base class's text box, used as a RichTextBox, is placed over the cell's text area
 * and focused; otherwise a separate RichTextBox is handed to RichTextPaint to paint the stored
 * RTF, or the unsaved edit, into the cell. OnInitialize loads the cell value into the editing box
 * and OnSaveChanges writes the box's Rtf back to the cell value. Mouse hover, clicks and a context
 * menu start editing and drive copy, paste and font changes, and clicked links are opened in a new
 * process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion;
using Syncfusion.Drawing;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace QBWebConnector
{
    public class InPlaceRichTextCellRenderer : GridTextBoxCellRenderer
    {
        /// <summary>
        /// Last cell the pointer was over. The fields are static, so every renderer instance shares
        /// them, and Grid_MouseMove compares against them so that it moves the current cell only
        /// when the pointer enters a different cell.
        /// </summary>
        private static int prevRow;
        private static int prevCol;
        /// <summary>
        /// The base class's text box used for in-place editing. The constructor needs it to be a
        /// GridTextBoxControl, and the LinkClicked wiring also casts it to RichTextBox.
        /// </summary>
        private GridTextBoxControl activeRichTextBox;
        /// <summary>
        /// Used only as the drawing surface passed to RichTextPaint.DrawRichText when the cell is
        /// not being edited.
        /// </summary>
        private RichTextBox staticRichTextBox;
        public ContextMenu RtbContextMenu;

        #region Control object and initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public InPlaceRichTextCellRenderer(GridControlBase grid, GridCellModelBase cellModel)
            : base(grid, cellModel)
        {
            SupportsFocusControl = true;

            activeRichTextBox = TextBox as GridTextBoxControl;

            staticRichTextBox = new RichTextBox();
            activeRichTextBox.BorderStyle = BorderStyle.None;
            staticRichTextBox.BorderStyle = BorderStyle.None;

            // #### Context Menu ####
            RtbContextMenu = new ContextMenu(new MenuItem[] {
                                        new MenuItem("Copy",new EventHandler(this.copyClick)),
                                        new MenuItem("Paste", new EventHandler(this.pasteClick)),
                                        new MenuItem("-"),
                                        new MenuItem("Change Font",new EventHandler(this.fontClick)),
            });

            // Popup re-checks Copy and Paste each time the menu opens, because the selection and
            // the clipboard can change between openings.
            activeRichTextBox.ContextMenu = RtbContextMenu;
            RtbContextMenu.Popup += new EventHandler(contextMenu_Popup);
            ((RichTextBox)TextBox).LinkClicked += new LinkClickedEventHandler(InPlaceRichTextCellRenderer_LinkClicked);

            // Hovering alone starts editing, because every mouse move over the grid is checked
            // against the previous cell.
            Grid.MouseMove += new MouseEventHandler(Grid_MouseMove);
        }

        #endregion
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {

            int rowIndex;
            int colIndex;
            Grid.PointToRowCol(new Point(e.X, e.Y), out rowIndex, out colIndex);

            // Only "InPlaceRTB" cells react, but the stored position is updated for any cell, so
            // leaving an RTB cell and coming back starts editing again.
            if (Grid.Model[rowIndex,colIndex].CellType == "InPlaceRTB")
            {
                if (prevRow != rowIndex || prevCol != colIndex)
                {
                    // The current cell moves to the cell under the pointer and editing begins
                    // there, so the box appears without a click.
                    Grid.CurrentCell.MoveTo(rowIndex, colIndex);
                    Grid.CurrentCell.BeginEdit();
                }
            }

            prevRow = rowIndex;
            prevCol = colIndex;


        }

        #region Context Menu
        private void contextMenu_Popup(object sender, EventArgs e)
        {
            // Indexes 0 and 1 are Copy and Paste in the order the constructor builds them;
            // inserting items before them would shift these indexes.
            RtbContextMenu.MenuItems[0].Enabled = CanCopy();
            RtbContextMenu.MenuItems[1].Enabled = CanPaste();
        }

        private void copyClick(object sender, EventArgs e)
        {
            this.Copy();
        }

        private void pasteClick(object sender, EventArgs e)
        {
            this.Paste();
        }

        private void fontClick(object sender, System.EventArgs e)
        {
            FontDialog fontDlg = new FontDialog();
            fontDlg.ShowColor = true;
            // Seeds the dialog with the current selection's font and color.
            fontDlg.Font = activeRichTextBox.SelectionFont;
            fontDlg.Color = activeRichTextBox.SelectionColor;
            CurrentCell.ConfirmChanges();

            // Only a confirmed dialog changes anything. Focus goes back to the box first, so the
            // new font and color apply to its selection.
            if (fontDlg.ShowDialog() != DialogResult.Cancel)
            {
                activeRichTextBox.Focus();
                activeRichTextBox.SelectionFont = fontDlg.Font;
                activeRichTextBox.SelectionColor = fontDlg.Color;
            }
            fontDlg.Dispose();
        }
        #endregion

        #region Control events

        private void activeRichTextBox_TextChanged(object sender, EventArgs e)
        {
            Grid.CurrentCell.IsModified = true;
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Sets RTF of RTB to Plain Text, if the RTF is not valid.
        /// </summary>
        private void AssignRtf(RichTextBox rtb, string rtf)
        {
            // A value that isn't valid RTF, such as a plain string, is shown as literal text
            // instead of being passed to the Rtf setter, which rejects invalid RTF with an
            // exception.
            if (RichTextPaint.IsValidRtf(rtf))
                rtb.Rtf = rtf;
            else
                rtb.Text = rtf;
        }

        /// <summary>
        /// Makes sure the editing control lives in the grid's window. When it has another parent or
        /// is hidden, it is parked at (10000, 10000), freed from anchoring and docking so layout
        /// won't move it, added to the grid window and registered with SetControl; OnDraw later
        /// gives it its real Bounds.
        /// </summary>
        protected void FixControlParent(Control control)
        {
            if (control.Parent != Grid || !control.Visible)
            {
                // Move offscreen
                control.Location = new Point(10000, 10000);
                // Keeps focus changes to and from the box from raising validation events.
                control.CausesValidation = false;
                control.Anchor = AnchorStyles.None;
                control.Dock = DockStyle.None;
                Grid.GetWindow().Controls.Add(control);
                control.Visible = true;

                SetControl(control);
            }
        }
        #endregion
        
        #region GridControlRendererBase overrides
        protected override void OnInitialize(int rowIndex, int colIndex)
        {
            base.OnInitialize(rowIndex, colIndex);

            ControlValue = Grid.Model[rowIndex, colIndex].CellValue;

            // The control must be parented to the grid before its content is assigned and before
            // OnDraw positions it.
            FixControlParent(activeRichTextBox);

            if (ControlValue == null)
                ControlValue = "";

            AssignRtf(activeRichTextBox, ControlValue.ToString());

            // Filling the box is not an edit, so the flag is cleared after the content is loaded.
            Grid.CurrentCell.IsModified = false;
        }
        
        public override bool CanPaste()
        {
            bool richTextFormatWithoutObjects = false;
            // Only the "Rich Text Format Without Objects" clipboard format counts, so plain text
            // alone does not enable Paste.
            // An empty or locked clipboard gives no data object, and so nothing to paste.
            System.Windows.Forms.IDataObject clipboard = System.Windows.Forms.Clipboard.GetDataObject();
            foreach (string format in clipboard == null ? new string[0] : clipboard.GetFormats())
            {
                // The comparison is exact and case-sensitive against the clipboard's format names.
                if (format == "Rich Text Format Without Objects")
                {
                    richTextFormatWithoutObjects = true;
                    break;
                }
            }
            return richTextFormatWithoutObjects;
        }

        public override bool CanCopy()
        {
            // Returns true only if some text is selected
            return (activeRichTextBox.SelectionLength != 0);
        }

        public override bool Copy()
        {
            // When the box has focus, an empty selection means there is nothing to copy, and the
            // method returns false.
            if (HasFocusControl)
            {
                if (activeRichTextBox.SelectionLength == 0)
                    return false;
            }

            // Copies only for the current cell with a loaded value, yet still returns true when
            // nothing was copied.
            if (CurrentCell.HasCurrentCellAt(RowIndex, ColIndex) && HasControlValue)
                activeRichTextBox.Copy();

            return true;
        }

        public override bool Paste()
        {
            // A read-only box refuses the paste before the clipboard is touched.
            if (activeRichTextBox.ReadOnly)
                return false;

            if (CurrentCell.HasCurrentCellAt(RowIndex, ColIndex) && HasControlValue)
            {
                activeRichTextBox.Paste();
                return true;
            }

            return false;
        }

        protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
        {
            Rectangle textRectangle = RemoveMargins(clientRectangle, style);	// area of the cell to draw the text within

            // The live box is used only while the cell is current, editing and drawn focused. Each
            // paint resizes it to the text area and gives it the cell's back color.
            if (CurrentCell.HasCurrentCellAt(rowIndex, colIndex) && HasControlValue && ShouldDrawFocused(rowIndex, colIndex) && CurrentCell.IsEditing)
            {
                activeRichTextBox.Bounds = textRectangle;
                activeRichTextBox.BackColor = style.BackColor;
                if (!activeRichTextBox.Focused)
                    activeRichTextBox.Focus();
            }
            else
            {
                string currentText;

                // An unsaved edit is painted from ControlValue, so the cell shows the pending
                // value rather than the stored style.Text.
                if (CurrentCell.HasCurrentCellAt(rowIndex, colIndex) && CurrentCell.IsModified && HasControlValue)
                    currentText = ControlValue.ToString();
                else
                    currentText = style.Text;

                Rectangle cellBounds = GetCellBoundsCore(rowIndex, colIndex, true);
                // Alpha is forced to 255 so the painted background is opaque; a color with alpha
                // 128 keeps its RGB but becomes fully opaque.
                Color backColor = Color.FromArgb(255, style.Interior.BackColor);

                // Insets the text by 1 pixel on the left and 2 on the right: an area at X 10 that
                // is 100 wide becomes X 11, 97 wide, so its right edge moves from 110 to 108.
                textRectangle = new Rectangle(textRectangle.X + 1,
                                                textRectangle.Y,
                                                textRectangle.Width - 3,
                                                textRectangle.Height);

                RichTextPaint.DrawRichText(g, staticRichTextBox, currentText, Grid.PrintingMode, Grid.GridBounds, textRectangle, cellBounds, backColor, style.WrapText, 100);
            }
        }

        protected override bool OnSaveChanges()
        {
            if (HasControlValue)
            {
                // The box's Rtf, not its plain text, becomes the cell value, which OnInitialize
                // and the model's size code read back as RTF.
                Grid.Model[RowIndex, ColIndex].CellValue = activeRichTextBox.Rtf;
                Grid.CurrentCell.IsModified = false;
            }
            return true;
        }

        protected override void OnClick(int rowIndex, int colIndex, MouseEventArgs e)
        {
            if (Grid.CurrentCell.HasCurrentCellAt(rowIndex, colIndex))
            {
                GridCellLayout layout = GetCellLayout(rowIndex, colIndex, Grid.Model[rowIndex, colIndex]);
                // Only clicks inside the cell's client rectangle can start editing; clicks on its
                // borders cannot.
                bool isOnCurrentCell = layout.ClientRectangle.Contains(new Point(e.X, e.Y));
                bool shouldActivate = false;

                // A click inside the current cell starts editing when single-click activation is
                // set, or when double-click activation is set and this is the second click.
                if (isOnCurrentCell && ((Grid.Model.Options.ActivateCurrentCellBehavior & GridActivateCurrentCellBehavior.ActivateOnSingleClick) != 0
                    || (Grid.Model.Options.ActivateCurrentCellBehavior & GridActivateCurrentCellBehavior.ActivateOnDoubleClick) != 0 && e.Clicks > 1))
                    shouldActivate = true;
                if (shouldActivate)
                {
                    CurrentCell.BeginEdit();
                    // With neither double-click activation nor Enter-to-edit set, a left click
                    // under single-click activation is replayed as a synthetic click on the box,
                    // which places the caret where the user clicked. Every other case forwards the
                    // translated point to ControlMouseDown.
                    if ((Grid.Model.Options.ActivateCurrentCellBehavior & (GridActivateCurrentCellBehavior.ActivateOnDoubleClick | GridActivateCurrentCellBehavior.EnterKeyBeginEdit)) == 0)
                    {
                        if (e.Button == MouseButtons.Left && ((Grid.Model.Options.ActivateCurrentCellBehavior & (GridActivateCurrentCellBehavior.DeferredActivateOnSingleClick | GridActivateCurrentCellBehavior.ActivateOnSingleClick)) != 0))
                        {
                            // Paints pending areas so the box has the bounds OnDraw gives it
                            // before the click is simulated.
                            Grid.Update();
                            
                            Point location = layout.TextRectangle.Location;
                            // Converts to text-area coordinates: a click at (120, 45) with the
                            // text area at (100, 40) becomes (20, 5).
                            Point point = new Point(e.X - location.X, e.Y - location.Y);

                            //set the focus on the RichTextBox 
                            ActiveXSnapshot.FakeLeftMouseClick(activeRichTextBox, point);
                        }
                        else
                        {
                            Point location = layout.TextRectangle.Location;
                            Point point = new Point(e.X - location.X, e.Y - location.Y);

                            this.ControlMouseDown(this, new MouseEventArgs(e.Button, e.Clicks, point.X, point.Y, 0));
                        }
                    }
                    else
                    {
                        Point location = layout.TextRectangle.Location;
                        Point point = new Point(e.X - location.X, e.Y - location.Y);

                        this.ControlMouseDown(this, new MouseEventArgs(e.Button, e.Clicks, point.X, point.Y, 0));
                    }
                }
            }

            // The base handling runs for every click, whether or not editing started.
            base.OnClick(rowIndex, colIndex, e);
        }

        private void InPlaceRichTextCellRenderer_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            LaunchBrowser(e.LinkText);

        }


        /// <summary>
        /// Use to check the text link and open a web page
        /// </summary>
        protected virtual void LaunchBrowser(string linktext)
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "iexplore.exe";
                // The link is passed as one quoted argument. Embedded double quotes become %22 so
                // they can't end the quoting, and a null link becomes an empty quoted argument.
                p.StartInfo.Arguments = "\"" + (linktext ?? string.Empty).Replace("\"", "%22") + "\"";
                p.Start();
                // Disposing releases only the Process object; the started program keeps running.
                p.Dispose();
            }
            catch (Exception ex)
            {
                // A failure to start is shown as a warning, with the exception text appended,
                // instead of propagating to the grid.
                string sErr = MM.GetMessage(MM.ErrorCodes.ErrInvaildURL) + "\r\n\r\nReason: " + ex.ToString();
                MM.ShowError(sErr, MM.Buttons.OK, MM.Icons.Warning);
            }
        }
        #endregion
    }
}
