/*
 * Tells the user the date the test licence runs until, in the current culture's short date format,
 * and answers Yes for activating now or No for later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AcRemoveApplicationsAEC.CODOnlineServiceClient {
    /// <summary>
    /// Erinnert daran, bis wann die Testlizenz läuft.
    /// </summary>
    public class Reminder : Form {
        public Reminder(string _toolName, DateTime _validTo) {
            Text = _toolName + " - Testlizenz";
            ClientSize = new Size(340, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label text = new Label { Text = "Ihre Testlizenz läuft bis " + _validTo.ToShortDateString() + ".", Left = 12, Top = 15, Width = 316 };
            Button activate = new Button { Text = "Jetzt aktivieren", Left = 110, Top = 56, Width = 120, DialogResult = DialogResult.Yes };
            Button later = new Button { Text = "Später", Left = 240, Top = 56, DialogResult = DialogResult.No };
            Controls.AddRange(new Control[] { text, activate, later });
            // Enter chooses activation and Escape chooses later; closing the window from its title
            // bar gives DialogResult.Cancel instead, which a caller checking only for Yes treats
            // like later.
            AcceptButton = activate;
            CancelButton = later;
        }
    }
}
