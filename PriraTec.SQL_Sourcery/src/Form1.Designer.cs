namespace PriraTec.SQL_Sourcery
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkedListBoxConnections = new System.Windows.Forms.CheckedListBox();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.labelServer = new System.Windows.Forms.Label();
            this.comboBoxServer = new System.Windows.Forms.ComboBox();
            this.buttonFindServers = new System.Windows.Forms.Button();
            this.labelDatabase = new System.Windows.Forms.Label();
            this.comboBoxDatabase = new System.Windows.Forms.ComboBox();
            this.checkBoxWindowsAuthentication = new System.Windows.Forms.CheckBox();
            this.labelUser = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.labelTargetDirectory = new System.Windows.Forms.Label();
            this.textBoxTargetDirectory = new System.Windows.Forms.TextBox();
            this.checkBoxTables = new System.Windows.Forms.CheckBox();
            this.checkBoxViews = new System.Windows.Forms.CheckBox();
            this.checkBoxStoredProcedures = new System.Windows.Forms.CheckBox();
            this.checkBoxTriggers = new System.Windows.Forms.CheckBox();
            this.checkBoxUserFunctions = new System.Windows.Forms.CheckBox();
            this.buttonScript = new System.Windows.Forms.Button();
            this.listBoxMessages = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // checkedListBoxConnections
            // 
            this.checkedListBoxConnections.FormattingEnabled = true;
            this.checkedListBoxConnections.Location = new System.Drawing.Point(12, 12);
            this.checkedListBoxConnections.Name = "checkedListBoxConnections";
            this.checkedListBoxConnections.Size = new System.Drawing.Size(536, 94);
            this.checkedListBoxConnections.TabIndex = 0;
            this.checkedListBoxConnections.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxConnections_ItemCheck);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point(473, 112);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 1;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // labelServer
            // 
            this.labelServer.AutoSize = true;
            this.labelServer.Location = new System.Drawing.Point(12, 150);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new System.Drawing.Size(41, 13);
            this.labelServer.TabIndex = 2;
            this.labelServer.Text = "Server:";
            // 
            // comboBoxServer
            // 
            this.comboBoxServer.FormattingEnabled = true;
            this.comboBoxServer.Location = new System.Drawing.Point(100, 147);
            this.comboBoxServer.Name = "comboBoxServer";
            this.comboBoxServer.Size = new System.Drawing.Size(280, 21);
            this.comboBoxServer.TabIndex = 3;
            // 
            // buttonFindServers
            // 
            this.buttonFindServers.Location = new System.Drawing.Point(386, 146);
            this.buttonFindServers.Name = "buttonFindServers";
            this.buttonFindServers.Size = new System.Drawing.Size(30, 23);
            this.buttonFindServers.TabIndex = 4;
            this.buttonFindServers.Text = "...";
            this.buttonFindServers.UseVisualStyleBackColor = true;
            this.buttonFindServers.Click += new System.EventHandler(this.buttonFindServers_Click);
            // 
            // labelDatabase
            // 
            this.labelDatabase.AutoSize = true;
            this.labelDatabase.Location = new System.Drawing.Point(12, 177);
            this.labelDatabase.Name = "labelDatabase";
            this.labelDatabase.Size = new System.Drawing.Size(56, 13);
            this.labelDatabase.TabIndex = 5;
            this.labelDatabase.Text = "Database:";
            // 
            // comboBoxDatabase
            // 
            this.comboBoxDatabase.FormattingEnabled = true;
            this.comboBoxDatabase.Location = new System.Drawing.Point(100, 174);
            this.comboBoxDatabase.Name = "comboBoxDatabase";
            this.comboBoxDatabase.Size = new System.Drawing.Size(316, 21);
            this.comboBoxDatabase.TabIndex = 6;
            this.comboBoxDatabase.DropDown += new System.EventHandler(this.comboBoxDatabase_DropDown);
            // 
            // checkBoxWindowsAuthentication
            // 
            this.checkBoxWindowsAuthentication.AutoSize = true;
            this.checkBoxWindowsAuthentication.Location = new System.Drawing.Point(100, 201);
            this.checkBoxWindowsAuthentication.Name = "checkBoxWindowsAuthentication";
            this.checkBoxWindowsAuthentication.Size = new System.Drawing.Size(140, 17);
            this.checkBoxWindowsAuthentication.TabIndex = 7;
            this.checkBoxWindowsAuthentication.Text = "Windows authentication";
            this.checkBoxWindowsAuthentication.UseVisualStyleBackColor = true;
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new System.Drawing.Point(12, 227);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(32, 13);
            this.labelUser.TabIndex = 8;
            this.labelUser.Text = "User:";
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(100, 224);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(130, 20);
            this.textBoxUser.TabIndex = 9;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(240, 227);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 10;
            this.labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(302, 224);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(114, 20);
            this.textBoxPassword.TabIndex = 11;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(473, 222);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 12;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // labelTargetDirectory
            // 
            this.labelTargetDirectory.AutoSize = true;
            this.labelTargetDirectory.Location = new System.Drawing.Point(12, 263);
            this.labelTargetDirectory.Name = "labelTargetDirectory";
            this.labelTargetDirectory.Size = new System.Drawing.Size(71, 13);
            this.labelTargetDirectory.TabIndex = 13;
            this.labelTargetDirectory.Text = "Target folder:";
            // 
            // textBoxTargetDirectory
            // 
            this.textBoxTargetDirectory.Location = new System.Drawing.Point(100, 260);
            this.textBoxTargetDirectory.Name = "textBoxTargetDirectory";
            this.textBoxTargetDirectory.Size = new System.Drawing.Size(448, 20);
            this.textBoxTargetDirectory.TabIndex = 14;
            // 
            // checkBoxTables
            // 
            this.checkBoxTables.AutoSize = true;
            this.checkBoxTables.Location = new System.Drawing.Point(12, 290);
            this.checkBoxTables.Name = "checkBoxTables";
            this.checkBoxTables.Size = new System.Drawing.Size(58, 17);
            this.checkBoxTables.TabIndex = 15;
            this.checkBoxTables.Text = "Tables";
            this.checkBoxTables.UseVisualStyleBackColor = true;
            // 
            // checkBoxViews
            // 
            this.checkBoxViews.AutoSize = true;
            this.checkBoxViews.Location = new System.Drawing.Point(90, 290);
            this.checkBoxViews.Name = "checkBoxViews";
            this.checkBoxViews.Size = new System.Drawing.Size(54, 17);
            this.checkBoxViews.TabIndex = 16;
            this.checkBoxViews.Text = "Views";
            this.checkBoxViews.UseVisualStyleBackColor = true;
            // 
            // checkBoxStoredProcedures
            // 
            this.checkBoxStoredProcedures.AutoSize = true;
            this.checkBoxStoredProcedures.Location = new System.Drawing.Point(160, 290);
            this.checkBoxStoredProcedures.Name = "checkBoxStoredProcedures";
            this.checkBoxStoredProcedures.Size = new System.Drawing.Size(113, 17);
            this.checkBoxStoredProcedures.TabIndex = 17;
            this.checkBoxStoredProcedures.Text = "Stored procedures";
            this.checkBoxStoredProcedures.UseVisualStyleBackColor = true;
            // 
            // checkBoxTriggers
            // 
            this.checkBoxTriggers.AutoSize = true;
            this.checkBoxTriggers.Location = new System.Drawing.Point(290, 290);
            this.checkBoxTriggers.Name = "checkBoxTriggers";
            this.checkBoxTriggers.Size = new System.Drawing.Size(64, 17);
            this.checkBoxTriggers.TabIndex = 18;
            this.checkBoxTriggers.Text = "Triggers";
            this.checkBoxTriggers.UseVisualStyleBackColor = true;
            // 
            // checkBoxUserFunctions
            // 
            this.checkBoxUserFunctions.AutoSize = true;
            this.checkBoxUserFunctions.Location = new System.Drawing.Point(370, 290);
            this.checkBoxUserFunctions.Name = "checkBoxUserFunctions";
            this.checkBoxUserFunctions.Size = new System.Drawing.Size(95, 17);
            this.checkBoxUserFunctions.TabIndex = 19;
            this.checkBoxUserFunctions.Text = "User functions";
            this.checkBoxUserFunctions.UseVisualStyleBackColor = true;
            // 
            // buttonScript
            // 
            this.buttonScript.Location = new System.Drawing.Point(473, 286);
            this.buttonScript.Name = "buttonScript";
            this.buttonScript.Size = new System.Drawing.Size(75, 23);
            this.buttonScript.TabIndex = 20;
            this.buttonScript.Text = "Script";
            this.buttonScript.UseVisualStyleBackColor = true;
            this.buttonScript.Click += new System.EventHandler(this.buttonScript_Click);
            // 
            // listBoxMessages
            // 
            this.listBoxMessages.FormattingEnabled = true;
            this.listBoxMessages.Location = new System.Drawing.Point(12, 318);
            this.listBoxMessages.Name = "listBoxMessages";
            this.listBoxMessages.Size = new System.Drawing.Size(536, 134);
            this.listBoxMessages.TabIndex = 21;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 464);
            this.Controls.Add(this.listBoxMessages);
            this.Controls.Add(this.buttonScript);
            this.Controls.Add(this.checkBoxUserFunctions);
            this.Controls.Add(this.checkBoxTriggers);
            this.Controls.Add(this.checkBoxStoredProcedures);
            this.Controls.Add(this.checkBoxViews);
            this.Controls.Add(this.checkBoxTables);
            this.Controls.Add(this.textBoxTargetDirectory);
            this.Controls.Add(this.labelTargetDirectory);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.checkBoxWindowsAuthentication);
            this.Controls.Add(this.comboBoxDatabase);
            this.Controls.Add(this.labelDatabase);
            this.Controls.Add(this.buttonFindServers);
            this.Controls.Add(this.comboBoxServer);
            this.Controls.Add(this.labelServer);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.checkedListBoxConnections);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SQL Sourcery";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckedListBox checkedListBoxConnections;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Label labelServer;
        private System.Windows.Forms.ComboBox comboBoxServer;
        private System.Windows.Forms.Button buttonFindServers;
        private System.Windows.Forms.Label labelDatabase;
        private System.Windows.Forms.ComboBox comboBoxDatabase;
        private System.Windows.Forms.CheckBox checkBoxWindowsAuthentication;
        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.TextBox textBoxUser;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Label labelTargetDirectory;
        private System.Windows.Forms.TextBox textBoxTargetDirectory;
        private System.Windows.Forms.CheckBox checkBoxTables;
        private System.Windows.Forms.CheckBox checkBoxViews;
        private System.Windows.Forms.CheckBox checkBoxStoredProcedures;
        private System.Windows.Forms.CheckBox checkBoxTriggers;
        private System.Windows.Forms.CheckBox checkBoxUserFunctions;
        private System.Windows.Forms.Button buttonScript;
        private System.Windows.Forms.ListBox listBoxMessages;
    }
}
