/*
 * Shows a fixed-size dialog listing the tool name, licence type, serial number and end date
 * exactly as passed in, all as strings, with a single OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AcRemoveApplicationsAEC.CODOnlineServiceClient {
    /// <summary>
    /// Zeigt die Daten der Lizenz.
    /// </summary>
    public class Info : Form {
        public Info(string _toolName, string _licenseType, string _serialNumber, string _validTo) {
            Text = "Lizenzinformation";
            ClientSize = new Size(300, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label text = new Label { Left = 12, Top = 12, Width = 276, Height = 70,
                Text = "Tool: " + _toolName + "\nLizenztyp: " + _licenseType + "\nSeriennummer: " + _serialNumber + "\nGültig bis: " + _validTo };
            Button ok = new Button { Text = "OK", Left = 213, Top = 88, DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { text, ok });
            AcceptButton = ok;
            // OK serves as both the accept and the cancel button, so Enter and Escape both close
            // the dialog with DialogResult.OK.
            CancelButton = ok;
        }
    }
}
