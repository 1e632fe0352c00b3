/*
 * Runs the License registration, reminder and info flows against a locally hosted ICODService that
 * refuses every licence, numbers tools and throws faults for licence data. LicenseServer is a
 * class fixture, built once for all of these tests. It publishes a free local port through
 * COD_SERVICE_ADDRESS before the host starts, so the host and the client's Connector both resolve
 * the same address. Modal dialogs are answered by WinForms timers that are started before the
 * License call that opens them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows.Forms;
using AcMain;
using AcRemoveApplicationsAEC.CODOnlineServiceClient;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace AcRemoveApplicationsAEC.Tests {
    // The licence server stand-in, hosted at a free local port that COD_SERVICE_ADDRESS names.
    public class LicenseServer : IDisposable {
        /// <summary>
        /// Kept so that Dispose can close it once the test class is finished.
        /// </summary>
        private readonly ServiceHost host;
        public LicenseServer() {
            // under Mono, a WCF call made on a thread with the WinForms context waits for that thread
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // Port 0 lets the system choose a free port. The listener is stopped straight away so
            // that the host can bind to that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // This must come before Start, because the host reads the address from Connector when
            // it opens.
            Environment.SetEnvironmentVariable("COD_SERVICE_ADDRESS", "http://localhost:" + port + "/CODService");
            host = CODServiceStandIn.CODService.Start();
        }
        public void Dispose() { host.Close(); }
    }

    public class LicenseTests : IClassFixture<LicenseServer> {
        private const string tool = "AcRemoveApplicationsAEC", acad = "2020";

        // answers, as a user would, the next open dialog that _find picks (MessageBox is a form under Mono)
        private static void answer(Func<Form, bool> _find, Action<Form> _answer) {
            // The timer ticks in the message loop that a modal dialog runs, so the answer comes
            // while the dialog is up. Disposing the timer on the first match makes each call
            // answer exactly one dialog.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(_find);
                if (form != null) {
                    timer.Dispose();
                    _answer(form);
                }
            };
            timer.Start();
        }
        private static void click(Form _form, string _button) {
            // Single throws unless exactly one button has that caption.
            _form.Controls.OfType<Button>().Single(b => b.Text == _button).PerformClick();
        }
        private static bool isMessageBox(Form _form) { return _form.Text == "Produktaktivierung"; }

        [Fact]
        public void CheckWithoutLocalLicenseIsRefused() {
            // With no local licence, and a server that approves nothing, the check fails.
            Assert.False(License.checkLicense(License.getToolId(tool, acad), acad, tool));
        }

        [Fact]
        public void ToolIdComesFromServerOncePerTool() {
            // The server numbers each tool and version pair in the order it first sees it. Its
            // table lives for the whole run, so only equality and difference are checked, never
            // exact values.
            int id = License.getToolId("Werkzeug", "2020");
            Assert.Equal(id, License.getToolId("Werkzeug", "2020"));
            Assert.NotEqual(id, License.getToolId("Werkzeug", "2021"));
        }

        [Theory]
        [InlineData("4711", false, "4711")]
        [InlineData("", true, "0")]
        public void RefusedLicenseEndsInLicenseError(string _serialNumber, bool _testLicense, string _keySerialNumber) {
            bool errorShown = false;
            answer(f => f is Register, r => {
                // Started before the click, so the timer is already polling when the error box
                // opens.
                answer(isMessageBox, box => { errorShown = true; box.Close(); });
                r.Controls.OfType<TextBox>().Single().Text = _serialNumber;
                r.Controls.OfType<CheckBox>().Single().Checked = _testLicense;
                click(r, "OK");
            });
            Assert.False(License.doLicenseProcess(tool, acad));
            Assert.True(errorShown);
            // LicenseInfo.key still holds the key that was built, even though the licence was
            // refused.
            Assert.Equal(_keySerialNumber, Helper.getSerialnumberKey(LicenseInfo.key));
        }

        [Fact]
        public void CancelledRegistrationIsRefused() {
            answer(f => f is Register, r => click(r, "Abbrechen"));
            Assert.False(License.doLicenseProcess(tool, acad));
        }

        [Fact]
        public void EmptySerialNumberIsAskedForAgain() {
            bool stillOpen = false;
            answer(f => f is Register, r => {
                answer(isMessageBox, box => {
                    // Registered before the box closes, so it is waiting when Register comes back.
                    // Comparing by reference shows it is the same form and not a new one.
                    answer(f => f is Register, again => { stillOpen = again == r; click(again, "Abbrechen"); });
                    box.Close();
                });
                click(r, "OK");
            });
            Assert.False(License.doLicenseProcess(tool, acad));
            Assert.True(stillOpen);
        }

        [Fact]
        public void ReminderOpensRegisterDialogOnlyWhenActivatingNow() {
            bool registerShown = false;
            // This answer keeps polling through the first reminder, because "Später" never opens
            // Register. Only the second reminder lets it fire.
            answer(f => f is Register, r => { registerShown = true; click(r, "Abbrechen"); });
            answer(f => f is Reminder, r => click(r, "Später"));
            License.showTestLicenseReminder(tool, acad);
            Assert.False(registerShown);
            answer(f => f is Reminder, r => click(r, "Jetzt aktivieren"));
            License.showTestLicenseReminder(tool, acad);
            Assert.True(registerShown);
        }

        [Fact]
        public void InfoShowsTool() {
            string shown = null;
            // The label is read before OK is clicked, which closes the form.
            answer(f => f is Info, i => { shown = i.Controls.OfType<Label>().Single().Text; click(i, "OK"); });
            License.showLicenseInfo(tool);
            Assert.Contains("Tool: " + tool, shown);
        }

        [Fact]
        public void TerminatingWithoutLocalLicenseLeavesServerAlone() {
            string address = Environment.GetEnvironmentVariable("COD_SERVICE_ADDRESS");
            // The address is pointed away from the hosted service, and restored in finally because
            // the other tests share it. The test passes only if the call returns without throwing.
            Environment.SetEnvironmentVariable("COD_SERVICE_ADDRESS", "http://localhost:9/CODService");
            try {
                License.terminateLicenseUsage(1, tool, acad);
            } finally {
                Environment.SetEnvironmentVariable("COD_SERVICE_ADDRESS", address);
            }
        }

        [Fact]
        public void LicenseKeyGivesSerialNumberBack() {
            string key = License.buildLicenseKey("2020", 7, 4711);
            // The key joins the tool-id part, the version and the serial-number part with hyphens.
            // getSerialnumberKey recovers "4711" from it, and gives "" for an empty key.
            Assert.Equal(License.buildToolIdKey(7) + "-2020-" + License.buildSerialNumberKey(4711), key);
            Assert.Equal("4711", Helper.getSerialnumberKey(key));
            Assert.Equal("", Helper.getSerialnumberKey(""));
        }
    }
}
