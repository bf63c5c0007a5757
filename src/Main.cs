using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Operators = Microsoft.VisualBasic.CompilerServices.Operators;

namespace Password_Reset
{
    [DesignerGenerated()]
    public partial class Main : Form
    {
        private SqlConnection myConn;
        private SqlCommand myCmd;
        private SqlDataReader myReader;
        private string results;

        public Main()
        {
            // Load is attached before InitializeComponent, so the handler is in place when the
            // form first loads.
            Load += Main_Load;
            InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {
        }

        public void SQLConnect(string SQLInstance, string SQLUser, string SQLPassword, string strNewPassword, string strNewSalt)
        {
            var myConn = new SqlConnection();
            var strConnection = new SqlConnectionStringBuilder
            {
                DataSource = SQLInstance ?? string.Empty,
                InitialCatalog = "KnowledgeVaultMaster",
                UserID = SQLUser ?? string.Empty,
                Password = SQLPassword ?? string.Empty,
                ConnectTimeout = 50
            }.ConnectionString;
            try
            {
                myConn.ConnectionString = strConnection;
                myConn.Open();

                // A subscriber is recognised by the MSreplication_subscriptions table. The check
                // runs before any write, so nothing is changed on such a database.
                if (Conversions.ToBoolean(IsReplicationSubscriber(myConn)))
                {
                    MessageBox.Show("Password reset is not supported on replication subscribers", "Error");
                }
                else
                {
                    // IsLegacySchema is true when there is no Account table. In that layout the
                    // password and salt are stored on the UserGroup row itself.
                    if (Conversions.ToBoolean(IsLegacySchema(myConn)))
                    {
                        ResetPasswordLegacy(myConn, strNewPassword, strNewSalt);
                    } else
                    {
                        ResetPassword(myConn, strNewPassword, strNewSalt);
                    }
                    
                    Interaction.MsgBox("Password reset Successfully!", MsgBoxStyle.Information, "Autodesk Vault Password Reset");
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }

            finally
            {
                // The connection is closed only if Open succeeded. Errors from the checks or the
                // reset are shown by the catch above.
                if ((myConn.State == System.Data.ConnectionState.Open))
                {
                    myConn.Close();
                }
            }
        }

        private object IsReplicationSubscriber(SqlConnection con)
        {
            const string qry = @"SELECT 1 FROM sys.tables WHERE name = 'MSreplication_subscriptions'";
            var cmd = new SqlCommand(qry, con);
            // CommandTimeout is in seconds, so 3000 allows up to 50 minutes.
            cmd.CommandTimeout = 3000;
            return cmd.ExecuteScalar() != null;
        }

        private object IsLegacySchema(SqlConnection con)
        {
            const string qry = @"SELECT 1 FROM sys.tables where name = 'Account'";
            var cmd = new SqlCommand(qry, con);
            cmd.CommandTimeout = 3000;
            return cmd.ExecuteScalar() == null;
        }

        private void ResetPassword(SqlConnection con, string strNewPassword, string strNewSalt)
        {
            // Both UPDATE blocks can run, because the admin account may match by group id, by name
            // or by both. The INSERT runs only when neither matched. If no UserGroup row has
            // SystemName 'Administrator', @adminUserId is NULL: the id-based update matches
            // nothing and the INSERT stores a NULL UserGroupID. The final UPDATE reactivates the
            // admin group in every case.
            var strQuery = @"
            DECLARE @password NVARCHAR(50) = @newPassword
            DECLARE @salt NVARCHAR(50) = @newSalt
            DECLARE @adminUserId BIGINT = (SELECT UserGroupId FROM dbo.UserGroup WHERE SystemName='Administrator')
            DECLARE @adminFound BIT = 0

            IF EXISTS (SELECT 1 FROM dbo.Account WHERE UserGroupID=@adminUserId AND AuthType=2)
            BEGIN
                UPDATE dbo.Account SET UserPassword=@password, Salt=@salt, Active=1 WHERE UserGroupID=@adminUserId AND AuthType=2
                SET @adminFound = 1
            END
            IF EXISTS (SELECT 1 FROM dbo.Account WHERE AccountName = 'Administrator' AND AuthType=2)
            BEGIN
                UPDATE dbo.Account SET UserPassword=@password, Salt=@salt, Active=1 WHERE AccountName = 'Administrator' AND AuthType=2
                SET @adminFound = 1
            END

            IF (@adminFound = 0)
                INSERT dbo.Account(UserGroupID, AccountName, AccountEmail, AuthType, UserPassword, Salt, Active)
                VALUES(@adminUserId, 'Administrator', NULL, 2, @password, @salt, 1)

            UPDATE UserGroup SET Active = 1 WHERE UserGroupID = @adminUserId ";
            var cmd = new SqlCommand(strQuery, con);
            // A null passed to AddWithValue would leave the parameter unsupplied and the batch
            // would fail, so null is sent as DBNull.
            cmd.Parameters.AddWithValue("@newPassword", (object)strNewPassword ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@newSalt", (object)strNewSalt ?? DBNull.Value);
            cmd.CommandTimeout = 3000;
            cmd.ExecuteNonQuery();
        }

        private void ResetPasswordLegacy(SqlConnection con, string strNewPassword, string strNewSalt)
        {
            var strQuery = "UPDATE dbo.UserGroup set UserPassword=@newPassword, Salt=@newSalt, Active='1' WHERE SystemName='Administrator' ";
            var cmd = new SqlCommand(strQuery, con);
            cmd.Parameters.AddWithValue("@newPassword", (object)strNewPassword ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@newSalt", (object)strNewSalt ?? DBNull.Value);
            cmd.CommandTimeout = 3000;
            cmd.ExecuteNonQuery();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // TextCompare false gives a binary, case-sensitive comparison, so "Abc" and "abc" do
            // not match.
            if (Operators.CompareString(txtNewPassword.Text, txtConfirmPassword.Text, TextCompare: false) == 0)
            {
                // A fresh salt is drawn on every click, before the SQL fields are checked. The
                // stored hash is valid only together with this exact salt string.
                var salt = CreateSalt();
                var newPass = CreatePasswordHash(txtNewPassword.Text, salt);

                // All three SQL fields must be non-empty. The instance box starts with a default
                // value, so usually only the username and password need entering.
                if (!(txtSQLUsername.Text == "") && !(txtSQLPassword.Text == "") && !(txtSQLInstance.Text == ""))
                {
                    SQLConnect(txtSQLInstance.Text, txtSQLUsername.Text, txtSQLPassword.Text, newPass, salt);
                }
                else
                {
                    Interaction.MsgBox("Enter a SQL username and password!", MsgBoxStyle.Critical, "SQL Credentials Error!");
                }
            }
            else
            {
                Interaction.MsgBox("Passwords do not match!", MsgBoxStyle.Critical, "Password Error!");
            }
        }

        /// <summary>
        /// Six random bytes encode to an 8-character Base64 string with no padding.
        /// </summary>
        public string CreateSalt()
        {
            var rng = new RNGCryptoServiceProvider();
            var bytes = new byte[6];
            rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// The salt's Base64 text, not its raw bytes, is appended to the password before hashing.
        /// The 20-byte SHA-1 digest encodes to 28 Base64 characters.
        /// </summary>
        public string CreatePasswordHash(string strPassword, string strSalt)
        {
            var utf16PasswordAndSalt = Encoding.UTF8.GetBytes((strPassword + strSalt));
            var sha1 = SHA1.Create();
            return Convert.ToBase64String(sha1.ComputeHash(utf16PasswordAndSalt));
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
