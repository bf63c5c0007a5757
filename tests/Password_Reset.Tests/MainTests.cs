using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Password_Reset.Tests
{
    public class MainTests
    {
        // Shows the form, fills the named text boxes, clicks the named button and returns what
        // each message box it showed said, closing every box from a timer as a user would.
        internal static List<string> Click(Main form, string button, params string[] boxes)
        {
            form.Show();
            for (int i = 0; i < boxes.Length; i += 2)
                form.Controls.Find(boxes[i], true)[0].Text = boxes[i + 1];
            var said = new List<string>();
            var seen = new HashSet<Form> { form };
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms)
                        if (seen.Add(box))
                        {
                            said.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            box.Close();
                            break;
                        }
                };
                timer.Start();
                ((Button)form.Controls.Find(button, true)[0]).PerformClick();
            }
            return said;
        }

        [Fact]
        public void ApplyRefusesPasswordsThatDiffer()
        {
            using (var form = new Main())
            {
                // An instance that refuses at once: a connection attempt would add an error box.
                foreach (var confirm in new[] { "Other1", "secret1" })
                    Assert.Equal(new[] { "Passwords do not match!" }, Click(form, "btnApply", "txtSQLInstance", "localhost,1",
                        "txtSQLUsername", "sa", "txtSQLPassword", "pw", "txtNewPassword", "Secret1", "txtConfirmPassword", confirm));
            }
        }

        [Fact]
        public void ApplyAsksForEachEmptySqlField()
        {
            foreach (var empty in new[] { "txtSQLInstance", "txtSQLUsername", "txtSQLPassword" })
                using (var form = new Main())
                    Assert.Equal(new[] { "Enter a SQL username and password!" }, Click(form, "btnApply", "txtSQLUsername", "sa",
                        "txtSQLPassword", "pw", "txtNewPassword", "Secret1", "txtConfirmPassword", "Secret1", empty, ""));
        }

        [Fact]
        public void CloseClosesTheWindow()
        {
            var form = new Main();
            Assert.Empty(Click(form, "btnClose"));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SaltIsEightBase64CharactersNewOnEachCall()
        {
            using (var form = new Main())
            {
                var salt = form.CreateSalt();
                Assert.Equal(8, salt.Length);
                Assert.Equal(6, Convert.FromBase64String(salt).Length);
                Assert.NotEqual(salt, form.CreateSalt());
            }
        }

        [Fact]
        public void HashIsBase64Sha1OfPasswordThenSalt()
        {
            using (var form = new Main())
            {
                var hash = form.CreatePasswordHash("Secret1", "AbCdEfGh");
                Assert.Equal(Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("Secret1AbCdEfGh"))), hash);
                Assert.Equal(28, hash.Length);
                Assert.NotEqual(hash, form.CreatePasswordHash("Secret1", "AbCdEfGi"));
            }
        }
    }
}
