/*
 * Hosts a VaultComboBox in a tool strip and manages one custom vault root item among the shell
 * folder items. AddVaultRootItem records the item count before adding that item.
 * DeleteVaultComboItem and SelectVault start scanning at that recorded index, while
 * ChangeVaultPath scans from zero. Each scan acts only on the first custom item it finds.
 * SelectVault clears ProcessSelectionChange before selecting, so code reading the flag can tell
 * that selection apart.
 */
using System.Windows.Forms;
using LogicNP.ShComboBoxControl;

namespace Seagull.Librarian
{
    class ToolStripSHComboBox : ToolStripControlHost
    {
        const string prefix = @"\\192.168.1.1\IntraNet\";
        const string licKey = @"LOGICNP_LICENSE_KEY";

        /// <summary>
        /// Stays -1 until AddVaultRootItem runs.
        /// </summary>
        private int _vaultIndex = -1;
        private int _vaultIconIndex = -1;
        private bool _processSelectionChange = true;

        public LogicNP.ShComboBoxControl.ShComboBox ShComboBoxControl
        {
            get
            {
                // The constructor always hosts a VaultComboBox, which derives from ShComboBox, so
                // this cast does not yield null for that control.
                return this.Control as LogicNP.ShComboBoxControl.ShComboBox;
            }
        }

        // This flag is set when a new combo box's item is added from within the ComboBox's SelectionChanged event
        // (this prevents infinite event looping).
        internal bool ProcessSelectionChange
        {
            get
            {
                return _processSelectionChange;
            }
            set
            {
                _processSelectionChange = value;
            }
        }

        public LogicNP.ShComboBoxControl.BorderStyles BorderStyle
        {
            get
            {
                return ShComboBoxControl.BorderStyle;
            }
            set
            {
                ShComboBoxControl.BorderStyle = value;
            }
        }

        public ToolStripSHComboBox()
            : base(new VaultComboBox())
        {
            // The base constructor has already stored the new control, so it can be cast back here
            // to call SetPath.
            VaultComboBox ctlComboBox = (VaultComboBox)this.Control;
            ctlComboBox.SetPath(prefix + licKey);
        }

        public void AddVaultRootItem()
        {
            // Read before the add, so with 5 existing items this stores 5, the index an appended
            // item would take.
            _vaultIndex = ShComboBoxControl.ItemsCount;

            _vaultIconIndex = ShComboBoxControl.AddCustomIcon(Librarian.Properties.Resources.Librarian);
            ShComboBoxControl.AddCustomItem(CustomItemParents.RootFolder, FileDialog.VaultRootName, _vaultIconIndex);
        }

        // Change the name of the Vault combo box root item when settings are updated
        internal void ChangeVaultPath(string path)
        {
            for (int iLoop = 0; iLoop < ShComboBoxControl.ItemsCount; ++iLoop)
            {
                if (ShComboBoxControl.GetComboBoxItem(iLoop).IsCustom)
                {
                    // With path "D:\Vault" the item text becomes the product name followed by "
                    // (D:\Vault)".
                    ShComboBoxControl.GetComboBoxItem(iLoop).Text =
                        string.Format("{0} ({1})", Librarian.Core.Identity.Product.Name, path);
                    break;
                }
            }
        }

        // Delete combo box Vault custom item
        internal void DeleteVaultComboItem()
        {
            for (int iLoop = _vaultIndex; iLoop < ShComboBoxControl.ItemsCount; ++iLoop)
            {
                if (ShComboBoxControl.GetComboBoxItem(iLoop).IsCustom)
                {
                    // The custom item is removed by its text, not by its index.
                    this.ShComboBoxControl.DeleteCustomItem(ShComboBoxControl.GetComboBoxItem(iLoop).Text);
                    break;
                }
            }
        }


        // Make sure Vault root item is selected
        internal void SelectVault()
        {
            // Nothing to do when a custom item with a valid index is already selected.
            if (ShComboBoxControl.SelectedItem != null && ShComboBoxControl.SelectedItem.ItemIndex >= 0 &&
                ShComboBoxControl.SelectedItem.IsCustom)
                return;

            for (int iLoop = _vaultIndex; iLoop < ShComboBoxControl.ItemsCount; ++iLoop)
            {
                if (ShComboBoxControl.GetComboBoxItem(iLoop).IsCustom)
                {
                    // To make sure it's a root folder
                    this.ProcessSelectionChange = false;
                    // Nothing here sets the flag back to true after this selection.
                    this.ShComboBoxControl.SelectItem(iLoop);
                    break;
                }
            }
        }
    }
}
