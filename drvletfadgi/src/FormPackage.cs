/*
 * Lists the configuration packages found for the scanner's serial number in a read-only grid and
 * lets the user add one. The constructor builds the grid and a bottom button bar, then Fill loads
 * the rows. The Install button runs a file dialog, the static Install copies the chosen file into
 * the user's package folder, and Fill runs again to show the result. A copy counts as valid only
 * when a fresh SerialNumberPackage.GetAll lists it; otherwise it is deleted again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using drvlet.Resources;
using drvletcore;
using MessageBox = drvletcore.MessageBox;

namespace drvlet
{
    /// <summary>
    /// The configuration packages of the scanner's model: where each is installed and which serial
    /// numbers it serves, and Install, which copies a package file into the user's packages.
    /// </summary>
    public class FormPackage : FormCore
    {
        private readonly CoreControlDataGridView m_corecontroldatagridview = new CoreControlDataGridView();

        public FormPackage()
        {
            Text = Strings.PackageFormTitle;
            Icon = Properties.Resources.AppIcon;
            Size = new Size(480, 320);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;

            m_corecontroldatagridview.Name = "m_corecontroldatagridview";
            m_corecontroldatagridview.Dock = DockStyle.Fill;
            m_corecontroldatagridview.ReadOnly = true;
            m_corecontroldatagridview.AllowUserToAddRows = false;
            m_corecontroldatagridview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_corecontroldatagridview.Columns.Add("m_columnPkg", Strings.PackageFormColumnPkg);
            m_corecontroldatagridview.Columns.Add("m_columnSn", Strings.PackageFormColumnSn);

            CoreControlButton corecontrolbuttonInstall = new CoreControlButton { Name = "m_corecontrolbuttonInstall", Text = Strings.PackageFormInstallButton, AutoSize = true };
            corecontrolbuttonInstall.Click += (a_object, a_eventargs) => Install();
            CoreControlButton corecontrolbuttonOk = new CoreControlButton { Name = "m_corecontrolbuttonOk", Text = FormResources.String("ButtonDone"), AutoSize = true, DialogResult = DialogResult.OK };
            // With RightToLeft flow the first control added sits at the right edge, so Done ends
            // up rightmost and Install just to its left.
            FlowLayoutPanel flowlayoutpanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            flowlayoutpanel.Controls.Add(corecontrolbuttonOk);
            flowlayoutpanel.Controls.Add(corecontrolbuttonInstall);

            Controls.Add(m_corecontroldatagridview);
            Controls.Add(flowlayoutpanel);
            // Done is both the accept and the cancel button, so Enter and Escape each close the
            // form with DialogResult.OK.
            AcceptButton = corecontrolbuttonOk;
            CancelButton = corecontrolbuttonOk;
            Fill();
        }

        /// <summary>
        /// One row a package of the model, in the order they are looked up.
        /// </summary>
        private void Fill()
        {
            // Clearing first lets Fill run again after an install without duplicating rows.
            m_corecontroldatagridview.Rows.Clear();
            foreach (SerialNumberPackage serialnumberpackage in SerialNumberPackage.GetAll(SettingsDriverext.SerialNumber.Value, true))
            {
                string szLocation = (serialnumberpackage.Location == SerialNumberPackage.PackageLocation.User) ? Strings.PackageFormPkgInstalledUser : Strings.PackageFormPkgInstalledDriver;
                // A package of type All shows the all-serial-numbers label in place of its own
                // serial number.
                string szSerialNumber = (serialnumberpackage.Type == SerialNumberPackage.PackageType.All) ? Strings.PackageFormPkgAllSerialNumber : serialnumberpackage.SerialNumber;
                m_corecontroldatagridview.Rows.Add(szLocation + ": " + OslibFile.PathSplit(serialnumberpackage.File, true), szSerialNumber);
            }
        }

        /// <summary>
        /// Copies the package file the user picks into the user's packages; a file the package
        /// lookup does not take is removed again.
        /// </summary>
        private void Install()
        {
            using OpenFileDialog openfiledialog = new OpenFileDialog
            {
                Title = Strings.PackageFormInstallButton,
                Filter = Strings.PackageFormPkgTitle + "|*" + SerialNumberPackage.Extension
            };
            // A cancelled dialog leaves the packages and the grid as they are.
            if (openfiledialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            Install(openfiledialog.FileName);
            // Refilled after every attempt; the static Install has already removed any copy it
            // rejected.
            Fill();
        }

        /// <summary>
        /// Copies a package file into the user's packages: true when the package lookup takes it.
        /// </summary>
        public static bool Install(string a_szFile)
        {
            string szTarget = OslibFile.PathAppend(Drvlet.DirPackagesUser, OslibFile.PathSplit(a_szFile, true));
            // An existing file of the same name is never overwritten; the user is told and nothing
            // changes.
            if (OslibFile.Exists(szTarget))
            {
                MessageBox.Show(Strings.PackageFormAlreadyInstalled);
                return false;
            }
            // Either a failure to create the user's package folder or a failure to copy the file
            // ends here, with the copy error shown.
            if (!OslibDirectory.Create(Drvlet.DirPackagesUser, true, true, false, 500) || !OslibFile.Copy(a_szFile, szTarget, false))
            {
                MessageBox.ShowErrorUi(Strings.PackageFormErrorCopy);
                return false;
            }
            // Validation works by lookup: the package list is read again and the new file must
            // appear in it, so a file the lookup ignores counts as invalid.
            if (!SerialNumberPackage.GetAll("", false).Exists(a_serialnumberpackage => a_serialnumberpackage.File == szTarget))
            {
                // The rejected copy is deleted so it does not stay in the folder and does not
                // block a later install of the same name through the check above.
                OslibFile.Delete(szTarget);
                MessageBox.ShowErrorUi(Strings.PackageFormErrorInvalid);
                return false;
            }
            return true;
        }
    }
}
