/*
 * Asks for a serial number, or offers a test licence through a checkbox, and on OK exposes the
 * choice through SN and IsTestLicense, which the caller reads after ShowDialog returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AcMain;

namespace AcRemoveApplicationsAEC.CODOnlineServiceClient {
    /// <summary>
    /// Fragt die Seriennummer ab oder, wenn angeboten, die Testlizenz.
    /// </summary>
    public class Register : Form {
        private TextBox snBox = new TextBox { Left = 110, Top = 12, Width = 180 };
        private CheckBox testLicenseBox = new CheckBox { Text = "Testlizenz", Left = 12, Top = 44, Width = 200 };

        public long SN { get; private set; }
        public bool IsTestLicense { get; private set; }

        public Register(bool _showBoughtLicenseOnly, string _toolName) {
            Text = _toolName + " - Produktaktivierung";
            ClientSize = new Size(300, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // OK carries no DialogResult, so the form closes only when okClick sets one; invalid
            // input therefore leaves the dialog open.
            Button ok = new Button { Text = "OK", Left = 110, Top = 76 };
            Button cancel = new Button { Text = "Abbrechen", Left = 200, Top = 76, DialogResult = DialogResult.Cancel };
            ok.Click += okClick;
            testLicenseBox.Visible = !_showBoughtLicenseOnly;
            Controls.AddRange(new Control[] { new Label { Text = "Seriennummer:", Left = 12, Top = 15, Width = 95 }, snBox, testLicenseBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void okClick(object sender, EventArgs e) {
            long sn = 0;
            IsTestLicense = testLicenseBox.Checked;
            // A checked test licence skips parsing and leaves SN at 0. Otherwise the trimmed text
            // must parse as a long: " 12345 " gives 12345, while "12a" shows the message instead.
            if (IsTestLicense || long.TryParse(snBox.Text.Trim(), out sn)) {
                SN = sn;
                DialogResult = DialogResult.OK;
            } else {
                Helper.showMessage("Bitte geben Sie eine gültige Seriennummer ein.");
            }
        }
    }
}
