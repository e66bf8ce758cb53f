/*
 * Extends ComboBox so its drop-down list gets a border color. When Windows asks the combo to color
 * its list box, the list box handle from that message is wrapped in a SubclassCBListBox. The
 * wrapper is created once and dropped when it reports destruction. The current BorderColor is
 * copied onto it each time.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalneTro
{
    public class ColoredComboBox : ComboBox
    {
        /// <summary>
        /// Win32 message sent before the drop-down list box paints; its LParam is the list box
        /// handle.
        /// </summary>
        private const int WM_CTLCOLORLISTBOX = 308;

        private SubclassCBListBox m_cbLBSubclass = null;

        private System.ComponentModel.IContainer components;

        private Font _fontLocal = Control.DefaultFont;

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("The border color of the component.")]
        public Color BorderColor{get;set;}

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("The font used to display text in the control.")]
        public override Font Font
        {
            get
            {
                return _fontLocal;
            }
            set
            {
                _fontLocal = base.Font = value;
            }
        }



        public ColoredComboBox()
        {
            BorderColor = Color.HotPink;
            InitializeComponent();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CTLCOLORLISTBOX)
            {
                // Base handling runs first, so the normal color reply it puts in m.Result is kept.
                base.WndProc(ref m);
                if (m_cbLBSubclass == null) // Create Subclass ListBox
                {
                    m_cbLBSubclass = new SubclassCBListBox(m.LParam);
                    m_cbLBSubclass.CBListBoxDestroyedHandler += (s, e) =>
                    {
                        // Clearing the field lets the next message wrap a newly created list box.
                        m_cbLBSubclass = null;
                    };
                }
                // Set on every message, so BorderColor changes made later still reach the list.
                m_cbLBSubclass.BorderColor = BorderColor;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
