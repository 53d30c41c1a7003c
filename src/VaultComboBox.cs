using System;

namespace Seagull.Librarian
{
    /// <summary>
    /// An overridden ShComboBox class that accepts certain letter keys as input characters
    /// and raises KeyDown events for the key-down messages it preprocesses.
    /// </summary>
    public class VaultComboBox : LogicNP.ShComboBoxControl.ShComboBox
    {
        /// <summary>
        /// The messages a control gets when a key, or a key with Alt, is pressed.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        /// <summary>
        /// Constructs an instance, performing control initializations
        /// </summary>
        public VaultComboBox()
        {
            InitializeComponent();
        }

        ///<summary>
        /// Returns a value indicating whether the key is an input key.
        ///</summary>
        ///<param name="charCode">Character code of the key to test.</param>
        /// <remarks>
        /// <para>Returns true, if the charCode is L, N or T in either case
        /// (otherwise it returns the base class' IsInputChar() result).</para>
        /// </remarks>
        protected override bool IsInputChar(char charCode)
        {
            // The base result is computed first so that every character other than the six letters
            // keeps the base control's answer.
            bool isInputChar = base.IsInputChar(charCode);
            switch (charCode)
            {
                // L, N and T in either case always count as input characters, so the combo box
                // receives them instead of the form handling them.
                case 'L':
                case 'N':
                case 'T':
                case 'l':
                case 'n':
                case 't':
                    return true;
                default:
                    break;
            }
            return isInputChar;
        }

        /// <summary>
        /// Converts the preprocessed key-down messages to KeyDown events.
        /// The messages also pass through to the base class.
        /// </summary>
        /// <param name="msg">A Windows message</param>
        /// <returns>The result of the base class' PreProcessMessage() call</returns>
        public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
        {
            // The base class handles the message first, and its result is returned unchanged
            // whether or not a KeyDown is raised.
            bool rt = base.PreProcessMessage(ref msg);
            // WParam is read as a Keys code. Enum.ToObject accepts any integer, so values that
            // match no named Keys member still give a value.
            System.Windows.Forms.Keys? keyCode = System.Enum.ToObject(typeof(System.Windows.Forms.Keys), msg.WParam.ToInt32()) as System.Windows.Forms.Keys?;
            if ((msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN) && keyCode.HasValue)
            {
                // One KeyDown is raised per preprocessed key-down message, whatever the base call
                // returned. Key-up and char messages raise none.
                this.OnKeyDown(new System.Windows.Forms.KeyEventArgs(keyCode.Value));
            }
            return rt;
        }

        #region Code designed by Windows Forms designer
        /// <summary>
        /// To garantee that all controls in a form/controls are initialized correctly,
        /// Forms/Controls must declare a InitializeComponent()
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.ShowVirtualFolders = false;       //hide virtual folders

            this.ResumeLayout(false);
        }
        #endregion //Code designed by Windows Forms designer
    }
}
