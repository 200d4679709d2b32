/*
 * Shows a modal dialog with a message and a row of captioned buttons, and returns the index of the
 * button the user clicked. The static Show methods build the nested form, call RunDialog and
 * dispose the form afterwards. On first use RunDialog lays out the form through InitFormsSize,
 * which sizes the text area and then places the buttons through AddButtons; it then shows the form
 * modally and returns the stored result. Each button's Click first runs SetButtonIndex to record
 * its index, then a handler that sets DialogResult and closes the form. Ctrl+C or Ctrl+Insert
 * copies the dialog's contents to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;



namespace NorriZo
{
    public class FlexMessageBox
    {
        /// <summary>
        /// The private constructor leaves the static Show methods as the only way in.
        /// </summary>
        FlexMessageBox()
        {
        }

        /// <summary>
        /// Shows the dialog and returns the index of the clicked button. Escape and the close box
        /// return -1, because no cancel index is passed.
        /// </summary>
        public static int Show(string caption, string text, string[] buttons, int defaultButton)
        {
            using (FlexMessageBoxForm form = new FlexMessageBoxForm(null, text, caption, buttons, defaultButton, -1, -1))
                return form.RunDialog();
        }

        /// <summary>
        /// Like the ownerless overload, but the dialog takes the owner's TopMost setting and gets
        /// no taskbar entry.
        /// </summary>
        public static int Show(Form owner, string caption, string text, string[] buttons, int defaultButton)
        {
            using (FlexMessageBoxForm form= new FlexMessageBoxForm(owner, text, caption, buttons, defaultButton, -1, -1))
                return form.RunDialog();
        }

        class FlexMessageBoxForm : Form
        {

            /// <summary>
            /// All sizes are in pixels; space_border is both the margin around the text and the
            /// extra width a button gets beyond its caption.
            /// </summary>
            const int space_border = 10;
            const int button_min_width = 86;
            const int button_height = 23;
            const int button_space = 5;
            const int button_padding = 5;


            string msgbox_text;
            bool size_known;
            RectangleF text_rect;
            string[] button_captions;
            Button[] buttons;
            int default_button;
            int accept_button;
            int cancel_button;
            bool buttons_placed;
            int button_left;

            int result;

            Label msgbox_label;
            TextBox msgbox_text_box;

            public FlexMessageBoxForm(Form owner, string text, string caption,
                string[] buttonCaptions, int defaultButton, int acceptButton, int cancelButton)
            {
                msgbox_text = text;
                button_captions = buttonCaptions;
                buttons = new Button[buttonCaptions.Length];
                for (int i = 0; i < button_captions.Length; i++)
                {
                    Button b = new Button();
                    b.Text = button_captions[i];
                    SizeF sz = TextRenderer.MeasureText(button_captions[i], Font);
                    // A caption measured at 60 pixels gives 70, so the button is raised to the
                    // 86-pixel minimum; one measured at 100 keeps 110.
                    int width = (int)(sz.Width + space_border);
                    if (width < button_min_width)
                        b.Width = button_min_width;
                    else
                        b.Width = width;
                    buttons[i] = b;
                }

                default_button = defaultButton;
                accept_button = acceptButton;
                cancel_button = cancelButton;
                // Closing the dialog without a button answers as Escape does.
                result = cancelButton;
                Text = caption;

                this.ControlBox = true;
                this.MinimizeBox = false;
                this.MaximizeBox = false;

                Owner = owner;
                ShowInTaskbar = (Owner == null);
                FormBorderStyle = FormBorderStyle.FixedDialog;
            }

            public int MessageBoxResult
            {
                get { return result; }
                set { result = value; }
            }

            public int RunDialog()
            {
                StartPosition = FormStartPosition.CenterScreen;
                // size_known stops the layout from being built a second time if RunDialog runs
                // again on the same form.
                if (!size_known)
                    InitFormsSize();

                if (Owner != null)
                    TopMost = Owner.TopMost;
                ShowDialog(Owner);

                return this.MessageBoxResult;
            }

            void InitFormsSize()
            {
                int buttons_width = 0;
                bool scrollbars = false;

                // The text may use at most 60% of the working-area width and 80% of its height; a
                // 1920 by 1040 work area allows 1152 by 832.
                int maxWidth = (int)(Screen.GetWorkingArea(this).Width * 0.6);
                int maxHeight = (int)(Screen.GetWorkingArea(this).Height * 0.8);

                // Wrapping at maxWidth with unbounded height measures the height the whole text
                // needs.
                SizeF size = TextRenderer.MeasureText(msgbox_text, Font, 
                    new Size(maxWidth, int.MaxValue), 
                    TextFormatFlags.WordBreak
                    );

                // Text taller than the limit is cut to maxHeight and shown in a scrolling
                // read-only text box instead of a label.
                if (size.Height > maxHeight)
                {
                    size.Height = maxHeight;
                    scrollbars = true;
                }

                // Each button adds its width plus one gap, and one more gap ends the row; two
                // 86-pixel buttons need 86+5+86+5+5 = 187.
                foreach (Button b in buttons)
                {
                    buttons_width += b.Width + button_space;
                }
                buttons_width += button_space;
                // The text area is widened so the button row fits under it.
                if (size.ToSize().Width < buttons_width)
                    size.Width = buttons_width;

                text_rect.Size = size;
                text_rect.Location = new Point(space_border, space_border);
                // From here size covers the text plus a margin above and below it.
                size.Height += 2 * space_border;
                Control text_ctrl;
                if (scrollbars)
                {
                    msgbox_text_box = new TextBox();
                    msgbox_text_box.Multiline = true;
                    msgbox_text_box.ScrollBars = ScrollBars.Both;
                    // The text box takes the message as separate lines, split at each line feed.
                    msgbox_text_box.Lines = msgbox_text.Split('\n');
                    msgbox_text_box.ReadOnly = true;
                    // Selecting nothing at the start keeps the text from showing as selected.
                    msgbox_text_box.Select(0, 0);
                    text_ctrl = msgbox_text_box;
                }
                else
                {
                    msgbox_label = new Label();
                    msgbox_label.Text = msgbox_text;
                    text_ctrl = msgbox_label;
                }

                text_ctrl.Left = (int)text_rect.Left;
                text_ctrl.Top = (int)text_rect.Top;
                text_ctrl.Size = text_rect.Size.ToSize();
                Controls.Add(text_ctrl);

                int height;
                int width = size.ToSize().Width + 2*space_border ;
                // The client height is the padded text height plus four more margins; 100 pixels
                // of text give 160, and the buttons then sit at 160 - 23 - 10 = 127, below the
                // text ending at 110.
                Height = height= size.ToSize().Height + 4*space_border;

                ClientSize = new Size(width, height);

                // Centres the button row: a 400-pixel client width and a 187-pixel row put the
                // first button at 200 - 93 + 5 = 112.
                button_left = ClientSize.Width / 2 - buttons_width / 2 + button_space;
                AddButtons();

                size_known = true;
            }

            protected override bool ProcessDialogKey(Keys keyData)
            {
                // Escape stores the cancel index, which is -1 when called through Show, and closes
                // the form as cancelled.
                if (keyData == Keys.Escape)
                {
                    MessageBoxResult = cancel_button;
                    CancelClick(this, null);
                    return true;
                }

                // Only Control without Shift or Alt copies; the key still goes on to the base
                // handling.
                if ((keyData & Keys.Modifiers) == Keys.Control)
                {
                    if ((keyData & Keys.KeyCode) == Keys.C ||
                        (keyData & Keys.KeyCode) == Keys.Insert
                        )
                        Copy();
                }
                
                return base.ProcessDialogKey(keyData); 
            }

            /// <summary>
            /// Builds a plain-text copy of the dialog, with dashed lines around the caption, the
            /// message and the button captions, and puts it on the clipboard.
            /// </summary>
            void Copy()
            {
                string delim = "---------------------------" + Environment.NewLine;
                StringBuilder text = new StringBuilder();

                text.Append(delim);
                text.Append(this.Text).Append(Environment.NewLine);
                text.Append(delim);
                text.Append(msgbox_text).Append(Environment.NewLine);
                text.Append(delim);
                foreach (Button b in buttons)
                {
                    if (b == null) break;
                    text.Append(b.Text).Append("   ");
                }
                text.Append(Environment.NewLine);
                text.Append(delim);

                Clipboard.SetDataObject(new DataObject(DataFormats.Text, text.ToString()));
            }

            void AddButtons()
            {
                if (!buttons_placed)
                {
                    int x = button_left;
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        Button b = buttons[i];
                        b.Height = button_height;
                        b.Top = ClientSize.Height - b.Height - space_border;
                        b.Left = x;
                        x += b.Width + button_space;
                        // SetButtonIndex is attached before the closing handler, so the index is
                        // stored before the form closes.
                        b.Click += SetButtonIndex;

                        // Only buttons whose index equals cancel_button or accept_button become
                        // the form's CancelButton or AcceptButton; Show passes -1 for both, so
                        // every button it creates takes the last branch.
                        if (i == cancel_button)
                        {
                            CancelButton = b;
                            b.Click += OkClick;
                        }
                        else if (i == accept_button)
                        {

                            AcceptButton = b;
                            b.Click += CancelClick;
                        }
                        else
                            b.Click += OkClick;

                        Controls.Add(b);
                        // The default button has the focus, so Enter or Space presses it.
                        if (i == default_button)
                            ActiveControl = b;
                    }
                    // buttons_placed stops the buttons and their handlers from being added twice.
                    buttons_placed = true;
                }
            }

            void OkClick(object sender, EventArgs e)
            {
                DialogResult = DialogResult.OK;
                this.Close();
            }

            void CancelClick(object sender, EventArgs e)
            {
                DialogResult = DialogResult.Cancel;
                this.Close();
            }

            void SetButtonIndex(object sender, EventArgs e)
            {
                // The clicked button's index becomes the result; a sender that is none of the
                // buttons leaves the result unchanged.
                for (int i = 0; i < buttons.Length; i++)
                    if (sender == buttons[i])
                        MessageBoxResult = i;
            }
        }

    }
}
