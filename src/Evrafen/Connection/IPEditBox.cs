/*
 * Edits a dotted IPv4 address in four text boxes, one per octet. SubAddress maps positions 1 to 4
 * onto the boxes, and each box's Tag holds its own position, so one TextChanged handler and one
 * KeyDown handler can serve all four. The TextChanged handler keeps each box numeric and capped at
 * 255, then moves focus on after three digits. The KeyDown handler moves between boxes with the
 * arrow keys and Backspace. Address joins the boxes into one string or splits a string into them.
 */
using System;
using System.Windows.Forms;

namespace Evrafen.Connection
{
    public partial class IPEditBox : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IPEditBox()
        {
            InitializeComponent();

            // Slot 0 stays empty so positions match the 1-based Tags.
            SubAddress[1] = tbAddress1;
            SubAddress[2] = tbAddress2;
            SubAddress[3] = tbAddress3;
            SubAddress[4] = tbAddress4;

            for (Int16 i = 1; i <= 4; i++)
            {
                // The designer stores the Tags as strings, and the handlers unbox (Int16)tb.Tag,
                // which needs an Int16 here; a string Tag would throw InvalidCastException.
                SubAddress[i].Tag = i;
            }
        }

        /// <summary>
        /// Private storage of the address when the property Address is not being used.
        /// </summary>
        string address = "0.0.0.0";


        /// <summary>
        /// Set or Get the textbox contents as a proper IP address
        /// </summary>
        public string Address
        {
            get
            {
                string ip = tbAddress1.Text + "." + tbAddress2.Text + "." + tbAddress3.Text + "." + tbAddress4.Text;
                if (ip == "...") ip = "0.0.0.0";
                address = ip;
                return address;
            }

            set
            {
                address = value;
                short start = 0;
                for (short i = 1; i <= 3; i++)
                {
                    short word = (short) (address.IndexOf('.', start, address.Length - start) - start);
                    SubAddress[i].Text = address.Substring(start, word);
                    start += (short) (word + 1);
                }
                SubAddress[4].Text = address.Substring(start);
            }
        }

        /// <summary>
        /// Five slots so indexes 1 to 4 line up with the boxes.
        /// </summary>
        public TextBox[] SubAddress = new TextBox[5];

        /// <summary>
        /// Keeps the inner boxes and dot labels 4 pixels shorter than the control.
        /// </summary>
        private void IPEditBox_Resize(object sender, EventArgs e)
        {
            tbAddress1.Height = this.Height - 4;
            tbAddress2.Height = this.Height - 4;
            tbAddress3.Height = this.Height - 4;
            tbAddress4.Height = this.Height - 4;
            label1.Height = this.Height - 4;
            label2.Height = this.Height - 4;
            label3.Height = this.Height - 4;
        }

        /// <summary>
        /// Text changed event handler. Guarantee correct subnumbers.
        /// </summary>
        private void Address_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;

            Int16 address = (Int16)tb.Tag;

            UInt16 result;
            // Reparsing drops leading zeros ("007" becomes "7") and clears anything non-numeric.
            // The reassignment raises TextChanged again, and that second pass leaves the text
            // unchanged. A value above 255 becomes 255.
            if (!UInt16.TryParse(SubAddress[address].Text, out result))
            {
                SubAddress[address].Text = "";
            }
            else
            {
                SubAddress[address].Text = Math.Min(result, (UInt16)255).ToString();
            }
            // Advance on to next sub address
            if (SubAddress[address].Text.Length == 3 && address < 4)
            {
                // Typing "192" jumps to the next box; box 4 keeps focus.
                SubAddress[address + 1].Focus();
            }
        }

        /// <summary>
        /// Key handler for sub number fields.
        /// </summary>
        private void Address_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;

            Int16 addr = (Int16)tb.Tag;

            // Caret position and text length decide whether a key leaves the box.
            Int16 current = (Int16)SubAddress[addr].SelectionStart;
            Int16 last = (Int16)SubAddress[addr].Text.Length;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // Left at the start of a box moves to the end of the previous one.
                    if (current == 0 && addr > 1)
                    {
                        SubAddress[addr - 1].Focus();
                        SubAddress[addr - 1].SelectionStart = SubAddress[addr - 1].Text.Length;
                        SubAddress[addr - 1].SelectionLength = 0;
                    }
                    break;
                case Keys.Right:
                    // Right at the end of a box moves to the next one.
                    if (current == last && addr < 4)
                    {
                        SubAddress[addr + 1].Focus();
                    }
                    break;
                case Keys.Back:
                    // Backspace in an empty box moves to the end of the previous one.
                    if (last == 0 && addr > 1)
                    {
                        SubAddress[addr - 1].Focus();
                        SubAddress[addr - 1].SelectionStart = SubAddress[addr - 1].Text.Length;
                        SubAddress[addr - 1].SelectionLength = 0;
                    }
                    break;
            }
        }
    }
}
