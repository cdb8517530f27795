namespace nRFreadyPairing
{
    partial class FormKeycodePairingApp
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormKeycodePairingApp));
            this.groupBoxweb = new System.Windows.Forms.GroupBox();
            this.webKitBrowser1 = new WebKit.WebKitBrowser();
            this.groupBoxStudy = new System.Windows.Forms.GroupBox();
            this.labelStudytime = new System.Windows.Forms.Label();
            this.textBoxStudytime = new System.Windows.Forms.TextBox();
            this.checkBoxStudy = new System.Windows.Forms.CheckBox();
            this.labelStudytitle = new System.Windows.Forms.Label();
            this.textBoxCapture = new System.Windows.Forms.RichTextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonsave = new System.Windows.Forms.Button();
            this.buttonClear = new System.Windows.Forms.Button();
            this.groupBoxUpdate = new System.Windows.Forms.GroupBox();
            this.textBoxpid = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.labelUpdatefinish = new System.Windows.Forms.Label();
            this.labelNewversion = new System.Windows.Forms.Label();
            this.progressBarUpdate = new System.Windows.Forms.ProgressBar();
            this.comboBoxUpdateDevice = new System.Windows.Forms.ComboBox();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.textBoxUpdatefile = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.groupBoxNonetwork = new System.Windows.Forms.GroupBox();
            this.buttonnonetwork = new System.Windows.Forms.Button();
            this.labelNonetwork = new System.Windows.Forms.Label();
            this.groupBoxRFtest = new System.Windows.Forms.GroupBox();
            this.textBoxtestValue = new System.Windows.Forms.TextBox();
            this.labeltestvalue = new System.Windows.Forms.Label();
            this.comboBoxTesttype = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.comboBoxtestPower = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxtestChannel = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.labeltestchanel = new System.Windows.Forms.Label();
            this.groupBoxweb.SuspendLayout();
            this.groupBoxStudy.SuspendLayout();
            this.groupBoxUpdate.SuspendLayout();
            this.groupBoxNonetwork.SuspendLayout();
            this.groupBoxRFtest.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxweb
            // 
            this.groupBoxweb.Controls.Add(this.webKitBrowser1);
            this.groupBoxweb.Location = new System.Drawing.Point(13, 13);
            this.groupBoxweb.Name = "groupBoxweb";
            this.groupBoxweb.Size = new System.Drawing.Size(379, 239);
            this.groupBoxweb.TabIndex = 88;
            this.groupBoxweb.TabStop = false;
            // 
            // webKitBrowser1
            // 
            this.webKitBrowser1.BackColor = System.Drawing.Color.White;
            this.webKitBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webKitBrowser1.Location = new System.Drawing.Point(21, 19);
            this.webKitBrowser1.Name = "webKitBrowser1";
            this.webKitBrowser1.Size = new System.Drawing.Size(304, 201);
            this.webKitBrowser1.TabIndex = 0;
            this.webKitBrowser1.Url = null;
            this.webKitBrowser1.DocumentTitleChanged += new System.EventHandler(this.webKitBrowser1_DocumentTitleChanged);
            this.webKitBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webKitBrowser1_DocumentCompleted);
            // 
            // groupBoxStudy
            // 
            this.groupBoxStudy.BackColor = System.Drawing.Color.DimGray;
            this.groupBoxStudy.Controls.Add(this.labelStudytime);
            this.groupBoxStudy.Controls.Add(this.textBoxStudytime);
            this.groupBoxStudy.Controls.Add(this.checkBoxStudy);
            this.groupBoxStudy.Controls.Add(this.labelStudytitle);
            this.groupBoxStudy.Controls.Add(this.textBoxCapture);
            this.groupBoxStudy.Controls.Add(this.buttonCancel);
            this.groupBoxStudy.Controls.Add(this.buttonsave);
            this.groupBoxStudy.Controls.Add(this.buttonClear);
            this.groupBoxStudy.Location = new System.Drawing.Point(1029, 32);
            this.groupBoxStudy.Name = "groupBoxStudy";
            this.groupBoxStudy.Size = new System.Drawing.Size(535, 428);
            this.groupBoxStudy.TabIndex = 89;
            this.groupBoxStudy.TabStop = false;
            this.groupBoxStudy.Visible = false;
            // 
            // labelStudytime
            // 
            this.labelStudytime.AutoSize = true;
            this.labelStudytime.ForeColor = System.Drawing.SystemColors.Window;
            this.labelStudytime.Location = new System.Drawing.Point(472, 29);
            this.labelStudytime.Name = "labelStudytime";
            this.labelStudytime.Size = new System.Drawing.Size(24, 16);
            this.labelStudytime.TabIndex = 97;
            this.labelStudytime.Text = "ms";
            // 
            // textBoxStudytime
            // 
            this.textBoxStudytime.Location = new System.Drawing.Point(394, 23);
            this.textBoxStudytime.MaxLength = 10;
            this.textBoxStudytime.Name = "textBoxStudytime";
            this.textBoxStudytime.Size = new System.Drawing.Size(74, 26);
            this.textBoxStudytime.TabIndex = 96;
            this.textBoxStudytime.Text = "0";
            this.textBoxStudytime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxStudytime_KeyPress);
            // 
            // checkBoxStudy
            // 
            this.checkBoxStudy.AutoSize = true;
            this.checkBoxStudy.ForeColor = System.Drawing.SystemColors.Window;
            this.checkBoxStudy.Location = new System.Drawing.Point(265, 25);
            this.checkBoxStudy.Name = "checkBoxStudy";
            this.checkBoxStudy.Size = new System.Drawing.Size(123, 20);
            this.checkBoxStudy.TabIndex = 95;
            this.checkBoxStudy.Text = "按住连发间隔";
            this.checkBoxStudy.UseVisualStyleBackColor = true;
            // 
            // labelStudytitle
            // 
            this.labelStudytitle.AutoSize = true;
            this.labelStudytitle.ForeColor = System.Drawing.SystemColors.Window;
            this.labelStudytitle.Location = new System.Drawing.Point(6, 26);
            this.labelStudytitle.Name = "labelStudytitle";
            this.labelStudytitle.Size = new System.Drawing.Size(152, 16);
            this.labelStudytitle.TabIndex = 94;
            this.labelStudytitle.Text = "请输入你的按键组合";
            // 
            // textBoxCapture
            // 
            this.textBoxCapture.Location = new System.Drawing.Point(6, 61);
            this.textBoxCapture.Name = "textBoxCapture";
            this.textBoxCapture.ReadOnly = true;
            this.textBoxCapture.Size = new System.Drawing.Size(523, 284);
            this.textBoxCapture.TabIndex = 92;
            this.textBoxCapture.Text = "";
            this.textBoxCapture.TextChanged += new System.EventHandler(this.textBoxCapture_TextChanged);
            this.textBoxCapture.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxCapture_KeyDown);
            this.textBoxCapture.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCapture_KeyPress);
            this.textBoxCapture.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxCapture_KeyUp);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonCancel.Location = new System.Drawing.Point(372, 351);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(156, 54);
            this.buttonCancel.TabIndex = 91;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonsave
            // 
            this.buttonsave.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonsave.Location = new System.Drawing.Point(189, 351);
            this.buttonsave.Name = "buttonsave";
            this.buttonsave.Size = new System.Drawing.Size(157, 54);
            this.buttonsave.TabIndex = 90;
            this.buttonsave.Text = "Save";
            this.buttonsave.UseVisualStyleBackColor = true;
            this.buttonsave.Click += new System.EventHandler(this.buttonsave_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonClear.Location = new System.Drawing.Point(6, 351);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(157, 54);
            this.buttonClear.TabIndex = 93;
            this.buttonClear.Text = "Clear";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // groupBoxUpdate
            // 
            this.groupBoxUpdate.Controls.Add(this.textBoxpid);
            this.groupBoxUpdate.Controls.Add(this.button2);
            this.groupBoxUpdate.Controls.Add(this.labelUpdatefinish);
            this.groupBoxUpdate.Controls.Add(this.labelNewversion);
            this.groupBoxUpdate.Controls.Add(this.progressBarUpdate);
            this.groupBoxUpdate.Controls.Add(this.comboBoxUpdateDevice);
            this.groupBoxUpdate.Controls.Add(this.buttonUpdate);
            this.groupBoxUpdate.Controls.Add(this.textBoxUpdatefile);
            this.groupBoxUpdate.Controls.Add(this.label2);
            this.groupBoxUpdate.Controls.Add(this.label1);
            this.groupBoxUpdate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBoxUpdate.Location = new System.Drawing.Point(52, 469);
            this.groupBoxUpdate.Name = "groupBoxUpdate";
            this.groupBoxUpdate.Size = new System.Drawing.Size(666, 438);
            this.groupBoxUpdate.TabIndex = 90;
            this.groupBoxUpdate.TabStop = false;
            this.groupBoxUpdate.Visible = false;
            // 
            // textBoxpid
            // 
            this.textBoxpid.Location = new System.Drawing.Point(289, 63);
            this.textBoxpid.Name = "textBoxpid";
            this.textBoxpid.Size = new System.Drawing.Size(100, 26);
            this.textBoxpid.TabIndex = 11;
            this.textBoxpid.Text = "10";
            // 
            // button2
            // 
            this.button2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button2.FlatAppearance.BorderColor = System.Drawing.SystemColors.Highlight;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(478, 121);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(157, 55);
            this.button2.TabIndex = 10;
            this.button2.Text = "...";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click_1);
            // 
            // labelUpdatefinish
            // 
            this.labelUpdatefinish.AutoSize = true;
            this.labelUpdatefinish.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.labelUpdatefinish.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelUpdatefinish.ForeColor = System.Drawing.Color.OrangeRed;
            this.labelUpdatefinish.Location = new System.Drawing.Point(220, 305);
            this.labelUpdatefinish.Name = "labelUpdatefinish";
            this.labelUpdatefinish.Size = new System.Drawing.Size(34, 24);
            this.labelUpdatefinish.TabIndex = 9;
            this.labelUpdatefinish.Text = "  ";
            this.labelUpdatefinish.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelNewversion
            // 
            this.labelNewversion.AutoSize = true;
            this.labelNewversion.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelNewversion.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.labelNewversion.Location = new System.Drawing.Point(33, 305);
            this.labelNewversion.Name = "labelNewversion";
            this.labelNewversion.Size = new System.Drawing.Size(34, 24);
            this.labelNewversion.TabIndex = 8;
            this.labelNewversion.Text = "  ";
            this.labelNewversion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBarUpdate
            // 
            this.progressBarUpdate.Location = new System.Drawing.Point(39, 356);
            this.progressBarUpdate.Name = "progressBarUpdate";
            this.progressBarUpdate.Size = new System.Drawing.Size(596, 52);
            this.progressBarUpdate.Step = 1;
            this.progressBarUpdate.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBarUpdate.TabIndex = 7;
            // 
            // comboBoxUpdateDevice
            // 
            this.comboBoxUpdateDevice.FormattingEnabled = true;
            this.comboBoxUpdateDevice.Items.AddRange(new object[] {
            "USB",
            "KEYBOARD"});
            this.comboBoxUpdateDevice.Location = new System.Drawing.Point(122, 64);
            this.comboBoxUpdateDevice.Name = "comboBoxUpdateDevice";
            this.comboBoxUpdateDevice.Size = new System.Drawing.Size(121, 24);
            this.comboBoxUpdateDevice.TabIndex = 6;
            this.comboBoxUpdateDevice.Text = "USB";
            this.comboBoxUpdateDevice.SelectedIndexChanged += new System.EventHandler(this.comboBoxUpdateDevice_SelectedIndexChanged);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.buttonUpdate.FlatAppearance.BorderColor = System.Drawing.SystemColors.Highlight;
            this.buttonUpdate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonUpdate.Location = new System.Drawing.Point(478, 215);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(157, 55);
            this.buttonUpdate.TabIndex = 5;
            this.buttonUpdate.Text = "Start";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.button2_Click);
            // 
            // textBoxUpdatefile
            // 
            this.textBoxUpdatefile.Enabled = false;
            this.textBoxUpdatefile.Location = new System.Drawing.Point(122, 116);
            this.textBoxUpdatefile.Multiline = true;
            this.textBoxUpdatefile.Name = "textBoxUpdatefile";
            this.textBoxUpdatefile.Size = new System.Drawing.Size(346, 61);
            this.textBoxUpdatefile.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(35, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "File:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Device:";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // groupBoxNonetwork
            // 
            this.groupBoxNonetwork.Controls.Add(this.buttonnonetwork);
            this.groupBoxNonetwork.Controls.Add(this.labelNonetwork);
            this.groupBoxNonetwork.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBoxNonetwork.Location = new System.Drawing.Point(945, 492);
            this.groupBoxNonetwork.Name = "groupBoxNonetwork";
            this.groupBoxNonetwork.Size = new System.Drawing.Size(666, 438);
            this.groupBoxNonetwork.TabIndex = 91;
            this.groupBoxNonetwork.TabStop = false;
            this.groupBoxNonetwork.Visible = false;
            // 
            // buttonnonetwork
            // 
            this.buttonnonetwork.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.buttonnonetwork.FlatAppearance.BorderColor = System.Drawing.SystemColors.Highlight;
            this.buttonnonetwork.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonnonetwork.Location = new System.Drawing.Point(247, 295);
            this.buttonnonetwork.Name = "buttonnonetwork";
            this.buttonnonetwork.Size = new System.Drawing.Size(185, 85);
            this.buttonnonetwork.TabIndex = 12;
            this.buttonnonetwork.Text = "Retry";
            this.buttonnonetwork.UseVisualStyleBackColor = true;
            this.buttonnonetwork.Click += new System.EventHandler(this.buttonnonetwork_Click);
            // 
            // labelNonetwork
            // 
            this.labelNonetwork.AutoSize = true;
            this.labelNonetwork.Location = new System.Drawing.Point(178, 104);
            this.labelNonetwork.Name = "labelNonetwork";
            this.labelNonetwork.Size = new System.Drawing.Size(216, 16);
            this.labelNonetwork.TabIndex = 0;
            this.labelNonetwork.Text = "Please check your network!";
            // 
            // groupBoxRFtest
            // 
            this.groupBoxRFtest.Controls.Add(this.textBoxtestValue);
            this.groupBoxRFtest.Controls.Add(this.labeltestvalue);
            this.groupBoxRFtest.Controls.Add(this.comboBoxTesttype);
            this.groupBoxRFtest.Controls.Add(this.label7);
            this.groupBoxRFtest.Controls.Add(this.button1);
            this.groupBoxRFtest.Controls.Add(this.comboBoxtestPower);
            this.groupBoxRFtest.Controls.Add(this.label5);
            this.groupBoxRFtest.Controls.Add(this.textBoxtestChannel);
            this.groupBoxRFtest.Controls.Add(this.label3);
            this.groupBoxRFtest.Controls.Add(this.label4);
            this.groupBoxRFtest.Controls.Add(this.button3);
            this.groupBoxRFtest.Controls.Add(this.labeltestchanel);
            this.groupBoxRFtest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBoxRFtest.Location = new System.Drawing.Point(567, 61);
            this.groupBoxRFtest.Name = "groupBoxRFtest";
            this.groupBoxRFtest.Size = new System.Drawing.Size(666, 438);
            this.groupBoxRFtest.TabIndex = 91;
            this.groupBoxRFtest.TabStop = false;
            this.groupBoxRFtest.Visible = false;
            // 
            // textBoxtestValue
            // 
            this.textBoxtestValue.Location = new System.Drawing.Point(260, 173);
            this.textBoxtestValue.Name = "textBoxtestValue";
            this.textBoxtestValue.Size = new System.Drawing.Size(100, 26);
            this.textBoxtestValue.TabIndex = 100;
            this.textBoxtestValue.Text = "FF";
            this.textBoxtestValue.Visible = false;
            // 
            // labeltestvalue
            // 
            this.labeltestvalue.AutoSize = true;
            this.labeltestvalue.Location = new System.Drawing.Point(112, 184);
            this.labeltestvalue.Name = "labeltestvalue";
            this.labeltestvalue.Size = new System.Drawing.Size(88, 16);
            this.labeltestvalue.TabIndex = 99;
            this.labeltestvalue.Text = "Value(hex)";
            this.labeltestvalue.Visible = false;
            // 
            // comboBoxTesttype
            // 
            this.comboBoxTesttype.FormattingEnabled = true;
            this.comboBoxTesttype.Items.AddRange(new object[] {
            "Continuous TX",
            "Continuous TX Sweep",
            "Continuous RX",
            "Packet TX",
            "Packet RX"});
            this.comboBoxTesttype.Location = new System.Drawing.Point(183, 49);
            this.comboBoxTesttype.Name = "comboBoxTesttype";
            this.comboBoxTesttype.Size = new System.Drawing.Size(370, 24);
            this.comboBoxTesttype.TabIndex = 98;
            this.comboBoxTesttype.Text = "Continuous TX";
            this.comboBoxTesttype.SelectedIndexChanged += new System.EventHandler(this.comboBoxTesttype_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(104, 53);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 16);
            this.label7.TabIndex = 97;
            this.label7.Text = "Type";
            // 
            // button1
            // 
            this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button1.FlatAppearance.BorderColor = System.Drawing.SystemColors.Highlight;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(395, 247);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(157, 55);
            this.button1.TabIndex = 96;
            this.button1.Text = "Stop";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // comboBoxtestPower
            // 
            this.comboBoxtestPower.FormattingEnabled = true;
            this.comboBoxtestPower.Items.AddRange(new object[] {
            "4dbm",
            "0dbm"});
            this.comboBoxtestPower.Location = new System.Drawing.Point(182, 111);
            this.comboBoxtestPower.Name = "comboBoxtestPower";
            this.comboBoxtestPower.Size = new System.Drawing.Size(121, 24);
            this.comboBoxtestPower.TabIndex = 95;
            this.comboBoxtestPower.Text = "4dbm";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(105, 115);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 16);
            this.label5.TabIndex = 94;
            this.label5.Text = "Power";
            // 
            // textBoxtestChannel
            // 
            this.textBoxtestChannel.Location = new System.Drawing.Point(452, 111);
            this.textBoxtestChannel.Name = "textBoxtestChannel";
            this.textBoxtestChannel.Size = new System.Drawing.Size(100, 26);
            this.textBoxtestChannel.TabIndex = 11;
            this.textBoxtestChannel.Text = "40";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label3.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.ForeColor = System.Drawing.Color.OrangeRed;
            this.label3.Location = new System.Drawing.Point(220, 305);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 24);
            this.label3.TabIndex = 9;
            this.label3.Text = "  ";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.label4.Location = new System.Drawing.Point(33, 305);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(34, 24);
            this.label4.TabIndex = 8;
            this.label4.Text = "  ";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button3
            // 
            this.button3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button3.FlatAppearance.BorderColor = System.Drawing.SystemColors.Highlight;
            this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button3.Location = new System.Drawing.Point(109, 247);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(157, 55);
            this.button3.TabIndex = 5;
            this.button3.Text = "Start";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // labeltestchanel
            // 
            this.labeltestchanel.AutoSize = true;
            this.labeltestchanel.Location = new System.Drawing.Point(352, 115);
            this.labeltestchanel.Name = "labeltestchanel";
            this.labeltestchanel.Size = new System.Drawing.Size(64, 16);
            this.labeltestchanel.TabIndex = 0;
            this.labeltestchanel.Text = "Channel";
            // 
            // FormKeycodePairingApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Linen;
            this.ClientSize = new System.Drawing.Size(1658, 942);
            this.Controls.Add(this.groupBoxRFtest);
            this.Controls.Add(this.groupBoxNonetwork);
            this.Controls.Add(this.groupBoxUpdate);
            this.Controls.Add(this.groupBoxStudy);
            this.Controls.Add(this.groupBoxweb);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormKeycodePairingApp";
            this.Text = "TT W1 update tool V1.00";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormKeycodePairingApp_FormClosing);
            this.Load += new System.EventHandler(this.FormKeycodePairingApp_Load);
            this.SizeChanged += new System.EventHandler(this.FormKeycodePairingApp_SizeChanged);
            this.groupBoxweb.ResumeLayout(false);
            this.groupBoxStudy.ResumeLayout(false);
            this.groupBoxStudy.PerformLayout();
            this.groupBoxUpdate.ResumeLayout(false);
            this.groupBoxUpdate.PerformLayout();
            this.groupBoxNonetwork.ResumeLayout(false);
            this.groupBoxNonetwork.PerformLayout();
            this.groupBoxRFtest.ResumeLayout(false);
            this.groupBoxRFtest.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


        private System.Windows.Forms.GroupBox groupBoxweb;
        private WebKit.WebKitBrowser webKitBrowser1;
        private System.Windows.Forms.GroupBox groupBoxStudy;
        private System.Windows.Forms.RichTextBox textBoxCapture;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonsave;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Label labelStudytitle;
        private System.Windows.Forms.TextBox textBoxStudytime;
        private System.Windows.Forms.CheckBox checkBoxStudy;
        private System.Windows.Forms.GroupBox groupBoxUpdate;
        private System.Windows.Forms.TextBox textBoxUpdatefile;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.ComboBox comboBoxUpdateDevice;
        private System.Windows.Forms.ProgressBar progressBarUpdate;
        private System.Windows.Forms.Label labelNewversion;
        private System.Windows.Forms.Label labelUpdatefinish;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.GroupBox groupBoxNonetwork;
        private System.Windows.Forms.Label labelNonetwork;
        private System.Windows.Forms.Button buttonnonetwork;
        private System.Windows.Forms.GroupBox groupBoxRFtest;
        private System.Windows.Forms.TextBox textBoxtestChannel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label labeltestchanel;
        private System.Windows.Forms.ComboBox comboBoxtestPower;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBoxTesttype;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBoxpid;
        private System.Windows.Forms.Label labelStudytime;
        private System.Windows.Forms.TextBox textBoxtestValue;
        private System.Windows.Forms.Label labeltestvalue;
    }
}
