/*
 * Exercises the cloud account forms from start to end against CloudStandIn, using the test thread
 * as the UI thread. Each test hooks the form's Shown event to fill private controls and call
 * private handlers through reflection. It then runs the form modally with show, whose timer
 * answers every other window that pops up and collects the message box texts. After the form
 * closes, the test checks the collected messages, the stored settings and what the cloud server
 * now returns. Dispose removes the synchronization context the forms installed.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FendaTia;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using FendaTia.Licenses;
using USharpShared;
using Xunit;

namespace Tests.FendaTia
{
    [Collection("Cloud")]
    public class FormTests : IDisposable
    {
        private readonly CloudStandIn mCloud;

        public FormTests(CloudStandIn cloud)
        {
            mCloud = cloud;
            global::FendaTia.ResourceStringLoader.LoadTranslations();
        }

        public void Dispose()
        {
            // The forms left their synchronization context on this thread; the tests that run here next need none.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        }

        private static object member(object o, string name)
        {
            // Reads a private instance field by name. A wrong name gives a null FieldInfo, so the
            // test fails with a NullReferenceException.
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Shows the dialog. Every other dialog that opens meanwhile is handed once to user (what the
        /// user does there). If the dialog is still open after a minute (a message box of a failing
        /// path), every open form is closed so that the test fails instead of hanging.
        /// </summary>
        private static DialogResult show(Form form, Action<Form> user = null)
        {
            // The dialog under test starts in seen, so user is never handed it; every other form
            // is handed to user at most once.
            System.Collections.Generic.HashSet<Form> seen = new System.Collections.Generic.HashSet<Form>() { form };
            DateTime deadline = DateTime.Now.AddMinutes(1);
            // A Windows Forms timer ticks on this thread's message loop. ShowDialog and any nested
            // modal box keep pumping that loop, so the callback can act on boxes opened from
            // inside handlers.
            using (Timer timer = new Timer() { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Past the deadline, each tick closes every open form. This unwinds the
                        // nested dialogs and lets ShowDialog return, so the test fails instead of
                        // hanging.
                        if (DateTime.Now > deadline)
                            open.Close();
                        else if (user != null && open.Visible && !(open.Owner == null && open.Controls.OfType<ProgressBar>().Any()) && seen.Add(open))
                            user(open);
                    }
                };
                timer.Start();
                return form.ShowDialog();
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> controls(Control parent)
        {
            // Walks depth-first, parent before children, so First below picks the earliest Label
            // in that order.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in controls(c))
                    yield return child;
            }
        }

        private static string message(Form box)
        {
            // The first label found is taken as the message text before the box is closed; a box
            // without a Label throws here.
            string text = controls(box).OfType<Label>().First().Text;
            box.Close();
            return text;
        }

        private static object call(object o, string name, params object[] args)
        {
            // Calls a private instance method; the tests pass null for both sender and event args
            // of the handlers.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        [Fact]
        public void PreActivationAsksForTheEulaThenShowsTheLicenceServersRefusal()
        {
            mCloud.Connect("installer@test.localhost");
            JSONAdministrator user = Tests.BrinoRex.MainWindowFixture.Pump(BelbedexCloudAuth.GetUserProfile());
            System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
            bool eulaShown = false;

            using (FormPreActivateScratchCard form = new FormPreActivateScratchCard(user))
            {
                form.Shown += (s, e) =>
                {
                    ((MaskedTextBox)member(form, "txtSerialNumber")).Text = "ABCD1234WXYZ";
                    // The click runs synchronously inside Shown, so the EULA and the refusal box
                    // open nested here and are answered by show's timer before form.Close runs.
                    call(form, "btnPreActivate_Click_1", null, null);
                    form.Close();
                };
                show(form, open =>
                {
                    if (open is FormEula)
                    {
                        eulaShown = true;
                        foreach (CheckBox cb in controls(open).OfType<CheckBox>())
                            cb.Checked = true;
                        // The accept button is found by its caption, the translated accept text in
                        // upper case.
                        controls(open).OfType<Button>().First(b => b.Text == T.getText("STR_ACCEPT").ToUpper()).PerformClick();
                    }
                    else
                        messages.Add(message(open));
                });
            }

            Assert.True(eulaShown);
            // Exactly one other box is expected: the licence server's refusal, naming the user's
            // email.
            Assert.Equal(T.getText("STR_SERIALNO_FAILED", new string[] { user.email }), Assert.Single(messages));
        }

        [Fact]
        public void AfterAWrongPasswordANewUserGivesTheGdprConsentsAtTheFirstLogin()
        {
            mCloud.Connect();
            int gdprForms = 0;
            System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();

            using (FormLogin form = new FormLogin(false))
            {
                form.Shown += (s, e) =>
                {
                    ((TextBox)member(form, "loginPanel_textBoxLogin")).Text = "gdpr@localhost";
                    // Both logins run in one Shown handler. The wrong password produces the
                    // refusal box, then the right one goes on to the consent form.
                    foreach (string password in new[] { "wrong", CloudStandIn.PASSWORD })
                    {
                        ((TextBox)member(form, "loginPanel_textBoxPassword")).Text = password;
                        call(form, "btnLogin_Click", null, null);
                    }
                };
                Assert.Equal(DialogResult.OK, show(form, open =>
                {
                    if (open is FormGpdr)
                    {
                        gdprForms++;
                        foreach (CheckBox cb in controls(open).OfType<CheckBox>())
                            cb.Checked = true;
                        ((Button)open.AcceptButton).PerformClick();
                    }
                    // A new PC's region detection.
                    else if (open.GetType().Name == "MessageBoxForm")
                        open.Close();
                    else
                        messages.Add(message(open));
                }));
            }

            // The server's reason for the refusal, then "the statements have changed: please review them".
            Assert.Equal(new[] { T.getText("STR_INVALID_USERNAME_PWD"), T.getText("STR_UPDATE_GPDR") }, messages);
            Assert.Equal(1, gdprForms);
            // The detected region must be stored in settings; -1 is the fallback when the key is
            // missing, which cannot match.
            Assert.Equal(BelbedexHttpClient.WORLD_EUROPE_CLOUD, SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", -1));
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> stms;
            // Once consent is given, a new check finds no statements left to accept.
            Assert.False(FormGpdr.checkForGpdrUpdates(out stms, null));
        }

        [Fact]
        public void RegisteringStoresTheCredentialsForAnAccountThatStillNeedsActivation()
        {
            mCloud.Connect();
            // A random eight-character suffix gives a fresh account each run, so registration
            // never meets an existing email.
            string email = "new-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.localhost";
            System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();

            using (FormRegister form = new FormRegister(true, null, null))
            {
                form.Shown += (s, e) =>
                {
                    string[] values = { email, "pw-2", "pw-2", "Nora", "Newman" };
                    // Zip fills the text boxes in tree order with email, password, confirmation,
                    // first name and last name; ToList forces the lazy Zip to run.
                    StyledTextBoxes(form).Zip(values, (box, v) => box.Text = v).ToList();
                    // Only an enabled button whose caption is the upper-cased create-account text
                    // is clicked.
                    controls(form).OfType<Button>().First(b => b.Enabled && b.Text == T.getText("STR_CREATE_ACCOUNT").ToUpper()).PerformClick();
                };
                Assert.Equal(DialogResult.OK, show(form, open => messages.Add(message(open))));
            }

            Assert.Equal(T.getText("STR_REGISTRATION_DONE", new string[] { email }), Assert.Single(messages));
            // The user name must be stored only in encrypted form: the plain setting must not hold
            // the email, and the encrypted one must.
            Assert.NotEqual(email, SharedGlobal.SettingsManager.GetAppSetting<string>("userName"));
            Assert.Equal(email, SharedGlobal.SettingsManager.GetEncryptedAppSetting("userName"));
            // Off the UI thread: the form left its synchronization context on this one.
            Assert.Equal(BelbedexCloudAuth.LOGIN_ERROR_NOT_ACTIVE, Tests.BrinoRex.MainWindowFixture.Pump(BelbedexCloudAuth.CheckReasonOfLoginFailure(email, "pw-2")));
        }

        [Fact]
        public void TheProfileEditorSavesTheEditedProfileAsAnInstallers()
        {
            mCloud.Connect("profile@localhost");
            JSONAdministrator user = Tests.BrinoRex.MainWindowFixture.Pump(BelbedexCloudAuth.GetUserProfile());

            using (FormUserProfile form = new FormUserProfile(user, true, null, true))
            {
                form.Shown += (s, e) =>
                {
                    ((System.Collections.Generic.Dictionary<string, ZalneTro.StyledTextBox1>)member(form, "mFields"))["city"].Text = "Milano";
                    ((Button)member(form, "btnSave")).PerformClick();
                };
                // No user callback is given: no other window is expected, and the save must close
                // the form with OK.
                Assert.Equal(DialogResult.OK, show(form));
                Assert.Equal("Milano", form.getUserData().city);
            }

            JSONAdministrator saved = Tests.BrinoRex.MainWindowFixture.Pump(BelbedexCloudAuth.GetUserProfile());
            Assert.Equal("Milano", saved.city);
            // Reading the profile again from the server checks that the edit was stored and that
            // the installer category is kept.
            Assert.Equal("installer", saved.prof_category);
        }

        private static System.Collections.Generic.IEnumerable<TextBox> StyledTextBoxes(Form form)
        {
            return controls(form).OfType<TextBox>();
        }

        [Fact]
        public void TheHistoryIsShownAPageAtATimeInLocalTime()
        {
            mCloud.Connect("history@localhost");
            JSONAdministrator user = Tests.BrinoRex.MainWindowFixture.Pump(BelbedexCloudAuth.GetUserProfile());

            // With three history rows, the test expects two pages, and one row on the page shown
            // after buttonPageUp_Click.
            using (FormLicenseHistory form = new FormLicenseHistory(user, "", 2))
            {
                form.Shown += (s, e) =>
                {
                    call(form, "buttonPageUp_Click", null, null);
                    form.Close();
                };
                show(form);

                DataTable page = (DataTable)member(form, "mPaginatedDataTable");
                Assert.Equal(2, (int)member(form, "mTotPages"));
                Assert.Equal(3, ((DataTable)member(form, "mDataTable")).Rows.Count);
                DataRow last = Assert.Single(page.Rows.Cast<DataRow>());
                // The expected value goes through the same local-time conversion the form uses, so
                // the check holds in any time zone.
                Assert.Equal(LicenseManager.convertToLocalTime("2024-03-03 10:00:00"), last[0]);
            }
        }
    }
}
